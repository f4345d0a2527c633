/*
 * Builds a themed counter panel at runtime and keeps its displayed number in sync with a count
 * value. Both theme XML nodes must be assigned before Start runs. Start checks them, adds the
 * panel's own components, and then creates two child text objects, a header and the counter. Each
 * child is configured from a sub-node of the local theme and registered for accessibility. Setting
 * count stores the value and refreshes the counter text and its accessible value. Before Start has
 * built the counter, that refresh is skipped, and Start shows the stored value at its end.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
    public class CounterWindow : MonoBehaviour, IThemed
    {
        private XmlNode _fullThemeXml;
        public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }

        private XmlNode _localThemeXml;
        public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }

        private int _count;
        /// <summary>
        /// Null until Start creates the counter child, so UpdateDisplay uses it to tell whether
        /// there is anything to refresh.
        /// </summary>
        private TextField.TextFieldBase _counterTextFieldBaseComponent;

        //--------------------------------------------------
        protected virtual void VerifyDependencies()
        {
            Platform.Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Platform.Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        // -------------------------------------------------------
        void Awake()
        {
            _count = 0;
        }

        // -------------------------------------------------------
        void Start()
        {
            // Runs before any theme node is read, because every SelectSingleNode call below
            // dereferences _localThemeXml.
            VerifyDependencies();

            gameObject.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("rect_transform"));
            gameObject.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("raw_image_rounded"));
            gameObject.AddComponent<Outline>(_localThemeXml.SelectSingleNode("outline"));

            VerticalLayoutGroup layoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
            layoutGroup.padding = new RectOffset(4, 4, 4, 4);

            LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
            // The parent's layout group ignores this window's size and position. The content size
            // fitter below still sizes the window from its children, at the preferred width of
            // 360.
            layoutElement.ignoreLayout = true;
            layoutElement.preferredWidth = 360;

            ContentSizeFitter contentSizeFitter = gameObject.AddComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject header = new GameObject();
            header.transform.SetParent(gameObject.transform, false);
            TextField.TextFieldBase textFielBasedComponent = header.AddComponent<TextField.TextFieldBase>(_localThemeXml.SelectSingleNode("header/text_field_base"));
            // The header's accessible value is taken from its text once, at creation, and unlike
            // the counter's it is never refreshed.
            header.AddAccessible(IAccessible.ObjectType.StaticText, _localThemeXml.SelectSingleNode("header/text_field_base"), null, textFielBasedComponent.text);

            GameObject counter = new GameObject();
            counter.transform.SetParent(gameObject.transform, false);
            _counterTextFieldBaseComponent = counter.AddComponent<TextField.TextFieldBase>(_localThemeXml.SelectSingleNode("counter/text_field_base"));
            counter.AddAccessible(IAccessible.ObjectType.StaticText, _localThemeXml.SelectSingleNode("counter/text_field_base"), null, _counterTextFieldBaseComponent.text);

            // Shows any count assigned before Start, because earlier setter calls found no text
            // component and skipped the refresh.
            UpdateDisplay();
        }

        // -------------------------------------------------------
        public int count
        {
            get { return _count; }
            set { _count = value; UpdateDisplay(); }
        }

        // -------------------------------------------------------
        void UpdateDisplay()
        {
            if (_counterTextFieldBaseComponent != null)
            {
                _counterTextFieldBaseComponent.text = _count.ToString();
                // Updates the accessible value together with the visible text, so accessibility
                // output reads the same number as the display.
                _counterTextFieldBaseComponent.gameObject.UpdateAccessible(null, _counterTextFieldBaseComponent.text);
            }
        }
    }
}
