/*
 * Loads the file named by the XML's file element through a VideoFileLoader made in Start. Once the
 * load ends, it shows the loader's texture and passes each frame update, playback start and
 * playback stop to the sibling scriptables and to the ControlContainer. Play, Pause, Stop and
 * paused all go through to the loader, and they do nothing while the loader is missing or has
 * failed.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;

namespace Zalnonex.Platform.PageContentObjects {
    /// <summary>
    /// Plays a video file (.mjpg frames decoded here, other formats through Unity's VideoPlayer). The controls and callouts
    /// of the media follow its frames: their scripts get the frame and the start and stop of playback.
    /// </summary>
    public class LoadedMediaDriverVideo : LoadedMediaDriver, IPlayable {
        private VideoFileLoader _videoFileLoader;
        private bool _playingWhenPaused;

        public bool autoStart => xml.GetBool("@auto_start", true);

        public long currentFrame {
            // Until Start makes the loader, the frame reads as 1 and any value written is dropped.
            get => _videoFileLoader != null ? _videoFileLoader.currentFrame : 1;
            set {
                if (_videoFileLoader != null) {
                    _videoFileLoader.currentFrame = value;
                }
            }
        }

        protected override void Start() {
            base.Start();
            _videoFileLoader = VideoFileLoader.MakeVideoFileLoader(this, graphicsPath + xml.GetString("file"), false);
            // An absent @loopable counts as false.
            _videoFileLoader.loopable = xml.GetBool("@loopable", false);
            // The handler is subscribed before Load, so a load that completes inside Load still
            // reaches OnFileLoadComplete.
            _videoFileLoader.OnFileLoadComplete += OnFileLoadComplete;
            _videoFileLoader.Load(graphicsPath + xml.GetString("file"));
        }

        protected override void OnDestroy() {
            // The loader can be null here when the object is destroyed before Start has run.
            if (_videoFileLoader != null) {
                _videoFileLoader.Dispose();
            }
            texture = null;
            base.OnDestroy();
        }

        private void OnFileLoadComplete(VideoFileLoader target) {
            target.OnFileLoadComplete -= OnFileLoadComplete;
            // On failure no frame or playback handlers are subscribed, so the scriptables and
            // controls never hear from this video.
            if (target.error) {
                MakeError(target.errorMessage);
            } else {
                texture = target.content;
                target.OnFrameUpdated += OnFrameUpdated;
                target.OnPlaybackStarted += OnPlaybackStarted;
                target.OnPlaybackStopped += OnPlaybackStopped;
            }
            // This runs on error as well as on success. A PageContentObjectDisplayer waits for
            // every item's OnReadyToDisplay, so a failed video never holds up the page.
            DispatchReadyToDisplay();
            DispatchTrapReleased();
        }

        private void OnFrameUpdated(VideoFileLoader target) {
            foreach (IScriptable scriptable in scriptables) {
                scriptable.SetFrame(target.currentFrame);
            }
        }

        private void OnPlaybackStarted(VideoFileLoader target) {
            // The ControlContainer is looked up again on each event and may be absent.
            GetComponentInChildren<ControlContainer>()?.SetControlsForVideoPlayStarted();
            foreach (IScriptable scriptable in scriptables) {
                scriptable.PlaybackStarted(target.currentFrame);
            }
        }

        private void OnPlaybackStopped(VideoFileLoader target) {
            GetComponentInChildren<ControlContainer>()?.SetControlsForVideoPlayStopped();
            foreach (IScriptable scriptable in scriptables) {
                scriptable.PlaybackStopped(target.currentFrame);
            }
        }

        // The control and callout containers over the media; they pass the frames on to their scripted items.
        private List<IScriptable> scriptables {
            get {
                // The list is built again on every call, so each frame update walks all children
                // of the container's parent. Any child with an IScriptable component is included.
                var result = new List<IScriptable>();
                foreach (Transform child in container.transform.parent) {
                    IScriptable scriptable = child.GetComponent<IScriptable>();
                    if (scriptable != null) {
                        result.Add(scriptable);
                    }
                }
                return result;
            }
        }

        public void Play() {
            if (_videoFileLoader != null && !_videoFileLoader.error) {
                _videoFileLoader.Play();
            }
        }

        public void Pause() {
            if (_videoFileLoader != null && !_videoFileLoader.error) {
                _videoFileLoader.Pause();
            }
        }

        public void Stop() {
            if (_videoFileLoader != null && !_videoFileLoader.error) {
                _videoFileLoader.Stop();
            }
        }

        public override bool paused {
            get => base.paused;
            set {
                // This acts only on a real change while the loader is usable, but base.paused is
                // updated in every case.
                if (value != base.paused && _videoFileLoader != null && !_videoFileLoader.error) {
                    if (value) {
                        // Example: if the video is playing when paused is set to true, true is
                        // stored and the video pauses, and setting paused to false plays it again.
                        // If the video was stopped before the pause, unpausing leaves it stopped.
                        _playingWhenPaused = _videoFileLoader.isPlaying;
                        _videoFileLoader.Pause();
                    } else if (_playingWhenPaused) {
                        _videoFileLoader.Play();
                    }
                }
                base.paused = value;
            }
        }
    }
}
