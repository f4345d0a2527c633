using System;

namespace Zalnonex.Platform.UserInterface.Buttons
{
    /// <summary>
    /// The click interface of a button made by GameObject.MakeButton: a ButtonBase converts to it, and its
    /// OnClick is the button's own.
    /// </summary>
    public class ButtonInterface
    {
        private readonly ButtonBase _button;

        private ButtonInterface(ButtonBase button)
        {
            _button = button;
        }

        public static implicit operator ButtonInterface(ButtonBase button)
        {
            return button == null ? null : new ButtonInterface(button);
        }

        public event Action<ButtonBase> OnClick
        {
            add { _button.OnClick += value; }
            remove { _button.OnClick -= value; }
        }
    }
}
