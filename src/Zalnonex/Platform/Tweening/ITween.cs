/*
 * Hides the value type of Tween<T>, so a caller can hold tweens of any type together. The caller
 * passes the time to Start and to each Update instead of the tween reading a clock.
 */
using System;

namespace Zalnonex.Platform.Tweening
{
  /// <summary>
  /// A tween driven by UnityTween.
  /// </summary>
  public interface ITween
  {
    int id { get; }
    bool ended { get; set; }
    bool looping { get; }
    bool isPlaying { get; }
    bool allowMultipleConcurrent { get; }
    
    event Action<ITween> OnMotionStart;
    event Action<ITween> OnMotionChange;
    event Action<ITween> OnMotionFinish;
    
    void Update(float currentTime);
    void Start(float currentTime);
    void Stop();
    void Pause();
    void Resume();
    void Rewind();
  }
}
