/*
 * Builds the end-of-lap splash screen on the shared SplashScreen base. Start queues the end-of-lap
 * sound and loads the category image asynchronously; when the image arrives it is placed and
 * LoadLogos runs. The MakeTextFields override lays out an upper-left group and a lower-right group
 * of text plus a standalone completion message. It then signals completion, starts the base
 * removal timer and asks the screen reader, when one exists, to announce the children.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.SplashScreens
{
    public class SplashScreenEnd : SplashScreen
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            Sound.EnqueueSoundEffect(this,
                Sound.SoundEffectType.EndOfLap,
                fullThemeXml);

            MakeCategory();
        }

        private void MakeCategory()
        {
            // The file name comes from the local theme and is appended to the theme graphics
            // folder; the result is handled in the completion callback.
            var imagePath = themeGraphicsPath +
                localThemeXml.GetString("category/image/sprite/texture/file");

            var loader = new ImageFileLoader(this, false);
            loader.OnFileLoadComplete += OnCategoryFileLoadComplete;
            loader.Load(imagePath);
        }

        private void OnCategoryFileLoadComplete(ImageFileLoader target)
        {
            // Detaching the handler means the loader no longer keeps a reference to this screen
            // after the load.
            target.OnFileLoadComplete -= OnCategoryFileLoadComplete;
            category.MakeImage(localThemeXml.SelectSingleNode("category/image"), target.content);
            LoadLogos();
        }

        protected override void MakeTextFields()
        {
            // The upper-left group holds the lap and unit titles; its rect and layout come from
            // the theme's group1 nodes.
            var groupGameObject1 = new GameObject("VerticalLayoutGroup1");
            groupGameObject1.transform.SetParent(gameObject.transform, false);
            groupGameObject1.AddComponent<RectTransform>(
                localThemeXml.SelectSingleNode("group1/rect_transform"));    
            var verticalLayoutGroup1 = groupGameObject1.AddComponent<VerticalLayoutGroup>(
                localThemeXml.SelectSingleNode("group1/vertical_layout_group"));
            // These settings are applied after the theme-driven AddComponent, so they win over any
            // values the theme supplies for them.
            verticalLayoutGroup1.childAlignment = TextAnchor.UpperLeft;
            verticalLayoutGroup1.childControlHeight = true;
            verticalLayoutGroup1.childControlWidth = true;
            verticalLayoutGroup1.childForceExpandHeight = false;
            verticalLayoutGroup1.childForceExpandWidth = false;

            // Vertical preferred-size fitting lets the group grow to its text's height while width
            // stays from the rect transform.
            var contentSizeFitter1 = groupGameObject1.AddComponent<ContentSizeFitter>();
            contentSizeFitter1.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var groupGameObject2 = new GameObject("VerticalLayoutGroup2");
            groupGameObject2.transform.SetParent(gameObject.transform, false);
            groupGameObject2.AddComponent<RectTransform>(
                localThemeXml.SelectSingleNode("group2/rect_transform"));    
            var verticalLayoutGroup2 = groupGameObject2.AddComponent<VerticalLayoutGroup>(
                localThemeXml.SelectSingleNode("group2/vertical_layout_group"));
            verticalLayoutGroup2.childAlignment = TextAnchor.LowerRight;
            verticalLayoutGroup2.childControlHeight = true;
            verticalLayoutGroup2.childControlWidth = true;
            verticalLayoutGroup2.childForceExpandHeight = false;
            verticalLayoutGroup2.childForceExpandWidth = false;

            var contentSizeFitter2 = groupGameObject2.AddComponent<ContentSizeFitter>();
            contentSizeFitter2.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The completion message is parented to the screen itself, outside both groups, so
            // only its own theme node places it.
            MakeCompleteMessage().transform.SetParent(gameObject.transform, false);
            MakeLapTitle().transform.SetParent(groupGameObject1.transform, false);
            MakeUnitTitle().transform.SetParent(groupGameObject1.transform, false);
            MakeMultimediaPartNumber().transform.SetParent(groupGameObject2.transform, false);
            MakeCopyright().transform.SetParent(groupGameObject2.transform, false);

            // Completion is dispatched only once every text field exists.
            DispatchCompleteEvent();
            // Unlike the start screen, which passes 0 once loading finishes, this screen starts
            // its removal timer right away with 10.
            StartRemovalTimer(10);

            if (ScreenReader.Instance != null)
            {
                ScreenReader.Instance.AnnounceAllChildren(this, true);
            }
        }

        private GameObject MakeCompleteMessage()
        {
            var gameObject = new GameObject("Complete Message");
            var textField = gameObject.AddComponent<TextField.TextFieldBase>(
                localThemeXml.SelectSingleNode("end_message/text_field_base"));
            textField.text = localThemeXml.GetString("end_message/display_text");

            // The accessible text is the same string that is displayed, so the screen reader
            // speaks exactly what is shown.
            gameObject.AddAccessible(UserInterface.Accessibility.IAccessible.ObjectType.StaticText,
                localThemeXml, null, textField.text, null);
            gameObject.AddInteractableStatusIgnorer();

            return gameObject;
        }
    }
}
