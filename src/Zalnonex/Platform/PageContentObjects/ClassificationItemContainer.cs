/*
 * Adds, in Awake, a RectTransform that stretches over the whole parent and has its pivot at the
 * top-left corner.
 */
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
   public class ClassificationItemContainer : MonoBehaviour
   {
      private RectTransform _rectTransformComponent;

      private void Awake()
      {
         _rectTransformComponent = gameObject.AddComponent<RectTransform>();

         _rectTransformComponent.anchorMin = new Vector2(0, 0);
         _rectTransformComponent.anchorMax = new Vector2(1, 1);
         _rectTransformComponent.pivot = new Vector2(0.0f, 1.0f);
      }
   }
}
