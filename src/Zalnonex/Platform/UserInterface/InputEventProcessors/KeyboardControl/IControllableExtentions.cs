/*
 * Checks whether a keyboard-controllable item can take part in navigation and can be seen, and
 * scrolls it into view. IsValidItem is the base gate: HasValidComponent builds on it, and ScrollTo
 * uses both to pick a combo box, a parent scroll panel or nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    public static class IControllableExtentions
    {
        public static bool IsValidItem(this IControllable instance)
        {
            if (instance == null || instance.gameObject == null)
                return false;

            if (!instance.gameObject.activeSelf || !instance.gameObject.activeInHierarchy)
                return false;

            // A non-interactable item still counts as valid only when a screen reader exists and
            // is enabled and the object carries an InteractableStatusIgnorer, so it can still be
            // reached and announced.
            if (!instance.interactable)
            {
                InteractableStatusIgnorer ignorer;
                if (ScreenReader.Instance != null && ScreenReader.Instance.enabled &&
                    instance.gameObject.TryGetComponent(out ignorer))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        public static bool HasValidComponent<T>(this IControllable instance) where T : MonoBehaviour
        {
            if (!instance.IsValidItem()) return false;
            // One enabled component of type T is enough; disabled ones are skipped.
            foreach (T comp in instance.gameObject.GetComponents<T>())
            {
                if (comp.enabled)
                    return true;
            }

            return false;
        }

        public static bool IsHiddenByMask(this IControllable instance)
        {
            Rect rect = instance.rect;
            // Masks on the object itself and on its parents are checked; only a mask whose world
            // rect misses the item entirely hides it, so a partly clipped item counts as visible.
            foreach (Mask mask in instance.gameObject.GetComponentsInParent<Mask>())
            {
                if (!mask.rectTransform.GetWorldRect().Overlaps(rect))
                {
                    return true;
                }
            }

            foreach (RectMask2D mask in instance.gameObject.GetComponentsInParent<RectMask2D>())
            {
                if (!mask.rectTransform.GetWorldRect().Overlaps(rect))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsOutOfBounds(this IControllable instance, Rect boundingRect)
        {
            // A single rect outside the bounds is enough; an item with no rects is never out of
            // bounds.
            foreach (Rect rect in instance.rects)
            {
                if (!boundingRect.Overlaps(rect))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ScrollTo(this IControllable instance)
        {
            // Combo boxes scroll their own list to the item index, so they are handled before the
            // scroll panel path.
            if (instance.HasValidComponent<ComboBox>())
            {
                return instance.gameObject.GetComponent<ComboBox>().ScrollTo(instance.itemIndex);
            }

            // Scrollbars are excluded, and the nearest ScrollPanel above the item brings its rect
            // into view; without one the result is false.
            if (instance.IsValidItem() &&
                !instance.HasValidComponent<Scrollbar>())
            {
                ScrollPanel scrollPanel = instance.gameObject.GetComponentInParent<ScrollPanel>();
                return scrollPanel != null && scrollPanel.ScrollTo(instance.rect, true);
            }

            return false;
        }
    }
}
