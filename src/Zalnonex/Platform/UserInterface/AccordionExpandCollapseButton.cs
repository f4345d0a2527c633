/*
 * Awake lays the children out in a row. Start runs after both theme nodes have been set, builds an
 * expand button and a collapse button from the local theme, and shows one of them. showStateTwo
 * switches which one is active. A click on either raises the single OnClick.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Buttons;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// The accordion's expand all / collapse all button: it shows the local theme's "expand" button, or its
    /// "collapse" button when showStateTwo is set; a click on either raises OnClick.
    /// </summary>
    public class AccordionExpandCollapseButton : MonoBehaviour, IThemed
    {
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;

        /// <summary>
        /// This is false by default, so the expand button shows first.
        /// </summary>
        private bool _showStateTwo;
        private GameObject _stateOneButton;
        private GameObject _stateTwoButton;

        public event Action<AccordionExpandCollapseButton> OnClick;

        //-------------------------------------------------------------------------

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

        public bool showStateTwo
        {
            get { return _showStateTwo; }
            // A value set before Start is only stored, because UpdateState skips until the buttons
            // exist. Start then applies it.
            set { _showStateTwo = value; UpdateState(); }
        }

        //-------------------------------------------------------------------------

        private void VerifyDependencies()
        {
            // Both theme nodes must be set between AddComponent and Start, because MakeButton
            // reads the local one.
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        private void Awake()
        {
            gameObject.AddOrGetComponent<RectTransform>();
            HorizontalLayoutGroup layoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();
            // Without these settings the row would stretch the buttons, whereas this way each
            // keeps its themed size.
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childForceExpandHeight = false;
        }

        private void Start()
        {
            VerifyDependencies();

            _stateOneButton = MakeButton("expand");
            _stateTwoButton = MakeButton("collapse");
            UpdateState();
        }

        private void OnDestroy()
        {
            // Dropping listeners here stops the destroyed object from holding on to them.
            OnClick = null;
        }

        private GameObject MakeButton(string name)
        {
            GameObject buttonObject = new GameObject(name);
            buttonObject.transform.SetParent(gameObject.transform, false);
            buttonObject.MakeButton(_localThemeXml.SelectSingleNode(name), null).OnClick += OnButtonClick;
            return buttonObject;
        }

        private void OnButtonClick(ButtonBase target)
        {
            if (OnClick != null)
            {
                // The event does not say which button was clicked, so showStateTwo tells a
                // listener which one was visible.
                OnClick(this);
            }
        }

        private void UpdateState()
        {
            // Both buttons are made together in Start, so checking one is enough.
            if (_stateOneButton != null)
            {
                _stateOneButton.SetActive(!_showStateTwo);
                _stateTwoButton.SetActive(_showStateTwo);
            }
        }
    }
}
