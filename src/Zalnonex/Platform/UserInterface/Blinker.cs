/*
 * Makes an object blink by driving a CanvasGroup's alpha from a coroutine that loops through four
 * timed phases: on, hold on, off and hold off. The on and off phases either ramp alpha linearly
 * when fadeIn or fadeOut is set, or hold it at 1 or 0. The loop starts in Start and again on each
 * later enable, and stops on disable or destroy, which leaves alpha at 1.
 */
using Zalnonex.Platform.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
    public class Blinker : MonoBehaviour
    {
        private CanvasGroup _canvasGroupComponent;

        [SerializeField]
        private float _onTime       = 0.5f;
        [SerializeField]
        private float _offTime      = 0.5f;
        [SerializeField]
        private float _onHoldTime   = 0.0f;
        [SerializeField]
        private float _offHoldTime  = 0.0f;
        [SerializeField]
        private bool  _fadeIn       = false;
        [SerializeField]
        private bool  _fadeOut      = false;

        /// <summary>
        /// Holds the running coroutine while a blink loop runs; StartBlinker checks it so that a
        /// second loop is not started.
        /// </summary>
        private Coroutine _blinker  = null;

        public float onTime
        {
            get
            {
                return _onTime;
            }
            set
            {
                _onTime = value;
            }
        }
        public float offTime
        {
            get
            {
                return _offTime;
            }
            set
            {
                _offTime = value;
            }
        }
        public float onHoldTime
        {
            get
            {
                return _onHoldTime;
            }
            set
            {
                _onHoldTime = value;
            }
        }
        public float offHoldTime
        {
            get
            {
                return _offHoldTime;
            }
            set
            {
                _offHoldTime = value;
            }
        }
        public bool fadeIn
        {
            get
            {
                return _fadeIn;
            }
            set
            {
                _fadeIn = value;
            }
        }
        public bool fadeOut
        {
            get
            {
                return _fadeOut;
            }
            set
            {
                _fadeOut = value;
            }
        }

        void Start()
        {
            _canvasGroupComponent = gameObject.AddOrGetComponent<CanvasGroup>();
            StartBlinker();
        }

        void OnDisable()
        {
            StopBlinker();
        }

        /// <summary>
        /// On first activation OnEnable runs before Start, while the CanvasGroup is still null, so
        /// this call does nothing and Start begins the loop; later enables restart it.
        /// </summary>
        void OnEnable()
        {
            StartBlinker();
        }

        void OnDestroy()
        {
            StopBlinker();
        }

        private void StartBlinker()
        {
            if ((_canvasGroupComponent != null) && (_blinker == null))
            {
                _blinker = StartCoroutine(Blink());
            }
        }

        private void StopBlinker()
        {
            if (_blinker != null)
            {
                StopCoroutine(_blinker);
                _blinker = null;
            }

            if (_canvasGroupComponent != null)
            {
                // Restores full opacity so a stopped blinker leaves the object visible rather than
                // at whatever alpha its phase had reached.
                _canvasGroupComponent.alpha = 1.0f;
            }
        }

        private IEnumerator Blink()
        {
            while (true)
            {
                float time = 0.0f;
                while (time < _onTime)
                {
                    time += Time.deltaTime;
                    // With fadeIn, alpha rises as elapsed time over onTime: with onTime 0.5 and
                    // 0.1 s frames it goes 0.2, 0.4 and so on. A phase time of 0 skips the loop,
                    // so no division by zero occurs.
                    _canvasGroupComponent.alpha = (_fadeIn) ? (time / _onTime) : 1.0f;
                    yield return null;
                }

                time = 0.0f;
                // Hold phases only wait; alpha stays where the previous phase left it.
                while (time < _onHoldTime)
                {
                    time += Time.deltaTime;
                    yield return null;
                }

                time = 0.0f;
                while (time < _offTime)
                {
                    time += Time.deltaTime;
                    // With fadeOut, alpha falls as 1 minus elapsed time over offTime; otherwise it
                    // drops straight to 0 for the whole off phase.
                    _canvasGroupComponent.alpha = (_fadeOut) ? (1.0f - (time / _offTime)) : 0.0f;
                    yield return null;
                }

                time = 0.0f;
                while (time < _offHoldTime)
                {
                    time += Time.deltaTime;
                    yield return null;
                }
            }
        }
    }
}
