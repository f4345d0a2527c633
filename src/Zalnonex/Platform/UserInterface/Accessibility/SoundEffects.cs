using UnityEngine;

namespace Zalnonex.Platform.UserInterface.Accessibility {
  /// <summary>
  /// Static class to manage sound effects.
  /// </summary>
  public static class SoundEffects {

    /// <summary>
    /// The clips are mono at 11025 Hz. The sample count is SAMPLE_RATE * seconds, so 0.25 s gives
    /// 2756 samples.
    /// </summary>
    const int CHANNELS = 1;
    const int SAMPLE_RATE = 11025;

    // Cache the beep sounds.
    private static AudioClip _beepHigh;
    private static AudioClip _beepLow;

    /// <summary>
    /// Play a high-pitched beep sound.
    /// </summary>
    public static void BeepHigh() {
      // The clip is built on the first call only, and every later beep reuses it.
      if (_beepHigh == null) {
        // 880 Hz is one octave above the 440 Hz low beep. Both play at full amplitude for 0.25 s
        // with fade.
        _beepHigh = MakeBeepClip("Beep High", 880f, 1.0f, 0.25f, true);
      }
      // The position only places the temporary object. PlayClip sets spatialBlend to 0, so the
      // position does not change how the beep sounds.
      PlayClip(_beepHigh, Camera.main.transform.position);
    }

    /// <summary>
    /// Play a low-pitched beep sound.
    /// </summary>
    public static void BeepLow() {
      if (_beepLow == null) {
        _beepLow = MakeBeepClip("Beep Low", 440f, 1.0f, 0.25f, true);
      }
      PlayClip(_beepLow, Camera.main.transform.position);
    }

    /// <summary>
    /// Make a beep AudioClip item.
    /// </summary>
    /// <param name="name">The name of the AudioClip.</param>
    /// <param name="frequency">The frequency of the beep in Hertz.</param>
    /// <param name="amplitude">The amplitude of the beeps between 0.0f and 1.0f to control loudness.</param>
    /// <param name="lengthSeconds">The length of the beep in seconds</param>
    /// <param name="fade">True to fade the beep to silence; False otherwise.</param>
    /// <returns>The populated AudioClip</returns>
    private static AudioClip MakeBeepClip(string name, float frequency, float amplitude, float lengthSeconds, bool fade) {
      var samples = MakeBeepSamples(frequency, amplitude, lengthSeconds, fade);
      // The sample count doubles as the frame count only because CHANNELS is 1. Streaming is off,
      // so SetData fills the whole clip at once.
      var result = AudioClip.Create(name, samples.Length, CHANNELS, SAMPLE_RATE, false);
      result.SetData(samples, 0);
      return result;
    }

    /// <summary>
    /// Make an array of samples that produce a beep of a given frequency, length and fade
    /// </summary>
    /// <param name="frequency">The desired frequency of the beep in Hertz.</param>
    /// <param name="amplitude">The desired amplitude of the beeps between 0.0f and 1.0f to control loudness.</param>
    /// <param name="lengthSeconds">The desired length of the beep in seconds.</param>
    /// <param name="fade">True to fade beep to silence; False otherwise.</param>
    /// <returns>An array</returns>
    private static float[] MakeBeepSamples(float frequency, float amplitude, float lengthSeconds, bool fade) {
      // formula for decay as a function of t (where t will go from 0 to 1
      float Decay(float t) {
        // The decay falls from 1 at t = 0 to e^-5, about 0.0067, at t = 1, so the tail is nearly
        // silent but not zero.
        return Mathf.Pow(2.71828f, -5.0f * t);
      }
      // The cast truncates toward zero, so 0.25 s * 11025 = 2756.25 becomes 2756 samples.
      var result = new float[(int)(SAMPLE_RATE * lengthSeconds)];
      // This is the phase step per sample. 880 Hz gives 2π * 880 / 11025, about 0.50 radians.
      var radians = 2 * Mathf.PI * frequency / ((float)SAMPLE_RATE);

      if (fade) {
        for (var x = 0; x < result.Length; x++) {
          // scale runs from 0 up to just below 1, because x never reaches result.Length.
          var scale = ((float)x) / ((float)result.Length); ;
          var amp = amplitude * Decay(scale) * Mathf.Sin(x * radians);
          for (var c = 0; c < CHANNELS; c++) {
            result[x + c] = amp;
          }
        }
      }
      else {
        for (var x = 0; x < result.Length; x++) {
          var amp = amplitude * Mathf.Sin(x * radians);
          for (var c = 0; c < CHANNELS; c++) {
            result[x + c] = amp;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Play an audio clip at a given position.
    /// </summary>
    /// <param name="clip">The audio clip to be played.</param>
    /// <param name="position">The position of the clip in world coordinates.</param>
    private static void PlayClip(AudioClip clip, Vector3 position) {
      // Each call gets its own source, so overlapping beeps do not cut each other off.
      var tempGameObject = new GameObject("Temporary Audio Source");
      var aSource = tempGameObject.AddComponent<AudioSource>() as AudioSource; // add an audio source
      aSource.clip = clip; // define the clip
      aSource.transform.position = position; // set its position
      aSource.spatialBlend = 0f; // force 2D sound
      aSource.volume = 1.0f;
      // The beeps stay audible while the AudioListener is paused or its volume is lowered.
      aSource.ignoreListenerPause = true;
      aSource.ignoreListenerVolume = true;
      aSource.Play(); // start the sound
      // Destruction is delayed by the clip length, so the object lives until playback ends.
      Object.Destroy(tempGameObject, clip.length); // destroy object after clip duration
    }

  }
}
