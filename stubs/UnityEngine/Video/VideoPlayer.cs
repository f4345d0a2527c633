// Stand-in for Unity: VideoPlayer, a plain stand-in that cannot decode video. Its settings are kept; Prepare()
// (and Play() of a player that is not prepared) raises errorReceived(this, "VideoPlayer stand-in: cannot decode
// <url>") on the next frame while the player is active and enabled. It never becomes prepared or playing, so
// it has no texture, no frames (frameCount 0, frameRate 0, frame -1) and no audio tracks, and it raises none of
// its other events.
namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }

	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2 }

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

		public event EventHandler prepareCompleted;
		public event EventHandler started;
		public event EventHandler loopPointReached;
		public event EventHandler seekCompleted;
		public event ErrorEventHandler errorReceived;
		public event FrameReadyEventHandler frameReady;

		int _failAfterFrame = -1;

		public VideoSource source { get; set; }
		public string url { get; set; } = "";
		public bool playOnAwake { get; set; } = true;
		public bool isLooping { get; set; }
		public bool sendFrameReadyEvents { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
		public RenderTexture targetTexture { get; set; }
		public bool canSetPlaybackSpeed => true;
		public float playbackSpeed { get; set; } = 1f;

		public bool isPlaying => false;
		public Texture texture => null;
		public ushort audioTrackCount => 0;
		public float frameRate => 0f;
		public ulong frameCount => 0;
		public double time => 0;
		// There is no frame to seek to: a frame set is not kept and no seekCompleted follows.
		public long frame { get => -1; set { } }

		public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
		public void SetDirectAudioMute(ushort trackIndex, bool mute) { }

		public void Prepare()
		{
			if (_failAfterFrame < 0) _failAfterFrame = Host.s_frame;
		}

		public void Play() => Prepare();
		public void Pause() { }
		public void Stop() { }

		void Update()
		{
			if (_failAfterFrame < 0 || Host.s_frame <= _failAfterFrame) return;
			_failAfterFrame = -1;
			ErrorEventHandler handlers = errorReceived;
			if (handlers == null) return;
			string message = "VideoPlayer stand-in: cannot decode " + url;
			foreach (ErrorEventHandler handler in handlers.GetInvocationList())
				Host.Call(() => handler(this, message));
		}
	}
}
