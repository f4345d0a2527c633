/*
 * Builds a draggable answer card for a classification activity: a rounded text tile, or, when its
 * XML has media, an image tile with a text field stacked above a loaded picture. Start picks the
 * theme branch by hasMedia, creates the text, registers it for accessibility and then signals
 * ready, either at once or after the picture loads. While the card sits in the answer pool, the
 * layout callbacks size it from the text field and the media. RemoveFromAnswerPool takes it out of
 * layout and shrinks a media card to fit draggingSize, which must be set first. A key built from
 * the answer text and image file name lets BelongsInBin match the card to bin content.
 */
using Zalnonex.Platform;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
   public class ClassificationItem : PageContentObject, ISizeLimited
   {
      /// <summary>
      /// Horizontal padding, added on both sides of the text width; the vertical pass also adds
      /// this same value once to the text height.
      /// </summary>
      private const float PADDING_X = 20f;
      /// <summary>
      /// Gap between the text field and the picture in the media card's vertical layout.
      /// </summary>
      private const float PADDING_Y = 10f;

      /// <summary>
      /// Largest box a media card may shrink into while it is out of the layout; it stays unset
      /// until draggingSize is assigned, and VerifyDependencies requires it.
      /// </summary>
      private Vector2? _draggingSize;
      private GameObject _textField;
      private TextFieldBase _textFieldBaseComponent;
      private LoadedMedia _loadedMediaComponent;
      private LayoutElement _layoutElementComponent;
      /// <summary>
      /// Set by HideAndDeactivate and cleared by ReturnToAnswerPool.
      /// </summary>
      private bool _isInBin;

      public override void CalculateLayoutInputHorizontal()
      {
         // While the card is removed from the pool the layout group ignores it, so on each rebuild
         // this pass reapplies the drag size instead of reporting sizes.
         if (_layoutElementComponent.ignoreLayout)
         {
            SetSizeWhenDragging();
            return;
         }

         if (_textFieldBaseComponent != null)
         {
            // Width is the text's preferred width plus 20 on each side, capped at 300, and the
            // minimum never exceeds it: text preferring 200 and needing 100 gives 240 and 140,
            // while text preferring 400 gives 300.
            preferredWidth = Mathf.Min(300, _textFieldBaseComponent.preferredWidth + PADDING_X * 2);
            minWidth = Mathf.Min(preferredWidth, _textFieldBaseComponent.minWidth + PADDING_X * 2);
            flexibleWidth = _textFieldBaseComponent.flexibleWidth;
         }

         if (_loadedMediaComponent != null)
         {
            // A picture can widen the card past the 300 cap: a media max size 400 wide makes the
            // preferred width 400.
            preferredWidth = Mathf.Max(preferredWidth, _loadedMediaComponent.maxSize.x);
         }
      }

      public override void CalculateLayoutInputVertical()
      {
         if (!_layoutElementComponent.ignoreLayout)
         {
            if (_textFieldBaseComponent != null)
            {
               // Height is the text height plus 20 added once.
               preferredHeight = _textFieldBaseComponent.preferredHeight + PADDING_X;
               minHeight = Mathf.Min(preferredHeight, _textFieldBaseComponent.minHeight + PADDING_X);
               flexibleHeight = _textFieldBaseComponent.flexibleHeight;
            }

            if (_loadedMediaComponent != null)
            {
               // The picture is stacked under the text, so text 50 high with media 200 high gives
               // 50 + 20 + 200 = 270.
               preferredHeight += _loadedMediaComponent.maxSize.y;
            }
         }
      }

      public float aspectRatio
      {
         // Ratio of the reported preferred width to height; 240 by 70 gives about 3.43.
         get { return preferredWidth / preferredHeight; }
      }

      public Vector2 maxSize
      {
         get { return new Vector2(preferredWidth, preferredHeight); }
      }

      public Vector2 draggingSize
      {
         // Reading this before a value is assigned throws, as Nullable.Value does on an empty
         // nullable.
         private get { return _draggingSize.Value; }
         set { _draggingSize = value; }
      }

      protected override void VerifyDependencies()
      {
         base.VerifyDependencies();

         Contract.Requires(_draggingSize.HasValue, "_draggingSize is not null");
      }

      protected override void Awake()
      {
         base.Awake();

         // Centred anchors and pivot make the sizeDelta set while dragging grow and shrink the
         // card about its middle.
         rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
         rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
         rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

         // This LayoutElement's ignoreLayout flag is the switch between the in-pool and dragging
         // states used throughout the class.
         _layoutElementComponent = gameObject.AddComponent<LayoutElement>();
      }

      protected override void Start()
      {
         base.Start();

         // Card style comes from theme branch type_two for media cards and type_one for text-only
         // cards; CreateText uses the same split.
         if (hasMedia)
         {
            gameObject.AddComponent<RawImage>(localThemeXml.SelectSingleNode("type_two/raw_image"));
         }
         else
         {
            gameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("type_one/raw_image_rounded"));
         }

         // Must run before AddAccessible, which reads the text field's text.
         CreateText();

         gameObject.AddAccessible(IAccessible.ObjectType.ClassificationItem, localThemeXml, null, _textFieldBaseComponent.text);

         if (hasMedia)
         {
            // The container stretches over the whole card so its vertical layout fills it; the
            // text field is moved in first and the media child added after, so the text sits above
            // the picture with 10 units between them.
            GameObject container = new GameObject("Container");
            RectTransform rectTransform = container.AddComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.sizeDelta = new Vector2(0, 0);

            container.transform.SetParent(gameObject.transform, false);
            _textField.transform.SetParent(container.transform, false);

            VerticalLayoutGroup verticalLayoutGroup = container.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.spacing = PADDING_Y;
            // Children keep their own preferred heights instead of sharing the spare height.
            verticalLayoutGroup.childForceExpandHeight = false;

            GameObject content = new GameObject();
            content.transform.SetParent(container.transform, false);

            _loadedMediaComponent = content.AddComponent<LoadedMedia>();
            _loadedMediaComponent.fullThemeXml = fullThemeXml;
            _loadedMediaComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");

            // The media child reads this card's own media node and loads from the project graphics
            // path.
            _loadedMediaComponent.xml = xml.SelectSingleNode("media");
            _loadedMediaComponent.graphicsPath = Location.graphicsPath;
            _loadedMediaComponent.xmlsPath = Location.xmlsPath;

            // Readiness waits until the picture reports ready; the handler then shows the picture
            // and signals this card.
            _loadedMediaComponent.OnReadyToDisplay += OnMediaReadyToDisplay;
         }
         else
         {
            // Text-only cards have nothing to wait for.
            DispatchReadyToDisplay();
         }
      }

      private void OnMediaReadyToDisplay(PageContentObject target)
      {
         // Detach the event handler, and then display the instance.
         target.OnReadyToDisplay -= OnMediaReadyToDisplay;
         target.Display();

         // Let my container know that I am ready to display.
         DispatchReadyToDisplay();
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();

         // The text field and layout element were created by this class, so they are destroyed
         // with it.
         Destroy(_textFieldBaseComponent);
         Destroy(_textField);
         Destroy(_layoutElementComponent);
      }

      private void CreateText()
      {
         _textField = new GameObject();
         _textField.transform.SetParent(gameObject.transform, false);

         if (hasMedia)
         {
            _textFieldBaseComponent = _textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("type_two/text/text_field_base"));
         }
         else
         {
            _textFieldBaseComponent = _textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("type_one/text/text_field_base"));
         }

         _textFieldBaseComponent.text = answerText;
      }

      private bool hasMedia
      {
         get { return xml.NodeHasValue("media"); }
      }

      protected override void FadeInComplete()
      {
         DispatchDisplayComplete();
      }

      #region NON-DESTRUCTIVE MOVING
      public void HideAndDeactivate()
      {
         // The bin flag is set at once, while the hide happens a frame later in the coroutine.
         _isInBin = true;
         StartCoroutine(move_to_offscreen_and_hide());
      }
      public void RemoveFromAnswerPool()
      {
         // Guarded so repeat calls do nothing; the first call stops the layout group from placing
         // the card, hides the text on media cards so only the picture is dragged, and sizes the
         // card to fit draggingSize.
         if (!_layoutElementComponent.ignoreLayout)
         {
            _layoutElementComponent.ignoreLayout = true;

            if (hasMedia)
            {
               _textField.SetActive(false);
            }

            SetSizeWhenDragging();
         }
      }
      public void ReturnToAnswerPool()
      {
         // The bin flag is cleared even when the card is already in layout; layout and text come
         // back only if the card had been removed.
         _isInBin = false;

         if (_layoutElementComponent.ignoreLayout)
         {
            _layoutElementComponent.ignoreLayout = false;

            if (hasMedia)
            {
               _textField.SetActive(true);
            }
         }
      }
      private void SetSizeWhenDragging()
      {
         if (hasMedia)
         {
            // The factor fits the picture inside draggingSize without enlarging it: media 400 by
            // 200 into 100 by 100 gives min(1, 0.25, 0.5) = 0.25, so 100 by 50, and a picture
            // already smaller keeps its size because of the 1. Text-only cards are not resized.
            float ratio = Mathf.Min(1, draggingSize.x / _loadedMediaComponent.maxSize.x, draggingSize.y / _loadedMediaComponent.maxSize.y);
            float width = _loadedMediaComponent.maxSize.x * ratio;
            float height = _loadedMediaComponent.maxSize.y * ratio;

            rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransformComponent.sizeDelta = new Vector2(width, height);
         }
      }
      #endregion

      #region DATA
      public bool isInBin
      {
         get { return _isInBin; }
      }

      public string answerText
      {
         // Text of the first TB node after CleanUp; TB[2] and TB[3] below hold the remediation
         // texts.
         get { return xml.GetString("TB[1]/text").CleanUp(); }
      }

      private string imageFileName
      {
         get { return xml.GetString("media[1]/file"); }
      }

      public string key
      {
         get { return GenerateKey(answerText, imageFileName); }
      }

      private string GenerateKey(string answerText, string imageFileName)
      {
         // Joins text and file name with an underscore, so Cat and cat.png give Cat_cat.png.
         return answerText + "_" + imageFileName;
      }

      public bool BelongsInBin(XmlNode branchContent)
      {
         // Builds a key from the branch node's first TB text and media file the same way and
         // compares it with this card's key, so a match needs both parts to agree.
         return GenerateKey(
            branchContent.GetString("TB[1]/text").CleanUp(),
            branchContent.GetString("media[1]/file")) == key;
      }
      #endregion

      #region DEVELOPMENT ONLY
      public string correctRemediationText
      {
         get { return xml.GetString("TB[2]/text").CleanUp(); }
      }

      public string incorrectRemediationText
      {
         get { return xml.GetString("TB[3]/text").CleanUp(); }
      }
      #endregion

      #region COROUTINES
      private IEnumerator move_to_offscreen_and_hide()
      {
         // Waits one frame before hiding.
         yield return null;
         visible = false;
      }
      #endregion
   }
}
