/*
 * Carries button commands and navigation positions as small read-only objects.
 * InteractionButtonMessage bundles which button is meant, what to do with it, a click handler and
 * optional XML. One of its constructors takes these values directly, while the other translates
 * the ExternalInteractions message enums into this class's own. NavigationTarget stores four
 * integer coordinates, and every overload sets the ones it does not receive to zero.
 */
using System;
using System.Xml;
using Zalnonex.Platform.UserInterface.Buttons;

namespace Zalnonex.Platform
{
    /// <summary>
    /// Fields are assigned only in the constructors and exposed through getters, so a message
    /// cannot change after it is built.
    /// </summary>
    public class InteractionButtonMessage
    {
        public enum Actions
        {
            Anounce,
            Show,
            Hide,
            Enable,
            Disable
        };

        public enum Types
        {
            None,
            CheckAnswers,
            NextQuestion,
            TryAgain,
            ShowAnswers,
            ShowMyAnswers,
            ExternalDocuments
        };

        private Types _type;
        private Actions _action;
        private Action<ButtonBase> _onClickCallback;
        private XmlNode _xml;

        public Types type { get { return _type; } }
        public Actions action { get { return _action; } }
        public Action<ButtonBase> onClickCallback { get { return _onClickCallback; } }
        public XmlNode xml { get { return _xml; } }

        /// <summary>
        /// Being private, this stops code outside the class from creating an empty message, so
        /// callers must use one of the two public constructors.
        /// </summary>
        private InteractionButtonMessage() { }

        /// <summary>
        /// When the xml argument is omitted, the message holds null.
        /// </summary>
        public InteractionButtonMessage(
            Types type,
            Actions action,
            Action<ButtonBase> onClickCallback,
            XmlNode xml = null)
        {
            _type = type;
            _action = action;
            _onClickCallback = onClickCallback;
            _xml = xml;
        }
        public InteractionButtonMessage(
            ExternalInteractions.ExternalInteractionButtonMessage.Types type,
            ExternalInteractions.ExternalInteractionButtonMessage.Actions action,
            Action<ButtonBase> onClickCallback)
        {
            // Only the five listed external types are mapped. Any other external value leaves
            // _type at its enum default, Types.None, because nothing else assigns it.
            switch (type)
            {
                case ExternalInteractions.ExternalInteractionButtonMessage.Types.CheckAnswers:
                    _type = Types.CheckAnswers;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Types.NextQuestion:
                    _type = Types.NextQuestion;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Types.ShowAnswers:
                    _type = Types.ShowAnswers;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Types.ShowMyAnswers:
                    _type = Types.ShowMyAnswers;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Types.TryAgain:
                    _type = Types.TryAgain;
                    break;
            }

            // Only four actions are mapped. An unlisted external action leaves _action at
            // Actions.Anounce, the first member and therefore the enum default.
            switch (action)
            {
                case ExternalInteractions.ExternalInteractionButtonMessage.Actions.Disable:
                    _action = Actions.Disable;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Actions.Enable:
                    _action = Actions.Enable;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Actions.Hide:
                    _action = Actions.Hide;
                    break;
                case ExternalInteractions.ExternalInteractionButtonMessage.Actions.Show:
                    _action = Actions.Show;
                    break;
            }

            _onClickCallback = onClickCallback;
            // A message built from the external enums never carries XML.
            _xml = null;
        }
    }

    /// <summary>
    /// Holds a navigation position whose parts can only be set through the constructors.
    /// </summary>
    public class NavigationTarget
    {
        private int _soaNumber;
        private int _pageNumber;
        private int _branchNumber;
        private int _branchPartNumber;

        public NavigationTarget()
        {
            _soaNumber = 0;
            _pageNumber = 0;
            _branchNumber = 0;
            _branchPartNumber = 0;
        }
        /// <summary>
        /// For example, new NavigationTarget(5) gives soaNumber 0, pageNumber 5, branchNumber 0 and
        /// branchPartNumber 0.
        /// </summary>
        public NavigationTarget(int pageNumber)
        {
            _soaNumber = 0;
            _pageNumber = pageNumber;
            _branchNumber = 0;
            _branchPartNumber = 0;
        }
        /// <summary>
        /// With three arguments the first one is the page number and soaNumber stays 0. With four
        /// arguments the first one is soaNumber, so the meaning of each position shifts between
        /// these overloads.
        /// </summary>
        public NavigationTarget(int pageNumber, int branchNumber, int branchPart)
        {
            _soaNumber = 0;
            _pageNumber = pageNumber;
            _branchNumber = branchNumber;
            _branchPartNumber = branchPart;
        }
        public NavigationTarget(int soaNumber, int pageNumber, int branchNumber, int branchPart)
        {
            _soaNumber = soaNumber;
            _pageNumber = pageNumber;
            _branchNumber = branchNumber;
            _branchPartNumber = branchPart;
        }

        public int soaNumber { get { return _soaNumber; } }
        public int pageNumber { get { return _pageNumber; } }
        public int branchNumber { get { return _branchNumber; } }
        public int branchPartNumber { get { return _branchPartNumber; } }

    }
}
