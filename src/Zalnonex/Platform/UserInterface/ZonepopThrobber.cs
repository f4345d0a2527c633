/*
 * Animates a RawImageZonepopThrobber that it adds to its own GameObject, along with a stretched
 * RectTransform and a CanvasGroup used for fading. The property setters push colour and visibility
 * changes straight to those components. Each frame, Update picks one mode: while loading it spins,
 * while visited it stays still, and otherwise it loops through a throb of expand, contract and
 * pause. Awake must run before any setter is used, because the setters write to the components
 * that Awake creates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
   public class ZonepopThrobber : MonoBehaviour
   {
      private Color _color = new Color(1f, 0.6f, 0f);
      public Color color
      {
         set
         {
            _color = value;
            SetRawImageFromProperties();
         }
      }

      private Color _visitedColor = new Color(0f, 1f, 0f);
      public Color visitedColor
      {
         set
         {
            _visitedColor = value;
            SetRawImageFromProperties();
         }
      }

      private bool _visible = true;
      public bool visible
      {
         set
         {
            _visible = value;
            SetVisibility();
         }
      }

      private bool _loading = false;
      public bool loading
      {
         set
         {
            // The spin restarts from zero only on the change into loading, so setting loading to
            // true again does not jump the animation.
            if ((_loading == false) && (value == true))
            {
               _spinTime = 0f;
            }
            _loading = value;
         }
      }

      private bool _visited = false;
      public bool visited
      {
         set
         {
            _visited = value;
            SetRawImageFromProperties();
         }
      }

      private float _alpha = 1f;
      public float alpha
      {
         set
         {
            _alpha = value;
            SetVisibility();
         }
      }

      private const float MAX_ALPHA = 1f;
      private const float ALPHA_SECONDS = 2f/3f;
      private const float DELAY_SECONDS = 2f;

      /// <summary>
      /// In state 0, throbPercent grows from 0 to 1 over a third of a second. In state 1 it shrinks
      /// back to 0 over one second. State 2 holds for four thirds of a second, then returns to 0,
      /// so one full cycle lasts about 2.67 seconds.
      /// </summary>
      private int _throbState;
      private const float THROB_EXPAND_SECONDS = 1f / 3f;
      private const float THROB_CONTRACT_SECONDS = 1f;
      private const float THROB_DELAY_SECONDS = 4f / 3f;

      private const float SPIN_SECONDS = 0.5f;
      private float _spinTime;

      private float _throbTime;

      private CanvasGroup _canvasGroupComponent;
      private RawImageZonepopThrobber _rawImageZonepopThrobberComponent;

      private void Awake()
      {
         RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
         rectTransform.anchorMin = new Vector2(0f, 0f);
         rectTransform.anchorMax = new Vector2(1f, 1f);
         rectTransform.pivot = new Vector2(0.5f, 0.5f);
         rectTransform.sizeDelta = new Vector2(0f, 0f);

         _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
         // The component starts fully transparent, and only the visible or alpha setters raise
         // this value, so the throbber stays hidden until one of them is called.
         _canvasGroupComponent.alpha = 0f;
         _rawImageZonepopThrobberComponent = gameObject.AddComponent<RawImageZonepopThrobber>();
      }

      private void Start()
      {
         SetRawImageFromProperties();
      }

      private void Update()
      {
         if (_loading == true)
         {
            _rawImageZonepopThrobberComponent.throbPercent = 0f;
            _spinTime += Time.deltaTime;
            _rawImageZonepopThrobberComponent.showSpin = true;
            // For example, after 0.7 s the ratio is 0.7 / 0.5 = 1.4, and modulo 1 gives 0.4, so
            // spinPercent is 0.4 and wraps back to 0 every half second.
            _rawImageZonepopThrobberComponent.spinPercent = Mathf.Lerp(0f, 1f, (_spinTime / SPIN_SECONDS) % 1f);
            return;
         }

         if (_visited == true)
         {
            _rawImageZonepopThrobberComponent.throbPercent = 0f;
            _rawImageZonepopThrobberComponent.showSpin = false;
            return;
         }

         _rawImageZonepopThrobberComponent.showSpin = false;

         if (_throbState == 0)
         {
            _throbTime += Time.deltaTime;

            if (_throbTime > THROB_EXPAND_SECONDS)
            {
               // Clamping the timer before the Lerp makes the last expand frame reach exactly 1
               // before the timer resets for the contract.
               _throbTime = THROB_EXPAND_SECONDS;
               _throbState = 1;
            }

            _rawImageZonepopThrobberComponent.throbPercent = Mathf.Lerp(0f, 1f, _throbTime / THROB_EXPAND_SECONDS);

            if (_throbState == 1)
            {
               _throbTime = 0f;
            }
         }
         else if (_throbState == 1)
         {
            _throbTime += Time.deltaTime;

            if (_throbTime > THROB_CONTRACT_SECONDS)
            {
               _throbTime = THROB_CONTRACT_SECONDS;
               _throbState = 2;
            }

            _rawImageZonepopThrobberComponent.throbPercent = Mathf.Lerp(1f, 0f, _throbTime / THROB_CONTRACT_SECONDS);

            if (_throbState == 2)
            {
               _throbTime = 0f;
            }
         }

         // This is not an else branch, so on the frame the contract finishes, the pause starts
         // counting that same frame's time straight away.
         if (_throbState == 2)
         {
            _throbTime += Time.deltaTime;

            if (_throbTime > THROB_DELAY_SECONDS)
            {
               _throbTime = 0f;
               _throbState = 0;
            }
         }
      }

      private void SetVisibility()
      {
         // The stored alpha only takes effect while visible. Hiding forces zero but keeps _alpha,
         // so showing again restores the earlier level.
         if (_visible == true)
         {
            _canvasGroupComponent.alpha = _alpha;
         }
         else
         {
            _canvasGroupComponent.alpha = 0f;
         }
      }

      private void SetRawImageFromProperties()
      {
         // The visited colour wins over the normal colour; setting color while visited only stores
         // it until visited is cleared.
         if (_visited == true)
         {
            _rawImageZonepopThrobberComponent.color = _visitedColor;
         }
         else
         {
            _rawImageZonepopThrobberComponent.color = _color;
         }
      }
   }
}
