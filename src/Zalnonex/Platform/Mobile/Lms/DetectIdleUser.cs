using System;
using Zalnonex.Platform.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.Mobile.Lms
{
	/// <summary>
	/// Counts seconds without interaction while enabled and not paused. Passing idleTimeout raises
	/// OnIdleStateChange(true), and the next interaction raises it with false.
	/// </summary>
	public class DetectIdleUser : 
		MonoBehaviour, 
		IPointerMoveHandler
	{
		// If set to a duration and no user interaction is registered for that timing, 
		// IDLE state will be called.
		private const float IDLE_TIMEOUT = 300f; // 5 minutes

		// Events that are not detected as activity
		private readonly EventType[] eventsToIgnore = 
		{
			EventType.ContextClick,
			EventType.DragExited,
			EventType.DragPerform,
			EventType.DragUpdated,
			EventType.Layout,
			EventType.MouseDrag,
			EventType.MouseEnterWindow,
			EventType.MouseLeaveWindow,
			EventType.Repaint,
			EventType.ScrollWheel,
			EventType.TouchEnter,
			EventType.TouchLeave,
			EventType.Used,
			EventType.ValidateCommand,
			EventType.Ignore,
		};

		private float _idleTimeout = IDLE_TIMEOUT;
		private bool _isIdle = false;
		private float _timeout = 0f; // in seconds

		public event Action<bool> OnIdleStateChange;

		private bool _isEnabled = false; // true after start
		private bool _isPaused = false;

		// Take mouse input as valid interaction
		public void OnPointerMove(PointerEventData eventData)
		{
			isIdle = false;
		}

		// Take all key input except specified exceptions as valid interaction
		private void OnGUI()
		{
			var type = Event.current;
			if (type != null)
			{
				// Events in the ignore list neither reset the timer nor end the idle state.
				if (!eventsToIgnore.Contains(type.type))
				{
					isIdle = false;
				}
			}
		}

		private void Update()
		{
			if (_isEnabled && _isPaused == false)
			{
				_timeout += Time.deltaTime;
			}

			// The idle check still runs while paused, but the timer does not advance.
			if (_isIdle == false && _timeout > _idleTimeout)
			{
				isIdle = true;
			}
		}

		private void OnDisable()
		{
			Reset();
			_isEnabled = false;
		}

		private void OnEnable()
		{
			_isEnabled = true;
		}

		/// <summary>
		/// Reset clears _isIdle directly, so stopping while idle sends listeners no false
		/// notification.
		/// </summary>
		public void Stop()
		{
			Reset();
			_isPaused = true;
		}

		public void Pause()
		{
			_isPaused = true;
		}

		public void Resume()
		{
			_isPaused = false;
		}

		public void Reset()
		{
			_timeout = 0f;
			_isIdle = false;
			_isPaused = false;
		}

		/// <summary>
		/// Setting the timeout also restarts the count and unpauses.
		/// </summary>
		public float idleTimeout { set { Reset(); _idleTimeout = value; } }

		// Dispatch event if user state has changed
		private bool isIdle
		{
			get
			{
				return _isIdle; 
			}

			set
			{
				// Any activity restarts the count, even when the state does not change.
				if (!value)
				{
					_timeout = 0f;
				}

				if (_isIdle != value)
				{
					_isIdle = value;
					DispatchOnIdleStateChange();
				}
			}
		}

		private void DispatchOnIdleStateChange()
		{
			if (OnIdleStateChange != null)
				OnIdleStateChange(isIdle);
		}
	}
}
