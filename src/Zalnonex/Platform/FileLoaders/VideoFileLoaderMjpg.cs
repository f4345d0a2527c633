using System;
using System.Collections;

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
	public class VideoFileLoaderMjpg : VideoFileLoader
	{
		#region Constants

		#endregion

		#region Data

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		/// <summary>
		/// Replaced by the loaded video in PlayMotionJpeg.
		/// </summary>
		private MotionJpegVideo _motionJpeg = new MotionJpegVideo();
		private bool _loopable = false;
		private bool _playing = false;
		/// <summary>
		/// Index from 0, while currentFrame exposes it from 1.
		/// </summary>
		private int _currentFrameIndex = 0;
		#endregion

		#region Functions (Constructor)

		private VideoFileLoaderMjpg()
		{
		}

		public VideoFileLoaderMjpg(MonoBehaviour coroutineTarget)
			: base()
		{
			_coroutineTarget = coroutineTarget;
		}

		#endregion

		#region Functions (IDisposable)

		/// <summary>
		/// Destroys the content created from the load.
		/// </summary>
		/// <remarks>
		/// Dispose is the destructor for this library and must be called by cleanup code. It is
		/// explicit to prevent calls between libraries that may be destroyed in non-deterministic
		/// order.
		/// </remarks>
		public override void Dispose()
		{
			base.Dispose();

			// content is either the texture created in PlayMotionJpeg or the error texture, both
			// owned by this loader.
			this.content.DestroySafe();
		}
		#endregion

		#region Functions (Load)

		/// <summary>
		/// Load content from file specified by uri.
		/// </summary>
		/// <param name="uri">Uri to load.</param>
		public override void Load(string uri)
		{
			// Motion jpeg files are read directly; other formats are converted to frames first.
			if (System.IO.Path.GetExtension(uri) == ".mjpg")
			{
				PlayMotionJpeg(uri);
			}
			else
			{
				// A temporary VideoPlayer is handed to MotionJpegVideo.Create and destroyed in its
				// callback, before playback begins.
				VideoPlayer videoPlayerComponent = _coroutineTarget.gameObject.AddComponent<VideoPlayer>();
				MotionJpegVideo.Create(videoPlayerComponent, uri, (motionJpegVideo) =>
				{
					// The frames have been fetched, the video player is no longer needed.
					GameObject.Destroy(videoPlayerComponent);
					PlayMotionJpeg(motionJpegVideo);
					return;
				});
			}
		}


		/// <summary>
		/// Starts the coroutine to download content from Uri.
		/// </summary>
		/// <param name="uri">Uri to download content from.</param>
		private void PlayMotionJpeg(string uri)
		{
			_coroutineTarget.StartCoroutine(LoadCoroutine(uri));
		}


		/// <summary>
		/// Coroutine to download content from Uri.
		/// </summary>
		/// <param name="uri">Uri to download content from.</param>
		private IEnumerator LoadCoroutine(string uri)
		{
			using (UnityWebRequest request = UnityWebRequest.Get(uri))
			{
				yield return request.SendWebRequest();

				if (request.HasError())
				{
					HandleFileLoadError(request.GetErrorMessage());
					// Each failure branch dispatches here because the success path dispatches
					// inside PlayMotionJpeg. This gives one event per load.
					DispatchFileLoadCompleteEvent();
				}
				else if (request.downloadHandler.data == null)
				{
					HandleFileLoadError("Failed to process file due to null content.\n" + uri);
					DispatchFileLoadCompleteEvent();
				}
				else
				{
					// The try covers both parsing and the playback setup that follows. An
					// exception in either becomes a load error.
					try
					{
						PlayMotionJpeg(MotionJpegVideoReader.Parse(request.downloadHandler.data));
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
						HandleFileLoadError("Failed to load.\n" + uri);
						DispatchFileLoadCompleteEvent();
					}
				}
			}
		}

		private void PlayMotionJpeg(MotionJpegVideo motionJpegVideo)
		{
			_motionJpeg = motionJpegVideo;
			this.frameCount = (ulong)_motionJpeg.frameCount;
			this.frameRate = _motionJpeg.frameRate;
			// Sized to the video without mipmaps; each frame's JPEG is decoded into this texture.
			this.content = new Texture2D(_motionJpeg.width, _motionJpeg.height, TextureFormat.RGBA32, false);

			// Start Play MotionJpeg Video
			_coroutineTarget.StartCoroutine(Video_PlayInternal());

			// The playback coroutine above starts paused, since isPlaying stays false until Play.
			// It loops until the coroutine target stops it, so each load adds another loop.
			DispatchFileLoadCompleteEvent();
		}
		#endregion

		#region Functions (Controls)
		/// <summary>
		/// Play the video.
		/// </summary>
		public override void Play()
		{
			if (!this.isPlaying)
			{
				this.isPlaying = true;
				// Calling Play while holding the last frame restarts from the first. For example,
				// with frameCount 10 and index 9, playback resumes at index 0.
				if (_currentFrameIndex == (int)this.frameCount - 1)
				{
					_currentFrameIndex = 0;
				}
				DispatchPlaybackStarted();
			}
		}

		/// <summary>
		/// Pause the video.
		/// </summary>
		public override void Pause()
		{
			if (this.isPlaying)
			{
				this.isPlaying = false;
				DispatchPlaybackStopped();
			}
		}

		/// <summary>
		/// Stop the video.
		/// </summary>
		public override void Stop()
		{
			// Always rewinds to the first frame, but raises the stopped event only if playback was
			// running.
			if (this.isPlaying)
			{
				this.isPlaying = false;
				_currentFrameIndex = 0;
				DispatchPlaybackStopped();
			}
			else
			{
				_currentFrameIndex = 0;
			}
		}

		/// <summary>
		/// Replay the video.
		/// </summary>
		public override void Replay()
		{
			// Always rewinds. The started event is raised only when playback was not already
			// running.
			if (!this.isPlaying)
			{
				this.isPlaying = true;
				_currentFrameIndex = 0;
				DispatchPlaybackStarted();
			}
			else
			{
				_currentFrameIndex = 0;
			}
		}

		#endregion

		#region Functions (Getters and Setters)

		/// <summary>
		/// Gets or sets the current frame.
		/// </summary>
		/// <value>The current frame.</value>
		public override long currentFrame
		{
			get
			{
				return _currentFrameIndex + 1;
			}
			set
			{
				// Maps a 1-based frame to an index clamped to the video. With frameCount 10, 0
				// gives index 0 and 25 gives 9. With frameCount 0, Max keeps the upper bound at 0.
				_currentFrameIndex = Mathf.Clamp((int)value - 1, 0, Mathf.Max(0, (int)this.frameCount - 1));
			}

		}

		/// <summary>
		/// Gets a value indicating whether this instance is playing.
		/// </summary>
		/// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
		public override bool isPlaying
		{
			get
			{
				return _playing;
			}
			protected set
			{
				_playing = value;
			}
		}

		/// <summary>
		/// Sets a value indicating whether this <see cref="VideoFileLoader"/> is loopable.
		/// </summary>
		/// <value><c>true</c> if loopable; otherwise, <c>false</c>.</value>
		public override bool loopable
		{
			set
			{
				_loopable = value;
			}
		}
		#endregion

		#region Functions (Video Control - JPEG)

		/// <summary>
		/// Plays the internal, most notably used to play MJPG.
		/// </summary>
		private IEnumerator Video_PlayInternal()
		{
			int lastFrameIndex = -1;
			// At 30 fps a frame lasts about 0.033 s. The wait subtracts the last frame's
			// deltaTime, so with deltaTime 0.016 it waits about 0.017 s.
			float frameTime = 1f / (float)_motionJpeg.frameRate;
			while (true)
			{
				if (isPlaying)
				{
					yield return new WaitForSeconds(Mathf.Max(0f, frameTime - Time.deltaTime));
				}
				else
				{
					// While paused, the loop yields once per frame and still reloads the current
					// frame below. A seek made through currentFrame therefore shows without
					// playing.
					yield return null;
				}

				// Update the frame.
				if (this.content != null)
				{
					((Texture2D)this.content).LoadImage(_motionJpeg.frames[_currentFrameIndex]);
					((Texture2D)this.content).Apply();
				}
				if (isPlaying)
				{
					// Past the end, a looping video jumps to loopFrame - 1 (loopFrame 120 gives
					// index 119).
					_currentFrameIndex++;

					// Check for file play finished.
					if (_currentFrameIndex >= (int)this.frameCount)
					{
						// See if the video is supposed to loop.
						if (_loopable) // this is our loop
						{
							// Video is leeping, set frame back to begining (or to loop back frame if is set).
							_currentFrameIndex = (int)loopFrame - 1;
						}
						else
						{
							// Video is not looping, stop and hold on last frame.
							_currentFrameIndex = (int)this.frameCount - 1;
							// Holds on the last frame, so a later Play restarts from the first.
							isPlaying = false;
							DispatchPlaybackStopped();
						}
					}

					// Check for change in playback.
					if (_currentFrameIndex != lastFrameIndex)
					{
						// Raised after the index advances, so currentFrame already names the frame
						// drawn on the next pass. Only real changes are reported.
						lastFrameIndex = _currentFrameIndex;
						DispatchFrameUpdated();
					}
				}
			}
		}

		#endregion
	}
}
