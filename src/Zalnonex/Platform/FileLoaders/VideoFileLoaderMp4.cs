/*
 * Loads an MP4 from a URL into a Unity VideoPlayer and exposes it as a render texture with
 * one-based frame numbers. Load prepares the player muted and slowed down. Once preparation
 * completes, the clip plays silently until a frame past index 0 arrives, then seeks back to the
 * first frame and pauses. It then restores the playback speed and capture frame rate, wires the
 * playback handlers and reports load complete. Play, Pause, Stop and Replay act only while both
 * the player and the audio source are active and enabled.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Zalnonex.Platform.FileLoaders
{
	public class VideoFileLoaderMp4 : VideoFileLoader
	{
		private readonly VideoPlayer _videoPlayer;
		private readonly AudioSource _audioSource;

		private bool _loopable;
		/// <summary>
		/// One-based frame last reported by the player. The currentFrame getter reads this, while
		/// its setter seeks the player.
		/// </summary>
		private long _currentFrame;

		private VideoFileLoaderMp4() { }

		public VideoFileLoaderMp4(MonoBehaviour coroutineTarget, VideoPlayer videoPlayer, AudioSource audioSource)
		{
			_videoPlayer = videoPlayer;
			_audioSource = audioSource;
		}

		/// <summary>
		/// Detaches the frame handler and frees the temporary render texture made in
		/// PrepareCompleted before destroying the components.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			_videoPlayer.frameReady -= OnFrameReadyDispatchFrameUpdated;
			RenderTexture.ReleaseTemporary(_videoPlayer.targetTexture);
			Object.Destroy(_videoPlayer);

			if (_audioSource != null && _audioSource.clip != null)
			{
				_audioSource.clip.UnloadAudioData();
				Object.Destroy(_audioSource.clip);
			}
			Object.Destroy(_audioSource);
		}

		public override void Load(string uri)
		{
			LoadCoroutine(uri);
		}

		private void LoadCoroutine(string uri)
		{
			//Using this function behaves like a coroutine so I did not sue the wrapper:
			error = false;
			errorMessage = null;

			#region Intent:
			// Saved so both the error path and the final seek handler can restore the global
			// capture frame rate.
			int captureFrameRate = Time.captureFramerate;

			//WebGL starts hanging quickly after around thirty seconds if frames are dropped so, this is a performance optimization:
			const float framesPerFramePlayed = 16;
			#endregion

			_videoPlayer.Stop();
			_videoPlayer.sendFrameReadyEvents = true;
			_videoPlayer.playOnAwake = false;
			_audioSource.playOnAwake = false;

			_videoPlayer.source = VideoSource.Url;
			_videoPlayer.url = uri;
			_videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;

			//Route audio tracks to audio sources:
			for (ushort audioTrack = 0; audioTrack < _videoPlayer.audioTrackCount; audioTrack++)
			{
				_videoPlayer.EnableAudioTrack(audioTrack, true);
				_videoPlayer.SetTargetAudioSource(audioTrack, _audioSource);
			}

			//Mute on prepare:
			SetTemporaryMute();

			//WebGL starts hanging quickly after around thirty seconds if frames are dropped so, this is a performance optimization:
			if (_videoPlayer.canSetPlaybackSpeed) _videoPlayer.playbackSpeed = _videoPlayer.playbackSpeed / framesPerFramePlayed;

			// Example: a 30 fps clip whose speed was lowered to 1/16 gives 30 × 0.0625 = 1.875.
			// That is ceiled to 2 and multiplied by 4, giving a capture frame rate of 8.
			Time.captureFramerate = (int)Mathf.Ceil(_videoPlayer.frameRate * _videoPlayer.playbackSpeed) * 4;

			_videoPlayer.errorReceived += OnErrorReceived;
			_videoPlayer.prepareCompleted += PrepareCompleted;

			_videoPlayer.url = uri;

			_videoPlayer.Prepare();


			//Local methods:

			void OnErrorReceived(VideoPlayer source, string message)
			{
				// Both handlers are removed whichever one fires first, so the other path never
				// runs afterwards.
				source.errorReceived -= OnErrorReceived;
				source.prepareCompleted -= PrepareCompleted;
				if (source.canSetPlaybackSpeed) source.playbackSpeed = 1;
				Time.captureFramerate = captureFrameRate;
				HandleFileLoadError("Error loading file (VideoFileLoader.OnErrorReceived). " + message);
				DispatchFileLoadCompleteEvent();
			}

			void PrepareCompleted(VideoPlayer source)
			{
				source.errorReceived -= OnErrorReceived;
				source.prepareCompleted -= PrepareCompleted;

				source.targetTexture = RenderTexture.GetTemporary(source.texture.width, source.texture.height);
				content = source.targetTexture;

				source.sendFrameReadyEvents = true;
				source.frameReady += OnFrameReady;

				frameCount = WebGlToActual(source.frameCount);
				frameRate = source.frameRate;

				PlaySilent();

				void OnFrameReady(VideoPlayer source, long frameIdx)
				{
					// Frame index 0 is ignored. At the first later frame, the handler removes
					// itself and subscribes for the seek before currentFrame = 1 starts a seek to
					// index 0.
					if (frameIdx > 0)
					{
						source.frameReady -= OnFrameReady;
						source.seekCompleted += OnSeekCompleted;
						currentFrame = 1;
					}
				}

				void OnSeekCompleted(VideoPlayer target)
				{
					target.seekCompleted -= OnSeekCompleted;
					// Pausing here may dispatch playback stopped if the player was still playing,
					// and that happens before load complete is dispatched.
					Pause();
					if (target.canSetPlaybackSpeed) target.playbackSpeed = 1;
					Time.captureFramerate = captureFrameRate;
					target.frameReady += OnFrameReadyDispatchFrameUpdated;
					target.loopPointReached += OnLoopPointReached;
					target.started += OnStarted;
					DispatchFileLoadCompleteEvent();
				}
			}
		}

		private void OnFrameReadyDispatchFrameUpdated(VideoPlayer source, long frameIdx)
		{
			// Converts the player's zero-based index to one-based, so index 0 is reported as frame
			// 1.
			_currentFrame = WebGlToActual(source.frame) + 1;
			DispatchFrameUpdated();
		}

		private void OnLoopPointReached(VideoPlayer source)
		{
			if (_loopable)
			{
				// With looping on, a loopFrame above 1 makes the first frame after the loop point
				// seek there once. Otherwise the player's own looping continues from the start.
				if (loopFrame > 1)
				{
					_videoPlayer.frameReady += OnFrameReady;
				}
			}
			else
			{
				DispatchPlaybackStopped();
			}

			void OnFrameReady(VideoPlayer a, long frameIdx)
			{
				a.frameReady -= OnFrameReady;
				currentFrame = loopFrame;
			}
		}

		private void OnStarted(VideoPlayer source)
		{
			DispatchPlaybackStarted();
		}

		private void PlaySilent()
		{
			if (_videoPlayer != null && _audioSource != null && _videoPlayer.isActiveAndEnabled && _audioSource.isActiveAndEnabled)
			{
				SetTemporaryMute();
				_videoPlayer.Play();
				_audioSource.Play();
			}
		}

		public override void Play()
		{
			if (_videoPlayer != null && _audioSource != null && _videoPlayer.isActiveAndEnabled && _audioSource.isActiveAndEnabled)
			{
				SetMuteState();
				_videoPlayer.Play();
				_audioSource.Play();
			}
		}

		public override void Pause()
		{
			bool wasPlaying = false;
			if (_videoPlayer != null && _audioSource != null && _videoPlayer.isActiveAndEnabled && _audioSource.isActiveAndEnabled)
			{
				wasPlaying = _videoPlayer.isPlaying;
				_videoPlayer.Pause();
				_audioSource.Pause();
			}
			// Only a change from playing dispatches playback stopped, so pausing a video that is
			// already paused is silent.
			if (wasPlaying) DispatchPlaybackStopped();
		}

		public override void Stop()
		{
			if (_videoPlayer != null && _audioSource != null && _videoPlayer.isActiveAndEnabled && _audioSource.isActiveAndEnabled)
			{
				// Seeks only when playing or away from time 0. The handler is attached before
				// currentFrame starts the seek, and the video pauses once it lands on the first
				// frame.
				if (_videoPlayer.isPlaying || _videoPlayer.time != 0)
				{
					_videoPlayer.seekCompleted += OnSeekCompleted;
					currentFrame = 1;
				}
			}

			void OnSeekCompleted(VideoPlayer target)
			{
				target.seekCompleted -= OnSeekCompleted;
				Pause();
			}
		}

		public override void Replay()
		{
			if (_videoPlayer != null && _audioSource != null && _videoPlayer.isActiveAndEnabled && _audioSource.isActiveAndEnabled)
			{
				SetMuteState();
				_videoPlayer.Play();
				_audioSource.Play();
				currentFrame = 1;
			}
		}

		public override long currentFrame
		{
			get => _currentFrame;
			// Converts one-based to the player's index and clamps at 0, so values 0 and 1 both
			// seek to index 0.
			set => _videoPlayer.frame = (long)Mathf.Max(0, ActualToWebGl(value) - 1);
		}

		public override bool isPlaying
		{
			get => _videoPlayer != null && _videoPlayer.isPlaying;
			protected set { }
		}

		public override bool loopable
		{
			set
			{
				_loopable = value;
				_videoPlayer.isLooping = value;
			}
		}

		public override bool mute
		{
			set
			{
				base.mute = value;
				SetMuteState();
			}
		}

		private void SetTemporaryMute()
		{
			// Mutes every track while keeping the stored mute flag, so a later Play or mute change
			// reapplies the real setting.
			bool pre = mute;
			base.mute = true;
			SetMuteState();
			base.mute = pre;
		}

		private void SetMuteState()
		{
			for (ushort audioTrack = 0; audioTrack < _videoPlayer.audioTrackCount; audioTrack++)
			{
				_videoPlayer.SetDirectAudioMute(audioTrack, mute);
			}
		}

		/// <summary>
		/// These conversions return their input unchanged, so only the one-based offset separates
		/// player indices from reported frames.
		/// </summary>
		private long WebGlToActual(long frameRate) => frameRate;
		private ulong WebGlToActual(ulong frameRate) => frameRate;

		private long ActualToWebGl(long frameRate) => frameRate;
	}
}
