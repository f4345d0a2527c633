/*
 * Has no members of its own; attaching it only gives a GameObject the IInteractableStatusIgnorer
 * interface.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public class InteractableStatusIgnorer : MonoBehaviour, IInteractableStatusIgnorer
  {
  }
}
