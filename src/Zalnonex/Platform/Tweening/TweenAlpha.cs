/*
 * Fades obj's CanvasGroup. Update computes the alpha through Tween, and the currentValue setter
 * writes it to the group before notifying listeners.
 */
using UnityEngine;

namespace Zalnonex.Platform.Tweening
{
  /// <summary>
  /// Tweens the alpha of obj's CanvasGroup.
  /// </summary>
  [System.Serializable]
  public class TweenAlpha : Tween<float>
  {
    // Public Constructors ==========================
    public TweenAlpha() : base() {}
    public TweenAlpha(TweenAlpha source, float startTime) : base(source, startTime) {}
    
    // Overrides ==========================
    public override float currentValue {
      protected set {
        _currentValue = value;
        // With no obj or no CanvasGroup, the value is still tracked and the events still fire.
        CanvasGroup canvasGroup = obj != null ? obj.GetComponent<CanvasGroup>() : null;
        if (canvasGroup != null) {
          canvasGroup.alpha = currentValue;
        }
        DispatchOnMotionChange();
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      if (currentTime > startTime + delay && !canStart) {
        // With a delay, begin is re-read from the group's alpha at the moment the delay ends, so
        // the fade starts from whatever alpha the group has then.
        if (delay > 0 && obj != null && obj.GetComponent<CanvasGroup>() != null) {
          begin = obj.GetComponent<CanvasGroup>().alpha;
        }
        canStart = true;
      }
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
}
