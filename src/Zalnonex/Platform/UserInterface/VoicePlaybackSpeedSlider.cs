/*
 * Maps the global voice playback speed onto a five-step slider, steps 0 to 4, with each step
 * adding a quarter to the speed, from 1.0 up to 2.0. Start reads the current speed into a step to
 * seed the slider, then registers the slider for accessibility. ValueChanged turns a chosen step
 * back into a speed and writes it to Sound.voicePlaybackSpeed.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
   public class VoicePlaybackSpeedSlider : CollapsibleSlider
   {
      /// <summary>
      /// The body is empty and does not call base.Awake, so the base class Awake never runs for
      /// this slider.
      /// </summary>
      protected override void Awake()
      {
      }

      protected override void Start()
      {
         base.Start();
         MakeSlider(GetValueFromVoicePlaybackSpeed(), 0, 4, "Voice Playback Speed");
         gameObject.AddAccessible(IAccessible.ObjectType.VoiceSpeedSlider, localThemeXml);
      }

      protected override void ValueChanged(float value)
      {
         float playbackSpeed;

         // The cast truncates toward zero, so 2.7 selects step 2; any value outside 0 to 4 falls
         // back to normal speed.
         switch ((int)value)
         {
            case 0:
               {
                  playbackSpeed = 1.0f;
                  break;
               }
            case 1:
               {
                  playbackSpeed = 1.25f;
                  break;
               }
            case 2:
               {
                  playbackSpeed = 1.5f;
                  break;
               }
            case 3:
               {
                  playbackSpeed = 1.75f;
                  break;
               }
            case 4:
               {
                  playbackSpeed = 2.0f;
                  break;
               }
            default:
               {
                  playbackSpeed = 1.0f;
                  break;
               }
         }

         Sound.voicePlaybackSpeed = playbackSpeed;
      }

      private int GetValueFromVoicePlaybackSpeed()
      {
         float playbackSpeed = Sound.voicePlaybackSpeed;

         // The thresholds round down to the nearest step, so a stored speed of 1.6 reads as step
         // 2, and anything at or above 2.0 reads as step 4.
         if (playbackSpeed < 1.25f)
         {
            return 0;
         }
         else if (playbackSpeed < 1.5f)
         {
            return 1;
         }
         else if (playbackSpeed < 1.75f)
         {
            return 2;
         }
         else if (playbackSpeed < 2.0f)
         {
            return 3;
         }
         else
         {
            return 4;
         }
      }
   }
}
