/*
 * Shows a standalone self-review splash: a themed background and one message, dismissed by any
 * global click. Awake registers the click handler, and Start checks that both theme nodes were
 * injected. Start then builds the canvas while it is invisible, reveals it and queues the splash
 * sound. RemoveSplashScreen deactivates the object, notifies listeners once and destroys it.
 * OnDestroy clears listeners, stops coroutines, frees textures and stops this screen's sounds.
 */
using System;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.SplashScreens
{
    public class SplashScreenSelfReview : MonoBehaviour, IThemed
    {
        /// <summary>
        /// The setter is public and the getter protected: outside code injects the theme, and only
        /// this class and subclasses read it.
        /// </summary>
        public XmlNode fullThemeXml
        {
            protected get { return _fullThemeXml; }
            set { _fullThemeXml = value; }
        }

        public XmlNode localThemeXml
        {
            protected get { return _localThemeXml; }
            set { _localThemeXml = value; }
        }
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        private CanvasGroup _canvasGroupComponent;

        private GameObject _background;

        public event Action<SplashScreenSelfReview> OnSplashScreenRemoved;

        /// <summary>
        /// Runs first in Start, so both theme nodes must be assigned before Start runs; subclasses
        /// may add checks.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake()
        {
            // Registered in Awake so clicks are caught as soon as the component exists, even
            // before Start builds the visuals.
            var globalClickableComponent = gameObject.AddComponent<GlobalClickable>();
            globalClickableComponent.priority = InputEventPriority.NORMAL;
            globalClickableComponent.OnClick += OnGlobalClickableClick;
        }

        private void Start()
        {
            VerifyDependencies();

            gameObject.AddComponent<FingerCursor>();

            gameObject.AddComponent<RectTransform>(
                localThemeXml.SelectSingleNode("rect_transform"));

            var canvasComponent = gameObject.AddComponent<Canvas>();
            canvasComponent.vertexColorAlwaysGammaSpace = true;
            gameObject.AddComponent<GraphicRaycaster>();

            // Alpha 0 hides the screen while its parts are built; ignoreParentGroups stops parent
            // canvas groups from changing its alpha or interactivity.
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            _canvasGroupComponent.alpha = 0;
            _canvasGroupComponent.ignoreParentGroups = true;

            _background = new GameObject("Background");
            _background.AddComponent<RectTransform>(
                localThemeXml.SelectSingleNode("background/rect_transform"));
            _background.AddComponent<RawImage>(
                localThemeXml.SelectSingleNode("background/raw_image"));
            _background.transform.SetParent(gameObject.transform, false);
            
            // Excluded from any parent layout group so it keeps its own themed rect.
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

            MakeTextFields();

            // Revealed only after the background and message exist.
            _canvasGroupComponent.alpha = 1;

            Sound.EnqueueSoundEffect(this,
                Sound.SoundEffectType.SelfReviewSplash,
                fullThemeXml);
        }

        void OnDestroy()
        {
            OnSplashScreenRemoved = null;
            StopAllCoroutines();
            gameObject.DestroyTextures();

            Sound.StopSounds(this);
        }

        protected virtual void OnGlobalClickableClick(GlobalClickable target)
        {
            RemoveSplashScreen();

            if (target != null)
            {
                target.StopPropagation();
            }
        }

        private void MakeTextFields()
        {
            var selfReviewMessage = MakeSelfReviewMessage();
            selfReviewMessage.transform.SetParent(
                gameObject.transform, false);
        }

        private GameObject MakeSelfReviewMessage()
        {
            var gameObject = new GameObject("Self Review Message");
            gameObject.AddComponent<TextField.TextFieldBase>(
                localThemeXml.SelectSingleNode("self_review_message/text_field_base"));
            return gameObject;
        }

        public void RemoveSplashScreen()
        {
            // The activeSelf guard makes removal run once: after SetActive(false), later calls do
            // nothing, so listeners are notified only once.
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                if (OnSplashScreenRemoved != null)
                {
                    OnSplashScreenRemoved.Invoke(this);
                }

                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Takes the same path as a real click; null means there is no input event to stop
        /// propagating.
        /// </summary>
        public void DoSimulatedOnGlobalClickableClick()
        {
            OnGlobalClickableClick(null);
        }
    }
}
