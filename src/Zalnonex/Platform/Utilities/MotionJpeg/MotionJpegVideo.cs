/*
 * Turns a video file into a MotionJpegVideo by playing it through a Unity VideoPlayer and
 * JPEG-encoding each frame as it is shown. Create sets up the player and chains local handlers.
 * Preparation reads the size and rate and starts playback, each ready frame is copied through a
 * temporary render texture into one reused Texture2D and encoded, and reaching the end unhooks the
 * handlers, stops the player and hands the video to onComplete. The handlers share the video
 * object and the frame texture captured from Create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Zalnonex.Platform.Utilities.MotionJpeg
{
    /// <summary>
    /// A video held as one JPEG image per frame.
    /// </summary>
    public class MotionJpegVideo
    {
        public int width { get; set; }

        public int height { get; set; }

        public float frameRate { get; set; }

        /// <summary>
        /// The frames are stored in the order shown, each one a complete JPEG file.
        /// </summary>
        public List<byte[]> frames { get; } = new List<byte[]>();

        public int frameCount => frames.Count;

        /// <summary>
        /// Plays the video at uri once through the given player and keeps every frame it shows as a JPEG;
        /// onComplete gets the video at the end. A player that cannot play the file reports its error in the log.
        /// </summary>
        public static void Create(VideoPlayer videoPlayer, string uri, Action<MotionJpegVideo> onComplete)
        {
            var video = new MotionJpegVideo();
            Texture2D frame = null;

            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = uri;
            videoPlayer.playOnAwake = false;
            videoPlayer.isLooping = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            // Without this setting frameReady would not fire, and no frames would be kept.
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.errorReceived += OnErrorReceived;
            videoPlayer.prepareCompleted += OnPrepareCompleted;
            videoPlayer.Prepare();

            void OnErrorReceived(VideoPlayer source, string message)
            {
                source.errorReceived -= OnErrorReceived;
                source.prepareCompleted -= OnPrepareCompleted;
                Debug.LogError("Motion JPEG conversion of \"" + uri + "\" failed: " + message);
            }

            void OnPrepareCompleted(VideoPlayer source)
            {
                source.prepareCompleted -= OnPrepareCompleted;
                video.width = source.texture.width;
                video.height = source.texture.height;
                video.frameRate = source.frameRate;
                // One texture of the prepared size is reused for every frame and destroyed at the
                // end.
                frame = new Texture2D(video.width, video.height, TextureFormat.RGBA32, false);
                source.frameReady += OnFrameReady;
                source.loopPointReached += OnLoopPointReached;
                source.Play();
            }

            void OnFrameReady(VideoPlayer source, long frameIndex)
            {
                // The player's texture is copied into a render texture, because ReadPixels reads
                // from the active render texture; the active one is swapped in and then restored.
                RenderTexture renderTexture = RenderTexture.GetTemporary(video.width, video.height);
                Graphics.Blit(source.texture, renderTexture);
                RenderTexture previous = RenderTexture.active;
                RenderTexture.active = renderTexture;
                frame.ReadPixels(new Rect(0, 0, video.width, video.height), 0, 0);
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(renderTexture);
                video.frames.Add(frame.EncodeToJPG());
            }

            void OnLoopPointReached(VideoPlayer source)
            {
                source.frameReady -= OnFrameReady;
                source.loopPointReached -= OnLoopPointReached;
                source.errorReceived -= OnErrorReceived;
                source.Stop();
                UnityEngine.Object.Destroy(frame);
                onComplete(video);
            }
        }
    }
}
