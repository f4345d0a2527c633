/*
 * Shows a fixed-size modal OK/Cancel dialog built entirely in code, with black TextMeshPro text
 * and rounded grey buttons and no theme XML. It reuses the fields, subscriber checks and dispatch
 * methods inherited from OkCancelWindow, and overrides only dependency checking and construction.
 * Which buttons appear depends on who subscribed before Start runs. Each button click goes to the
 * matching inherited dispatch method.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.Panels;
using TMPro;


namespace Zalnonex.Platform.UserInterface.Windows {
    public class UnthemedOkCancelWindow : OkCancelWindow {

        #region Private Methods

        /// <summary>
        /// Only the title and message are required, since nothing here reads theme nodes.
        /// </summary>
        protected override void VerifyDependencies() {
            Contract.Requires(_title != null, "_title is not null");
            Contract.Requires(_message != null, "_message is not null");
        }
        #endregion Private Methods


        #region Event Handlers
        protected override void Start() {
            VerifyDependencies();

            // No theme node is passed, so size and behavior are set directly: 800 by 600, not
            // fitted to content, modal and not movable.
            _windowComponent = gameObject.AddComponent<Window>();
            _windowComponent.width = 800f;
            _windowComponent.height = 600f;
            _windowComponent.fitToContent = false;
            _windowComponent.modal = true;
            _windowComponent.movable = false;
            _windowComponent.AddToTitleArea(MakeTitle());
            _windowComponent.AddToContentArea(MakeMessage());
            _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
            _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

            // Buttons follow the subscribers. Cancel appears only if someone listens for cancel.
            // Ok appears if someone listens for ok or nobody listens at all, so the window always
            // has at least one button. With both subscribed, Cancel is added to the right area
            // before Ok.
            if (hasCancelEventSubscriber)
                _windowComponent.AddToRightButtonArea(MakeButton("Cancel", OnClickCancel));

            if (hasOkEventSubscriber || (!hasCancelEventSubscriber && !hasOkEventSubscriber))
                _windowComponent.AddToRightButtonArea(MakeButton("Ok", OnClickOk));
        }
        #endregion Event Handlers


        #region Object Builders
        /// <summary>
        /// Title and message share the same setup: a rect stretched to fill the parent, holding
        /// black text with normal wrapping.
        /// </summary>
        private GameObject MakeTitle() {
            var container = new GameObject("Title");
            var rt = container.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(0, 0);
            var title = container.AddComponent<TextMeshProUGUI>();
            title.color = Color.black;
            title.textWrappingMode = TextWrappingModes.Normal;
            title.text = _title;
            return container;
        }

        private GameObject MakeMessage() {
            var container = new GameObject("Message");
            var rt = container.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(0, 0);
            var message = container.AddComponent<TextMeshProUGUI>();
            message.color = Color.black;
            message.textWrappingMode = TextWrappingModes.Normal;
            message.text = _message;
            return container;
        }

        /// <summary>
        /// The container is anchored across the bottom edge with a preferred height of 40, padding
        /// of 20 on the sides and 10 on top and bottom. It draws a light grey rounded background
        /// with a 2-unit black stroke and radius 20, and its Clickable forwards clicks to the
        /// callback.
        /// </summary>
        private GameObject MakeButton(string caption, Action<Clickable> onClickCallback) {
            var container = new GameObject("Button (" + caption + ")");
            var outerrt = container.AddComponent<RectTransform>();
            outerrt.anchorMin = new Vector2(0, 0);
            outerrt.anchorMax = new Vector2(1, 0);
            outerrt.sizeDelta = new Vector2(0, 0);
            var outerle = container.AddComponent<LayoutElement>();
            outerle.preferredHeight = 40f;
            var outerhlg = container.AddComponent<HorizontalLayoutGroup>();
            outerhlg.childForceExpandWidth = false;
            outerhlg.childForceExpandHeight = false;
            outerhlg.padding = new RectOffset(20, 20, 10, 10);
            var image = container.AddComponent<RawImageRounded>();
            image.color = new Color(0.8f, 0.8f, 0.8f);
            image.strokeColor = Color.black;
            image.strokeWeight = 2;
            image.radius = 20;
            var clickable = container.AddComponent<Clickable>();
            clickable.OnClick += onClickCallback;

            // The label sits on an unnamed child stretched over the button, centered and
            // unwrapped, so the caption stays on one line.
            var tmp = new GameObject();
            tmp.transform.SetParent(container.transform, false);
            var innerrt = tmp.AddComponent<RectTransform>();
            innerrt.anchorMin = new Vector2(0, 0);
            innerrt.anchorMax = new Vector2(1, 1);
            innerrt.sizeDelta = new Vector2(0, 0);
            var label = tmp.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.color = Color.black;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.text = caption;

            return container;
        }
        #endregion Object Builders


        #region Input Event Handlers
        /// <summary>
        /// Click handlers ignore the Clickable and only call the inherited dispatch method for
        /// their button.
        /// </summary>
        private void OnClickCancel(Clickable target) {
            DispatchOnCancelEvent();
        }

        private void OnClickOk(Clickable target) {
            DispatchOnOkEvent();
        }
        #endregion Input Event Handlers
   }
}
