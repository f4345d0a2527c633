using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.ExternalInteractions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Loads interaction XML named by the "file" attribute and hosts the interaction in a child
    /// object sized to the container.
    /// </summary>
    public class LoadedMediaDriverInteraction : LoadedMediaDriver
    {
        // This is the maximum resolution the underlying external interactions was designed for.
        // It will be used to calculate the aspect ratio for the given width and height attributes.
        const int DEFAULT_XML_WIDTH = 800;
        const int DEFAULT_XML_HEIGHT = 600;

        private RectTransform _containerRectTransformComponent = null;
        private LoadedMedia _loadedMediaComponent = null;
        private bool _hasPadding = false;
        private XmlNode _interactionXml = null;
        private IExternalInteraction _interaction = null;
        private Rect _lastRect = new Rect(0, 0, 0, 0);

        private System.Action<Control> _onClickJumpToStep = null;
        public event System.Action<Control> OnClickJumpToStep
        {
            add
            {
                _onClickJumpToStep += value;
            }
            remove
            {
                _onClickJumpToStep -= value;
            }
        }

        protected override void Start()
        {
            base.Start();

            _containerRectTransformComponent = container.GetComponent<RectTransform>();
            _loadedMediaComponent = this.gameObject.GetComponent<LoadedMedia>();
            // The handler calls _interaction.Display(), so display must not start before the XML
            // has loaded and the interaction has been created.
            _loadedMediaComponent.OnDisplayStarted += OnDisplayStartedDisplayInteraction;

            _hasPadding =
                this.xml.NodeHasValue("@paddingLeft") ||
                this.xml.NodeHasValue("@paddingRight") ||
                this.xml.NodeHasValue("@paddingBottom") ||
                this.xml.NodeHasValue("@paddingTop");

            // Listen for change to this component.
            // Since this component's size is relative to it's parent container,
            // it will change when it is resized.
            this.gameObject.AddComponent<RectTransformChangeDetector>().OnChange += UpdateViewportRect;

            var xmlFile = new XmlFile(this);
            xmlFile.OnComplete += OnComplete;
            xmlFile.OnError += OnError;
            xmlFile.Load(this.xml.GetString("file"));

            void OnDisplayStartedDisplayInteraction(PageContentObject target)
            {
                // Unsubscribing first ensures Display is called only once.
                _loadedMediaComponent.OnDisplayStarted -= OnDisplayStartedDisplayInteraction;
                _interaction.Display();
            }

            void OnComplete(XmlFile target)
            {
                // Both handlers are removed so that only one of complete or error is ever handled.
                target.OnComplete -= OnComplete;
                target.OnError -= OnError;

                _interactionXml = target.xml;

                // Create a dummy texture
                texture = new Texture2D((int)xmlWidth, (int)xmlHeight).MakeSolid(Color.clear);

                // The clear texture above is sized from xmlWidth/xmlHeight so the LoadedMedia lays
                // out with the interaction's aspect ratio. For example, width 800 and height 600
                // give a 1600x1200 texture.
                AddInteractionForTesting();
            }

            void OnError(XmlFile target)
            {
                target.OnComplete -= OnComplete;
                target.OnError -= OnError;

                this.MakeError(target.errorMessage);

                // Ensure the LoadedMedia and the Content try to display
                DispatchReadyToDisplay();
                // The interaction will never be created on this path, so the trap is released here
                // or the page would stay trapped.
                DispatchTrapReleased();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Hide all interaction buttons so prev and next don't
            // show disabled when the page changes.
            foreach (ExternalInteractionButtonMessage.Types b in System.Enum.GetValues(typeof(ExternalInteractionButtonMessage.Types)))
            {
                // DontRequireReceiver keeps this from logging an error when no parent handles
                // button messages.
                this.SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON, new InteractionButtonMessage(b, ExternalInteractionButtonMessage.Actions.Hide, null), SendMessageOptions.DontRequireReceiver);
            }

            // _interaction is still null if the file failed or has not finished loading.
            if (_interaction != null)
            {
                _interaction.Destroy();
            }
        }

        private void AddInteractionForTesting()
        {
            // Create an child gameobject just to encapsulate the new components.
            var gameObject = new GameObject("Interaction");
            gameObject.transform.SetParent(container.transform, false);

            // Add the interaction component. This will modify the xml and 
            // add an error node if something bad happened, otherwise it will
            // load the interaction.
            _interaction = gameObject.AddComponent<ExternalInteractionTestImplementation>();

            // All handlers are attached before Initialize so no event raised during initialization
            // is missed.
            _interaction.OnReadyToDisplay += OnReadyToDisplay;
            _interaction.OnDisplayStarted += OnDisplayStarted;
            _interaction.OnDisplayComplete += OnDisplayComplete;

            // The interaction may pass null callbacks, so every callback is checked before it is
            // invoked.
            _interaction.OnShowRemediation += (title, message, correct, onDismissedCallback) =>
            {
                Main.Instance.gameObject.ShowRemediationWindow(fullThemeXml, title, message, correct, target =>
                {
                    if (onDismissedCallback != null)
                    {
                        onDismissedCallback();
                    }
                });
            };

            _interaction.OnShowOkCancel += (title, message, onOkCallback, onCancelCallback) =>
            {
                Main.Instance.gameObject.ShowOkCancelWindow(fullThemeXml, title, message, target =>
                {
                    if (onOkCallback != null)
                    {
                        onOkCallback();
                    }
                }, target =>
                {
                    if (onCancelCallback != null)
                    {
                        onCancelCallback();
                    }
                });
            };

            _interaction.OnInstructionsRequested += target =>
            {
                // An empty main text is passed, so only the interaction's own instructions are
                // returned.
                var instructions = this.GetInteractionInstructions("");

                // Pass our active interaction instructions so the LoadedMedia will display them
                // if this page has been trapped.
                this.RequestInteractionInstructions(instructions);
            };

            _interaction.OnButtonMessage += message =>
            {
                this.SendMessageUpwards(Main.MESSAGE_TARGET_INTERACTION_BUTTON, new InteractionButtonMessage(message.type, message.action, target =>
                {
                    if (message.onClickCallback != null)
                    {
                        message.onClickCallback();
                    }
                }), SendMessageOptions.DontRequireReceiver);
            };

            _interaction.OnJumpToStep += stepNumber =>
            {
                // Jump to target step
                var targetNode = "<control></control>".Create();
                targetNode.SetAttribute("jumpTarget", stepNumber.ToString());
                targetNode.SetAttribute("type", "jumpToStep");
                targetNode.SetAttribute("visibility", "never");

                // A throwaway Control only carries the jump to subscribers. Handlers must read it
                // during the call, because it is destroyed right after they return.
                var targetControl = this.gameObject.AddComponent<Control>();
                targetControl.fullThemeXml = fullThemeXml;
                // Use local theme from calculation page for push button fonts
                targetControl.localThemeXml = graphicsLocalThemeXml.SelectSingleNode("control_container/controls");
                targetControl.xml = targetNode;
                targetControl.loadedMediaComponent = this.gameObject.GetComponent<LoadedMedia>();

                if (_onClickJumpToStep != null)
                {
                    _onClickJumpToStep(targetControl);
                }

                Destroy(targetControl);
            };

            _interaction.path = Location.path;
            _interaction.fullThemeXml = fullThemeXml;
            _interaction.localThemeXml = null; // use default
            _interaction.xml = _interactionXml;
            _interaction.fontAsset = FontAssets.Instance.fontAsset;
            // A camera with a lower depth renders first, so the main camera's output is drawn over
            // the interaction.
            _interaction.depth = Camera.main.depth - 1;

            // This is the first viewport update that reaches the interaction, since the change
            // detector's earlier calls were skipped while _interaction was null. It runs before
            // Initialize so the interaction starts with a viewport.
            UpdateViewportRect();

            _interaction.Initialize();

            // Each of these handlers detaches itself, so it acts only once per interaction.
            void OnReadyToDisplay(IExternalInteraction target)
            {
                target.OnReadyToDisplay -= OnReadyToDisplay;

                DispatchReadyToDisplay();
            }

            void OnDisplayStarted(IExternalInteraction target)
            {
                target.OnDisplayStarted -= OnDisplayStarted;
            }

            void OnDisplayComplete(IExternalInteraction target)
            {
                target.OnDisplayComplete -= OnDisplayComplete;

                // Completion of the interaction is what releases the page trap.
                DispatchTrapReleased();
            }
        }

        /// <summary>
        /// Maps the container onto a normalized (0–1) screen viewport for the interaction. Padding
        /// attributes are in the same units as xmlWidth/xmlHeight and are scaled to the container.
        /// For example, a 1000-wide container with xmlWidth 1600 and paddingLeft/paddingRight 200
        /// gives paddedWidth 2000, xScale 0.5 and a 100-unit inset on each side.
        /// </summary>
        private void UpdateViewportRect()
        {
            if (_interaction != null)
            {
                Rect rect;
                if (_hasPadding)
                {
                    var screenRect = _containerRectTransformComponent.rect;
                    float left = this.xml.GetInt("@paddingLeft");
                    float right = this.xml.GetInt("@paddingRight");
                    float bottom = this.xml.GetInt("@paddingBottom");
                    float top = this.xml.GetInt("@paddingTop");
                    float paddedWidth = xmlWidth + left + right;
                    float paddedHeight = xmlHeight + bottom + top;
                    float xScale = screenRect.width / paddedWidth;
                    float yScale = screenRect.height / paddedHeight;
                    left *= xScale;
                    right *= xScale;
                    bottom *= yScale;
                    top *= yScale;
                    var min = new Vector2(screenRect.x + left, screenRect.y + bottom);
                    var max = new Vector2(screenRect.x + screenRect.width - right, screenRect.y + screenRect.height - top);
                    // min and max are in the container's local space, so they are converted to
                    // world space before building the rect.
                    min = _containerRectTransformComponent.TransformPoint(min);
                    max = _containerRectTransformComponent.TransformPoint(max);
                    rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
                }
                else
                {
                    rect = _containerRectTransformComponent.GetWorldRect();
                }
                // The world rect is divided by the screen size as if its units were pixels. For
                // example, x 480 on a 1920-wide screen gives 0.25.
                float x = rect.x / Screen.width;
                float y = rect.y / Screen.height;
                float width = rect.width / Screen.width;
                float height = rect.height / Screen.height;
                var viewport = new Rect(x, y, width, height);

                // In some layout configurations, updating the interaction viewport causes the 
                // control bar layout to change which in turn causes the viewport to change
                // which creates an infinite loop of viewport changes. If we are updating
                // the viewport in hopes of a layout change, we need to block a new update
                // in that case.
                if (!_lastRect.Equals(viewport))
                {
                    _lastRect = viewport;
                    _interaction.viewportRect = viewport;
                }
            }
        }

        private float xmlWidth
        {
            get
            {
                // The attribute is doubled, so the default 800 gives 1600, as does a null xml.
                return (xml == null ? 1600 :
                    // In some configurations we are scaling up the size of the interactions because
                    // the activity wants embedded interactions to be twice the size of the full interactions
                    // thumbnail. We could define the interaction handling the scaling, such as in this
                    // class, but the current way appears to be working.
                    xml.GetFloat("@width", DEFAULT_XML_WIDTH) * 2);
            }
        }

        private float xmlHeight
        {
            get
            {
                // The attribute is doubled, so the default 600 gives 1200.
                return (xml == null ? 600 :
                    // In some configurations we are scaling up the size of the interactions because
                    // the activity wants embedded interactions to be twice the size of the full interactions
                    // thumbnail. We need to also provide a height in relative to the new width
                    // so that the math works correctly.
                    // We could define the interaction handling the scaling, such as in this
                    // class, but the current way appears to be working.
                    xml.GetFloat("@height", DEFAULT_XML_HEIGHT) * 2);
            }
        }

        public override bool requiresInteractionIcon
        {
            get
            {
                // This is false until the interaction exists.
                return _interaction != null && _interaction.requiresInteractionIcon;
            }
        }

        /// <summary>
        /// Each call creates new InteractionInstruction child objects under this object, one per
        /// instruction the interaction reports.
        /// </summary>
        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            var instructions = new List<InteractionInstruction>();
            foreach (var instruction in _interaction.GetInteractionInstructions(mainInstructionText))
            {
                var gameObject = new GameObject();
                gameObject.transform.SetParent(this.gameObject.transform, false);

                var interactionInstruction = gameObject.AddComponent<InteractionInstruction>();
                interactionInstruction.fullThemeXml = fullThemeXml;
                interactionInstruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstruction.caption = instruction.text;
                // The interaction reports screen positions, and these are converted to world
                // points through the main camera.
                interactionInstruction.pointTo = Camera.main.ScreenToWorldPoint(instruction.screenPosition);
                interactionInstruction.direction = (int)instruction.direction;
                interactionInstruction.flags = InteractionInstruction.Flags.Normal;

                instructions.Add(interactionInstruction);
            }
            return instructions;
        }
    }
}
