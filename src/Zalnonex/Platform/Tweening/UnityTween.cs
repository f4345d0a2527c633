/*
 * Drives property animations on Unity objects from a MonoBehaviour controller. Each Tween<T>
 * subclass writes its interpolated value into one target property: anchored position, world
 * position, rotation as Euler angles or local scale. TweenFloatValue instead only reports its
 * value through DispatchOnMotionChange. UnityTween keeps copies of added tweens, advances them
 * with Time.time every frame, drops finished ones whose looping flag is off, and restarts the
 * looped list when the finished count matches what remains. When a tween of a type that disallows
 * concurrency starts moving, it ends the other tweens of that same type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Tweening
{
  /// <summary>
  /// Tweens anchoredPosition.
  /// </summary>
  [System.Serializable]
  public class TweenAnchoredPosition : Tween<Vector2>
  {
    // Public Constructors ==========================
    public TweenAnchoredPosition() : base() {}
    public TweenAnchoredPosition(float startTime) : base(startTime) {}
    public TweenAnchoredPosition(TweenAnchoredPosition source) : base(source) {}
    public TweenAnchoredPosition(TweenAnchoredPosition source, float startTime) : base(source, startTime) {}
    
    // Overrides ==========================
    public override Vector2 currentValue {
      // Every assignment writes the RectTransform's anchoredPosition right away; the as cast
      // yields null for a plain Transform, so obj must carry a RectTransform.
      protected set {
        _currentValue = value;
        if (obj != null) {
          (obj.transform as RectTransform).anchoredPosition = currentValue;
        }
        DispatchOnMotionChange();
      }
    }
    
    public override bool allowMultipleConcurrent {
      get {
        // Allow only one tween of this type at a time. If more are added,
        // the previous ones are canceled.
        return false;
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      // Runs once, on the first update after startTime + delay.
      if (currentTime > startTime + delay && !canStart) {
        // With a positive delay the start value is read again when the delay ends, so the tween
        // begins from wherever the object is at that moment; with no delay the copied begin is
        // used unchanged.
        if (delay > 0 && obj != null) {
          begin = (obj.transform as RectTransform).anchoredPosition;
        }        
        canStart = true;
      }
      // Applied on every call, including calls before canStart is set; the value comes from
      // GetCurrentValue.
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
  
  /// <summary>
  /// Tweens a float value.
  /// </summary>
  [System.Serializable]
  public class TweenFloatValue : Tween<float>
  {
    // Public Constructors ==========================
    public TweenFloatValue() : base() {}
    public TweenFloatValue(float startTime) : base(startTime) {}
    public TweenFloatValue(TweenFloatValue source) : base(source) {}
    public TweenFloatValue(TweenFloatValue source, float startTime) : base(source, startTime) {}
    
    // Overrides ==========================
    public override float currentValue {
      get {
        return(_currentValue);
      }
      // No object is touched; only listeners of the motion-change event receive the value.
      protected set {
        _currentValue = value;
        DispatchOnMotionChange();
      }
    }
    
    public override bool allowMultipleConcurrent {
      get {
        // Allow more than one tween of this type at a time. If more are added,
        // the previous ones are not canceled.
        return true;
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      // There is no resampling here: begin stays as supplied even when there is a delay.
      if (currentTime > startTime + delay && !canStart) {
        canStart = true;
      }
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
  
  /// <summary>
  /// Tweens position.
  /// </summary>
  [System.Serializable]
  public class TweenPosition : Tween<Vector3>
  {
    // Public Constructors ==========================
    public TweenPosition() : base() {}
    public TweenPosition(float startTime) : base(startTime) {}
    public TweenPosition(TweenPosition source, float startTime) : base(source, startTime) {}
    public TweenPosition(TweenPosition source) : base(source) {}
    
    // Overrides ==========================
    public override Vector3 currentValue {
      protected set {
        _currentValue = value;
        if (obj != null) {
          obj.transform.position = currentValue;
        }
        DispatchOnMotionChange();
      }
    }
    
    public override bool allowMultipleConcurrent {
      get {
        // Allow only one tween of this type at a time. If more are added,
        // the previous ones are canceled.
        return false;
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      if (currentTime > startTime + delay && !canStart) {
        // As with anchored position, a positive delay makes the tween start from the object's
        // world position at the end of the delay.
        if (delay > 0 && obj != null) {
          begin = obj.transform.position;
        }        
        canStart = true;
      }
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
  
  /// <summary>
  /// Tweens rotation.
  /// </summary>
  [System.Serializable]
  public class TweenRotation : Tween<Vector3>
  {
    // Public Constructors ==========================
    public TweenRotation() : base() {}
    public TweenRotation(float startTime) : base(startTime) {}
    public TweenRotation(TweenRotation source) : base(source) {}
    public TweenRotation(TweenRotation source, float startTime) : base(source, startTime) {}
    
    // Overrides ==========================
    public override Vector3 currentValue {
      protected set {
        _currentValue = value;
        if (obj != null) {
          // Euler angles are converted with Quaternion.Euler on each write.
          obj.transform.rotation = Quaternion.Euler(currentValue);
        }
        DispatchOnMotionChange();
      }
    }
    
    public override bool allowMultipleConcurrent {
      get {
        // Allow only one tween of this type at a time. If more are added,
        // the previous ones are canceled.
        return false;
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      if (currentTime > startTime + delay && !canStart) {
        if (delay > 0 && obj != null) {
          // eulerAngles reads back in the range 0 to 360, so a start at -90 degrees is picked up
          // as 270 and interpolation runs from there.
          begin = obj.transform.rotation.eulerAngles;
        }        
        canStart = true;
      }
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
  
  /// <summary>
  /// Tweens scale.
  /// </summary>
  [System.Serializable]
  public class TweenScale : Tween<Vector3>
  {
    // Public Constructors ==========================
    public TweenScale() : base() {}
    public TweenScale(float startTime) : base(startTime) {}
    public TweenScale(TweenScale source, float startTime) : base(source, startTime) {}
    public TweenScale(TweenScale source) : base(source) {}
    
    // Overrides ==========================
    public override Vector3 currentValue {
      protected set {
        _currentValue = value;
        if (obj != null) {
          // Scale is written in local space, whereas TweenPosition writes world position.
          obj.transform.localScale = currentValue;
        }
        DispatchOnMotionChange();
      }
    }
    
    public override bool allowMultipleConcurrent {
      get {
        // Allow only one tween of this type at a time. If more are added,
        // the previous ones are canceled.
        return false;
      }
    }
    
    // Public Methods ==========================
    public override void Update(float currentTime) {
      if (currentTime > startTime + delay && !canStart) {
        if (delay > 0 && obj != null) {
          begin = obj.transform.localScale;
        }        
        canStart = true;
      }
      currentValue = GetCurrentValue(begin, finish, currentTime);
    }
  }
}

namespace Zalnonex.Platform.Tweening
{
  /// <summary>
  /// Tween controller.
  /// </summary>
  public class UnityTween : MonoBehaviour
  {
    // Private Variables ==========================
    private List<ITween> _tweens = new List<ITween>();
    /// <summary>
    /// Tweens restarted together once a loop cycle finishes; they are also held in _tweens.
    /// </summary>
    private List<ITween> _loopedTweens = new List<ITween>();
    /// <summary>
    /// Scratch copy of _tweens, reused every frame, so Update can remove entries from _tweens while
    /// iterating.
    /// </summary>
    private List<ITween> _updateList = new List<ITween>();
    
    // Private Methods ==========================
    private void Update() {
      int finishedCount = 0;
      // Iterating a copy is required because _tweens.Remove below would otherwise invalidate the
      // enumerator and throw.
      _updateList.AddRange(_tweens);
      foreach (ITween tween in _updateList) {
        if (!tween.ended) {
          tween.Update(Time.time);
        }
        // Checked again after Update, so a tween that ends this frame, or that ClearTweensSameType
        // ended earlier in the loop, is counted now.
        if (tween.ended) {
          finishedCount++;
          // Remove non-looped tweens when complete.
          if (!tween.looping) {
            _tweens.Remove(tween);
          }
        }
      }
      _updateList.Clear();
      // Compared with the count left after removals; e.g. two looping tweens that have both ended
      // give 2 == 2 and are restarted, and with no tweens left 0 == 0 also triggers it.
      if (finishedCount == _tweens.Count) {
        RestartLoopedTweens();
      }
    }
    
    private void RestartLoopedTweens() {
      foreach (ITween tween in _loopedTweens) {
        // Restarted with the current time; OnMotionStart is not re-attached, so a restart does not
        // clear other tweens.
        tween.Start(Time.time);
      }
    }
    
    // Public Methods ==========================
    public ITween Add(ITween tween, bool loop = false) {
      // Null is returned for a tween of any other type, and nothing is added.
      ITween newTween = null;
      // Create a copy of the given tween so the source tween info is not shared between tweens.
      if (tween is TweenAnchoredPosition) {
        // Each copy starts at the current Time.time.
        newTween = new TweenAnchoredPosition(tween as TweenAnchoredPosition, Time.time);
      }
      else if (tween is TweenPosition) {
        newTween = new TweenPosition(tween as TweenPosition, Time.time);
      }
      else if (tween is TweenRotation) {
        newTween = new TweenRotation(tween as TweenRotation, Time.time);
      }
      else if (tween is TweenScale) {
        newTween = new TweenScale(tween as TweenScale, Time.time);
      }
      else if (tween is TweenAlpha) {
        newTween = new TweenAlpha(tween as TweenAlpha, Time.time);
      }
      else if (tween is TweenFloatValue) {
        newTween = new TweenFloatValue(tween as TweenFloatValue, Time.time);
      }

      if (newTween != null) {
        // Attached once per copy; the handler detaches itself on the first motion start.
        newTween.OnMotionStart += OnMotionStart;
        _tweens.Add(newTween);
        
        // The loop argument only decides membership in _loopedTweens; removal in Update checks the
        // tween's own looping value.
        if (loop) {
          _loopedTweens.Add(newTween);
        }
      }
      return newTween;
    }
    
    private void OnMotionStart(ITween tween) {
      tween.OnMotionStart -= OnMotionStart;
      ClearTweensSameType(tween);
    }
    
    private void ClearTweensSameType(ITween obj) {
      foreach (ITween tween in _tweens) {
        // Matches by exact runtime type and a different id; the target object is not compared, so
        // two TweenScale tweens on different objects in this controller still end each other.
        if (!tween.allowMultipleConcurrent && tween.id != obj.id && tween.GetType() == obj.GetType()) {
          // Only flags the tween; Update then removes it if its looping flag is off.
          tween.ended = true;
        }
      }
    }
    
    public bool isPlaying {
      get {
        foreach (ITween tween in _tweens) {
          // True as soon as any tween reports that it is playing.
          if (tween.isPlaying) {
            return(true);
          }
        }
        return(false);
      }
    }

    public void Start() {
      foreach (ITween tween in _tweens) {
        // All tweens share one start time.
        tween.Start(Time.time);
      }
    }
    
    public void Stop() {
      foreach (ITween tween in _tweens) {
        tween.Stop();
      }
    }
    
    public void Pause() {
      foreach (ITween tween in _tweens) {
        tween.Pause();
      }
    }
    
    public void Resume() {
      foreach (ITween tween in _tweens) {
        tween.Resume();
      }
    }
    
    public void Rewind() {
      foreach (ITween tween in _tweens) {
        tween.Rewind();
      }
    }
    
    /// <summary>
    /// Remove all tweens.
    /// </summary>
    public void Remove() {
      // Clears both lists without setting ended, unlike Remove(tween).
      _tweens.Clear();
      _loopedTweens.Clear();
    }

    /// <summary>
    /// Remove tween.
    /// </summary>
    public void Remove(ITween tween) {
      // Setting ended makes Update skip the tween even if it is still in the _updateList pass in
      // progress.
      tween.ended = true;
      _tweens.Remove(tween);
      _loopedTweens.Remove(tween);
    }
  }
}
