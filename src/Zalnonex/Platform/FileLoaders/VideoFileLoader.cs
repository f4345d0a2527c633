using System;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

using Zalnonex.Platform.Utilities.MotionJpeg;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads video files and provides the content.
	/// </summary>
	public abstract class VideoFileLoader : IDisposable, IFileLoader<Texture>
	{
		#region Constants

		#endregion

		#region Data
		
		// Holds the texture to present the video frame to.
		private Texture _content;

		// Flag indicating whether an error occurred during loading.
		private bool _error;

		// Error message corresponding to a load error.
		private string _errorMessage;
		
		// Total frame count.
		private ulong _frameCount;

		// Frame rate.
		private float _frameRate;
		
		// Specifies the frame in which to loop.
		// This is intended to be used when the video is supposed to loop back
		// to a specific frame rather than just starting it the video again.
		// For example, if the video is intended to loop back to frame 120,
		// set this property to 120.
		// Note that the value needs to be within the valid range of frames,
		// which is 1 to frameCount.
		private long _loopFrame = 1;

		// Mute flag.
		private bool _mute;
				
		#endregion

		#region Events

		private event Action<VideoFileLoader> _onFileLoadComplete;
		private event Action<VideoFileLoader> _onFrameUpdated;
		private event Action<VideoFileLoader> _onPlaybackStarted;
		private event Action<VideoFileLoader> _onPlaybackStopped;

		#endregion

		#region Functions (Static)

		/// <summary>
		/// An ".mjpg" extension or the flag selects the MJPG loader. Anything else gets the MP4
		/// loader, with a new VideoPlayer and AudioSource added to the target's game object on
		/// every call. The extension test is case-sensitive, so ".MJPG" takes the MP4 path unless
		/// the flag is set.
		/// </summary>
		public static VideoFileLoader MakeVideoFileLoader(MonoBehaviour coroutineTarget, string uri, bool useRuntimeMjpgConversion)
		{
			VideoFileLoader instance;

			if ((System.IO.Path.GetExtension(uri) == ".mjpg") || useRuntimeMjpgConversion)
			{
				instance = new VideoFileLoaderMjpg(coroutineTarget);
			}
			else
			{
				instance = new VideoFileLoaderMp4(coroutineTarget, coroutineTarget.gameObject.AddComponent<VideoPlayer>(), coroutineTarget.gameObject.AddComponent<AudioSource>());
			}

			return instance;
		}

		#endregion

		#region Functions (Constructor)

		/// <summary>
		/// Only subclasses construct the base. Each one supplies Load, playback control and its own
		/// content.
		/// </summary>
		protected VideoFileLoader()
		{

		}

		#endregion

		#region Functions (IDisposable)

		/// <summary>
		/// Destroys the content created from the load.
		/// </summary>
		public virtual void Dispose()
		{
			// The base releases only listeners. Subclasses override Dispose to free the content
			// they created, calling this first.
			_onFileLoadComplete = null;
			_onFrameUpdated = null;
			_onPlaybackStarted = null;
			_onPlaybackStopped = null;
		}

		#endregion

		#region Functions (IFileLoader<Texture>)

		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		public Texture content
		{
			get
			{
				return _content;
			}
			// Only subclasses set content, error and errorMessage, so outside code sees the
			// loader's state as read-only.
			protected set
			{
				_content = value;
			}
		}

		/// <summary>
		/// Flag indicating whether an error occurred during loading.
		/// </summary>
		public bool error
		{
			get
			{
				return _error;
			}
			protected set
			{
				_error = value;
			}
		}

		/// <summary>
		/// Error message corresponding to a load error.
		/// </summary>
		public string errorMessage
		{
			get
			{
				return _errorMessage;
			}
			protected set
			{
				_errorMessage = value;
			}
		}

		/// <summary>
		/// Load video from files specified by uri.
		/// </summary>
		/// <param name="uri">Uri to load.</param>
		public abstract void Load(string uri);

		/// <summary>
		/// Handles the process of reporting a loading error.
		/// </summary>
		/// <param name="message">The error message.</param>
		protected void HandleFileLoadError(string message)
		{
			// Content becomes a new 800x600 Texture2D showing the message, so the cast below
			// always holds. No event is raised here; every caller dispatches the load-complete
			// event itself.
			Debug.LogError(message);

			// Reset content as it isn't valid due to the load error.
			_content = new Texture2D(800, 600);
			((Texture2D)_content).MakeError(message);

			// Set error flag and message.
			_error = true;
			_errorMessage = message;
		}

		#endregion

		#region Functions (General)

		/// <summary>
		/// The event dispatched when the video file has been loaded.
		/// </summary>
		public event Action<VideoFileLoader> OnFileLoadComplete
		{
			add
			{
				_onFileLoadComplete += value;
			}
			remove
			{
				_onFileLoadComplete -= value;
			}
		}

		/// <summary>
		/// The event dispatched when the displayed frame has changed.
		/// </summary>
		public event Action<VideoFileLoader> OnFrameUpdated
		{
			add
			{
				_onFrameUpdated += value;
			}
			remove
			{
				_onFrameUpdated -= value;
			}
		}

		/// <summary>
		/// The event dispatched when playback has started.
		/// </summary>
		public event Action<VideoFileLoader> OnPlaybackStarted
		{
			add
			{
				_onPlaybackStarted += value;
			}
			remove
			{
				_onPlaybackStarted -= value;
			}
		}

		/// <summary>
		/// The event dispatched when playback has stopped.
		/// </summary>
		public event Action<VideoFileLoader> OnPlaybackStopped
		{
			add
			{
				_onPlaybackStopped += value;
			}
			remove
			{
				_onPlaybackStopped -= value;
			}
		}

		/// <summary>
		/// Gets the total frame count.
		/// </summary>
		/// <value>The frame count.</value>
		public ulong frameCount
		{
			// Set by the subclass once the video is known; it is 0 before that.
			get
			{
				return _frameCount;
			}
			protected set
			{
				_frameCount = value;
			}
		}

		/// <summary>
		/// Gets the frame rate.
		/// </summary>
		/// <value>The frame rate.</value>
		public float frameRate
		{
			get
			{
				return
				_frameRate;
			}
			protected set
			{
				_frameRate = value;
			}
		}

		/// <summary>
		/// Gets or sets the current frame.
		/// </summary>
		/// <value>The current frame.</value>
		public abstract long currentFrame
		{
			// Frames are numbered from 1; the MJPG loader maps frame n to index n - 1.
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is playing.
		/// </summary>
		/// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
		public abstract bool isPlaying
		{
			// Only subclasses change the playing state, through Play, Pause, Stop and playback
			// end.
			protected set;
			get;
		}

		/// <summary>
		/// Gets or sets the loop frame.
		/// </summary>
		/// <value>The loop frame.</value>
		public long loopFrame
		{
			// Uses 1-based numbering; the default of 1 loops to the first frame. The value is
			// stored unchecked, so it must stay within 1 to frameCount. Only subclasses can read
			// it.
			protected get
			{
				return _loopFrame;
			}
			set
			{
				_loopFrame = value;
			}
		}

		/// <summary>
		/// Sets a value indicating whether this <see cref="VideoFileLoader"/> is loopable.
		/// </summary>
		/// <value><c>true</c> if loopable; otherwise, <c>false</c>.</value>
		public abstract bool loopable
		{
			// Write-only; each subclass decides what looping does.
			set;
		}
		
		/// <summary>
		/// Mute audio
		/// </summary>
		/// <value><c>true</c> if mute; otherwise, <c>false</c>.</value>
		public virtual bool mute
		{
			// Virtual so subclasses can also apply the value to their audio; the base only stores
			// it.
			protected get
			{
				return _mute;
			}
			set
			{
				_mute = value;
			}
		}
		
		/// <summary>
		/// Play the video.
		/// </summary>
		public abstract void Play();
		
		/// <summary>
		/// Pause the video.
		/// </summary>
		public abstract void Pause();
		
		/// <summary>
		/// Stop the video.
		/// </summary>
		public abstract void Stop();
		
		/// <summary>
		/// Replay the video.
		/// </summary>
		public abstract void Replay();

		#endregion

		#region Functions (Event Dispatching)

		/// <summary>
		/// Dispatches the file load complete event.
		/// </summary>
		protected void DispatchFileLoadCompleteEvent()
		{
			// Dispatch the load complete event if there are expected to be
			// listeners for it.
			if (_onFileLoadComplete != null)
			{
				// Listeners run synchronously, before the dispatch method returns. The same holds
				// for the other dispatchers below.
				_onFileLoadComplete(this);
			}
		}

		/// <summary>
		/// Dispatches the frame updated event.
		/// </summary>
		protected void DispatchFrameUpdated()
		{
			// Dispatch the event if there are expected to be
			// listeners for it.
			if (_onFrameUpdated != null)
			{
				_onFrameUpdated(this);
			}
		}

		/// <summary>
		/// Dispatches the playback started event.
		/// </summary>
		protected void DispatchPlaybackStarted()
		{
			// Dispatch the event if there are expected to be
			// listeners for it.
			if (_onPlaybackStarted != null)
			{
				_onPlaybackStarted(this);
			}
		}

		/// <summary>
		/// Dispatches the playback stopped event.
		/// </summary>
		protected void DispatchPlaybackStopped()
		{
			// Dispatch the event if there are expected to be
			// listeners for it.
			if (_onPlaybackStopped != null)
			{
				_onPlaybackStopped(this);
			}
		}

		#endregion
	}
}
