/*
 * Base behaviour for one piece of page media. A host assigns theme XML, the media's own XML node,
 * graphics and XML paths, a container and two layout flags, and Unity's Start then checks that
 * every one of them was set before a subclass builds its texture. Subclasses call
 * DispatchReadyToDisplay once the texture exists and DispatchTrapReleased to free whatever
 * interaction trap waits on them. Click, enter and exit events from nested LoadedMedia components
 * are relayed through this object's own events. Media commands are filtered by the XML's mediaID
 * attribute, and helpers size textures from the XML's width and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Theming;
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects {
    public abstract class LoadedMediaDriver : InstructionRequesterBase, IThemed, IXmlDriven, IInstructable, ITrappable, IPausable {
        /// <summary>
        /// Stays empty until MakeError records a message, which errorMessage then exposes.
        /// </summary>
        private string _errorMessage = "";


        private XmlNode _fullThemeXml;
        private XmlNode _graphicsLocalThemeXml;
        private XmlNode _localThemeXml;
        private XmlNode _xml;
        private string _graphicsPath;
        private string _xmlsPath;
        private GameObject _container;
        /// <summary>
        /// Nullable so VerifyDependencies can tell an unassigned flag from false; the bool
        /// properties read .Value, which throws InvalidOperationException if nothing was ever
        /// assigned.
        /// </summary>
        private bool? _isFloated;
        private bool? _isFullscreenLayout;
        private Texture _texture;
        private bool _paused;

        //Event: ON READY TO DISPLAY
        private event Action<LoadedMediaDriver> _onReadyToDisplay;

        public event Action<LoadedMediaDriver> OnReadyToDisplay {
            add => _onReadyToDisplay += value;
            remove => _onReadyToDisplay -= value;
        }

        //event: OnTrapReleased
        private event Action<ITrappable> _onTrapReleased;

        public event Action<ITrappable> OnTrapReleased {
            add => _onTrapReleased += value;
            remove => _onTrapReleased -= value;
        }

        /// <summary>
        /// Listeners run once and then the whole list is dropped, so a second call does nothing
        /// unless someone subscribed again in between.
        /// </summary>
        public void ReleaseTrap() {
            if (_onTrapReleased != null) {
                _onTrapReleased(this);
                _onTrapReleased = null;
            }
        }

        //Event: OnControlClickBranch
        private event Action<Control> _onControlClickBranch;

        public event Action<Control> OnControlClickBranch {
            add => _onControlClickBranch += value;
            remove => _onControlClickBranch -= value;
        }

        //Event: OnControlEnterBranch
        private event Action<Control> _onControlEnterBranch;

        public event Action<Control> OnControlEnterBranch {
            add => _onControlEnterBranch += value;
            remove => _onControlEnterBranch -= value;
        }

        private event Action<Control> _onControlExitBranch;

        public event Action<Control> OnControlExitBranch {
            add => _onControlExitBranch += value;
            remove => _onControlExitBranch -= value;
        }

        public XmlNode fullThemeXml {
            protected get => _fullThemeXml;
            set {
                _fullThemeXml = value;
                // Assigning also caches the graphic node under template_component/content/graphic;
                // a null value throws here, and a theme without that path leaves the cache null,
                // which VerifyDependencies then rejects.
                _graphicsLocalThemeXml = _fullThemeXml.SelectSingleNode("template_component/content/graphic");
            }
        }

        protected XmlNode graphicsLocalThemeXml => _graphicsLocalThemeXml;

        public XmlNode localThemeXml {
            protected get => _localThemeXml;
            set => _localThemeXml = value;
        }

        public XmlNode xml {
            get => _xml;
            set {
                // Assignable only once: the check demands that no node was set before.
                Contract.Requires(_xml == null, "_xml is null");
                _xml = value;
            }
        }

        public string graphicsPath {
            protected get => _graphicsPath;
            set => _graphicsPath = value;
        }

        public string xmlsPath {
            protected get => _xmlsPath;
            set => _xmlsPath = value;
        }

        public GameObject container {
            protected get => _container;
            set => _container = value;
        }

        public virtual void ModifyCallout(string labelName, string labelValue = null, string labelTextColor = null) {
        }

        //For classes that are holding an LM object as a subforeground or subbackground media object, This method will effectively propagate the OnControlClickBranch/Enter/Exit events from a new LM.   Call it immediately after Instatiating a new LM object.
        protected void AddSubMediaControlBranchListeners(LoadedMedia loadedMediaComponent) {
            // Null is checked when the child fires, not now, so listeners added to this object
            // later still receive relayed events; these anonymous handlers cannot be removed from
            // the child afterwards.
            loadedMediaComponent.OnControlClickBranch += delegate(Control target) {
                if (_onControlClickBranch != null) {
                    _onControlClickBranch(target);
                }
            };
            loadedMediaComponent.OnControlEnterBranch += delegate(Control target) {
                if (_onControlEnterBranch != null) {
                    _onControlEnterBranch(target);
                }
            };
            loadedMediaComponent.OnControlExitBranch += delegate(Control target) {
                if (_onControlExitBranch != null) {
                    _onControlExitBranch(target);
                }
            };
        }
            
        public virtual bool paused {
            get => _paused;
            set => _paused = value;
        }

        public Texture texture {
            get => _texture;
            protected set => _texture = value;
        }

        //Returns the LM component of this game object.
        protected LoadedMedia mainLoadedMediaComponent => gameObject.GetComponent<LoadedMedia>();

        public virtual bool willHandleAutoStart => false;

        public string errorMessage => _errorMessage;

        public void MediaControlCommand(MediaControl mediaControl) {
            // mediaID defaults to -1 when the attribute is missing; for example mediaID="3" with a
            // control aimed at media 5 returns early, so only commands for this media reach the
            // overload below.
            if (xml.GetInt("@mediaID", -1) != mediaControl.mediaId) {
                return;
            }
            MediaControlCommand(mediaControl.command, mediaControl.mediaId, mediaControl.mediaCommandFrame);
        }

        public virtual void MediaControlCommand(MediaControl.Command command, int mediaId, int mediaCommandFrame) {
            // The base body only performs this filter; subclasses add the actual command handling
            // after it.
            if (xml.GetInt("@mediaID", -1) != mediaId) {
                return;
            }
        }

        public virtual bool requiresInteractionIcon => false;

        public virtual List<InteractionInstruction> GetInteractionInstructions(
            string mainInstructionText) {
            return new List<InteractionInstruction>();
        }

        protected Texture2D MakeError(string message) {
            _errorMessage = message;
            // The error texture is twice the XML width and height, 400×300 by default giving
            // 800×600; the message is kept for errorMessage and the texture is published through
            // the texture property.
            var texture =
                new Texture2D((int) (xml.GetInt("@width", 400) * 2f),
                    (int) (xml.GetInt("@height", 300) * 2f));
            texture.MakeError(message);

            this.texture = texture;
            return texture;
        }

        /// <summary>
        /// Fires on every call; unlike ReleaseTrap, listeners stay subscribed.
        /// </summary>
        protected void DispatchReadyToDisplay() {
            if (_onReadyToDisplay != null) {
                _onReadyToDisplay(this);
            }
        }

        public void DispatchTrapReleased() {
            ReleaseTrap();
        }

        /*==================================Newly Refactored Methods =======*/
        protected virtual void VerifyDependencies() {
            // Run from Start, so a host must assign every one of these after adding the component
            // and before Unity calls Start.
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_graphicsLocalThemeXml != null, "_graphicsLocalThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
            Contract.Requires(_graphicsPath != null, "_graphicsPath is not null");
            Contract.Requires(_xmlsPath != null, "_xmlsPath is not null");
            Contract.Requires(_container != null, "_container is not null");
            Contract.Requires(_isFloated != null, "_isFloated is not null");
            Contract.Requires(_isFullscreenLayout != null, "_isFullscreenLayout is not null");
        }

        protected virtual void Start() {
            VerifyDependencies();
        }

        protected virtual void OnDestroy() {
            // Drops ready listeners, destroys the texture held by this driver and stops any
            // coroutines it started.
            _onReadyToDisplay = null;
            _texture.DestroySafe();
            this.StopAllCoroutines();
        }

        /*=============================GETLIB METHODS==========================*/
        /*===============Utilities=================*/
        protected Texture2D CreateTextureFromXml(float defaultWidth = 400, float defaultHeight = 500,
            bool forceDefaultSize = false) {
            int width;
            int height;
            // forceDefaultSize ignores both the XML and the layout flags, using the given defaults
            // exactly as passed.
            if (forceDefaultSize) {
                width = (int) defaultWidth;
                height = (int) defaultHeight;
            }
            else if (isFullscreenLayout && !isFloated) {
                var windowSize = transform.GetWindowSize(true);
                width = (int) xml.GetFloat("@width", windowSize.x / 2f);
                height = (int) xml.GetFloat("@height", Mathf.Max(windowSize.y / 2f, width / 1.33333334f));
            }
            else {
                // Non-positive defaults fall back to 400 and 500.
                width = (int) xml.GetFloat("@width", defaultWidth <= 0 ? 400 : defaultWidth);
                height = (int) xml.GetFloat("@height", defaultHeight <= 0 ? 500 : defaultHeight);
            }
            var texture = new Texture2D(width, height);
            texture.MakeSolid(new Color(1, 1, 1));
            return texture;
        }

        protected RenderTexture CreateRenderTextureFromXml(float defaultWidth = 400, float defaultHeight = 500) {
            int width;
            int height;
            // Same sizing as CreateTextureFromXml without the forced-default option; the 24 gives
            // the render texture a 24-bit depth buffer.
            if (isFullscreenLayout && !isFloated) {
                var windowSize = transform.GetWindowSize(true);
                width = (int) xml.GetFloat("@width", windowSize.x / 2f);
                height = (int) xml.GetFloat("@height", Mathf.Max(windowSize.y / 2f, width / 1.33333334f));
            }
            else {
                width = (int) xml.GetFloat("@width", defaultWidth <= 0 ? 400 : defaultWidth);
                height = (int) xml.GetFloat("@height", defaultHeight <= 0 ? 500 : defaultHeight);
            }
            return new RenderTexture(width, height, 24);
        }

        /*================Setters/Getters=============*/
        public bool isFullscreenLayout {
            protected get => _isFullscreenLayout.Value;
            set => _isFullscreenLayout = value;
        }

        public bool isFloated {
            protected get => _isFloated.Value;
            set => _isFloated = value;
        }

        /// <summary>
        /// Explicit interface member so IXmlDriven callers get the component's own GameObject.
        /// </summary>
        GameObject IXmlDriven.gameObject => base.gameObject;
    }
}
