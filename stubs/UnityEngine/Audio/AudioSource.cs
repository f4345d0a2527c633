// Stand-in for Unity: AudioSource, which plays a clip silently. Play starts the clip from its beginning;
// every frame (Update, while the source is active and enabled) the play position advances by Time.deltaTime
// times pitch, unless the source is paused or AudioListener.pause holds it (ignoreListenerPause exempts it).
// isPlaying is true from Play until the position reaches the clip's length, and false while paused (either way).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		bool _playing, _paused;
		double _position;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }

		public bool isPlaying => _playing && !_paused && (!AudioListener.pause || ignoreListenerPause) && clip != null;

		public void Play()
		{
			_playing = clip != null;
			_paused = false;
			_position = 0;
		}

		public void Pause()
		{
			if (_playing) _paused = true;
		}

		void Update()
		{
			if (!_playing || _paused || (AudioListener.pause && !ignoreListenerPause)) return;
			if (clip == null) { _playing = false; return; }
			_position += Time.deltaTime * pitch;
			if (_position >= clip.length) _playing = false;
		}
	}
}
