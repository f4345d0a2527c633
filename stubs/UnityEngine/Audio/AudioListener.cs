// Stand-in for Unity: AudioListener, the ears of the scene. Nothing is heard; pause holds every AudioSource's
// play position still (see AudioSource) and volume is kept. Host.Reset restores both.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		static AudioListener() => Host.onReset += () => { pause = false; volume = 1f; };

		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
