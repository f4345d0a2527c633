/*
 * Sends configurable messages up the transform hierarchy when a "Dropdown List" object starts and
 * when it is destroyed. An instance on an object with any other name sends nothing. Start sends
 * the opened message and OnDestroy sends the closed message. Neither send requires a receiver.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
    public class ComboBoxDropDownOpenDetector : MonoBehaviour
    {
        [SerializeField] private string _onOpenedFunctionName;
        public string onOpenedFunctionName { set { _onOpenedFunctionName = value; } }

        [SerializeField] private string _onClosedFunctionName;
        public string onClosedFunctionName { set { _onClosedFunctionName = value; } }

        // -------------------------------------------------------
        void Start()
        {
            // A null function name turns this message off.
            if (name == "Dropdown List" && _onOpenedFunctionName != null)
            {
                SendMessageUpwards(_onOpenedFunctionName, SendMessageOptions.DontRequireReceiver);
            }
        }

        // -------------------------------------------------------
        void OnDestroy()
        {
            if (name == "Dropdown List" && _onClosedFunctionName != null)
            {
                SendMessageUpwards(_onClosedFunctionName, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
