/*
 * Declares an empty Unity component with no behaviour of its own.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
   public class TooltipPopup : MonoBehaviour { }
}
