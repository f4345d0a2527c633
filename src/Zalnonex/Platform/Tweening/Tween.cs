/*
 * A subclass Update sets canStart when the delay has passed and calls GetCurrentValue. It then
 * assigns the result to currentValue, whose setter raises OnMotionChange and then OnMotionFinish
 * if the end was reached. All timing comes from the times the caller passes in. Pause and Resume
 * move startTime by the paused span, so progress picks up where it stopped.
 */
using System;
using UnityEngine;

namespace Zalnonex.Platform.Tweening
{
  /// <summary>
  /// Moves a value from begin to finish over duration seconds (after delay), shaped by ease.
  /// Subclasses apply currentValue to obj.
  /// </summary>
  [System.Serializable]
  public abstract class Tween<T> : ITween
  {
    // Private Variables ==========================
    private static int _nextId;
    /// <summary>
    /// The counter is static per closed generic type. For example, the first Tween&lt;float&gt;
    /// gets id 1.
    /// </summary>
    private readonly int _id = ++_nextId;
    private bool _started;
    private bool _paused;
    private bool _finishPending;
    private float _lastTime;
    private float _pauseTime;
    protected T _currentValue;
    
    // Public Variables ==========================
    public T begin;
    public T finish;
    public float duration;
    public float delay;
    /// <summary>Penner-style easing (time, begin, change, duration); linear when null.</summary>
    public Func<float, float, float, float, float> ease;
    public GameObject obj;
    public float startTime;
    
    public event Action<ITween> OnMotionStart;
    public event Action<ITween> OnMotionChange;
    public event Action<ITween> OnMotionFinish;
    
    // Public Constructors ==========================
    protected Tween() {}
    protected Tween(float startTime) { this.startTime = startTime; }
    /// <summary>
    /// The copy constructors copy the event delegates, so a copy notifies the same listeners. The
    /// copy gets a fresh id and unstarted state.
    /// </summary>
    protected Tween(Tween<T> source) : this(source, source.startTime) {}
    protected Tween(Tween<T> source, float startTime) {
      begin = source.begin;
      finish = source.finish;
      duration = source.duration;
      delay = source.delay;
      ease = source.ease;
      obj = source.obj;
      OnMotionStart = source.OnMotionStart;
      OnMotionChange = source.OnMotionChange;
      OnMotionFinish = source.OnMotionFinish;
      _currentValue = source.begin;
      this.startTime = startTime;
    }
    
    // Properties ==========================
    public int id { get { return _id; } }
    public bool ended { get; set; }
    public bool looping { get; set; }
    public bool canStart { get; protected set; }
    public bool isPlaying { get { return _started && !ended && !_paused; } }
    public virtual bool allowMultipleConcurrent { get { return false; } }
    
    public virtual T currentValue {
      get {
        return _currentValue;
      }
      protected set {
        _currentValue = value;
        DispatchOnMotionChange();
      }
    }
    
    // Public Methods ==========================
    public abstract void Update(float currentTime);
    
    public void Start(float currentTime) {
      startTime = currentTime;
      _lastTime = currentTime;
      // canStart goes back to false, so after Start or Rewind the subclass must allow the start
      // again.
      canStart = false;
      _started = false;
      _paused = false;
      _finishPending = false;
      ended = false;
    }
    
    public void Stop() {
      ended = true;
    }
    
    public void Pause() {
      if (!_paused) {
        _paused = true;
        // The pause is stamped with the time of the last Update, not the real clock.
        _pauseTime = _lastTime;
      }
    }
    
    public void Resume() {
      if (_paused) {
        _paused = false;
        // GetCurrentValue keeps updating _lastTime while paused. For example, pausing at 2 and
        // resuming when the last time is 5 moves startTime 3 later, so elapsed carries on from its
        // paused value.
        startTime += _lastTime - _pauseTime;
      }
    }
    
    public void Rewind() {
      Start(_lastTime);
      // Setting the value through the property raises OnMotionChange with begin.
      currentValue = begin;
    }
    
    // Protected Methods ==========================
    /// <summary>
    /// The value at currentTime: begin until the tween can start, then eased towards finish; the value
    /// stays while paused. Reaching the end marks the tween ended (OnMotionFinish follows the change).
    /// </summary>
    protected T GetCurrentValue(T from, T to, float currentTime) {
      // Recording _lastTime even while paused is what lets Resume measure the pause.
      _lastTime = currentTime;
      if (_paused) {
        return _currentValue;
      }
      if (!canStart) {
        return from;
      }
      if (!_started) {
        _started = true;
        OnMotionStart?.Invoke(this);
      }
      float elapsed = currentTime - (startTime + delay);
      // A zero or negative duration ends at once on to. _finishPending delays OnMotionFinish until
      // the currentValue setter has applied the value and raised OnMotionChange.
      if (duration <= 0f || elapsed >= duration) {
        ended = true;
        _finishPending = true;
        return to;
      }
      float t = elapsed < 0f ? 0f : elapsed;
      // The ease gets begin 0 and change 1, so it returns a fraction. With no ease, duration 2 and
      // elapsed 0.5 give 0.25.
      float progress = ease != null ? ease(t, 0f, 1f, duration) : t / duration;
      return Interpolate(from, to, progress);
    }
    
    protected void DispatchOnMotionChange() {
      OnMotionChange?.Invoke(this);
      if (_finishPending) {
        _finishPending = false;
        OnMotionFinish?.Invoke(this);
      }
    }
    
    // Private Methods ==========================
    private static T Interpolate(T from, T to, float progress) {
      object result;
      if (from is float f) {
        result = f + ((float)(object)to - f) * progress;
      }
      else if (from is Vector2 v2) {
        result = v2 + ((Vector2)(object)to - v2) * progress;
      }
      else if (from is Vector3 v3) {
        result = v3 + ((Vector3)(object)to - v3) * progress;
      }
      else {
        // Other types hold from until progress reaches 1. The end value itself comes from the to
        // returned directly above.
        result = progress < 1f ? from : to;
      }
      return (T)result;
    }
  }
}
