/*
 * Plays audio clips loaded through SoundFileLoader. Each clip plays on an AudioSource added to the
 * GameObject of a caller-supplied MonoBehaviour, which also runs the playback coroutine. The
 * enqueued path holds sounds in a FIFO queue and loads and plays only one at a time, moving on
 * when a sound's completion event fires. The non-enqueued path loads and plays at once and tracks
 * each sound in a list until it completes. Theme sound effects are chosen by enum from a theme XML
 * audio node, and the stop and query methods look across the current sound, the queue and the
 * tracked list, optionally filtered by owning MonoBehaviour.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform
{
    public class Sound : IDisposable
    {
        /// <summary>
        /// Each member maps to one child of the theme's template_component/audio node in the
        /// EnqueueThemeSound and PlaySoundEffect switches.
        /// </summary>
        public enum SoundEffectType
        {
            EnterLap,
            EnterSoa,
            ButtonClick,
            PageFinished,
            CorrectAnswer,
            IncorrectAnswer,
            SelfReviewSplash,
            EndOfLap
        }

        /// <summary>
        /// Shared by all non-theme sounds and read when a sound's playback coroutine starts, so a
        /// change affects only sounds that start afterwards.
        /// </summary>
        private static float _voicePlaybackSpeed = 1.0f;

        /// <summary>
        /// The queued sound now loading or playing; null means the queue is idle, which is what
        /// lets PlayNextEnqueuedSound start the next one.
        /// </summary>
        private static Sound _currentSound = null;

        /// <summary>
        /// Sounds waiting their turn; they are created here but not loaded until dequeued.
        /// </summary>
        private static Queue<Sound> _soundQueue = new Queue<Sound>();

        /// <summary>
        /// Non-enqueued sounds from PlaySoundPath, kept from load until their completion callback
        /// so HasSounds and StopSounds can find them.
        /// </summary>
        private static List<Sound> _trackedSounds = new List<Sound>();

        private MonoBehaviour _coroutineTarget;
        private SoundFileLoader _soundFileLoader;
        private string _pathName = "";
        /// <summary>
        /// Set by Load; theme effects get Normalize(0.5f) with no speed change, while every other
        /// sound takes the voice playback speed and Normalize(1.0f).
        /// </summary>
        private bool _isThemeSoundEffect;
        private bool _isReadyToPlay = false;
        private bool _paused;
        private AudioSource _audioSource;

        #region Events / Close Events

        /// <summary>
        /// Private backing delegates, so instance code can invoke them and Dispose can null them;
        /// the public events only forward add and remove.
        /// </summary>
        private event Action<Sound> _onSoundReadyToPlay;

        public event Action<Sound> OnSoundReadyToPlay
        {
            add { _onSoundReadyToPlay += value; }
            remove { _onSoundReadyToPlay -= value; }
        }

        private event Action<Sound> _onSoundPlayComplete;

        public event Action<Sound> OnSoundPlayComplete
        {
            add { _onSoundPlayComplete += value; }
            remove { _onSoundPlayComplete -= value; }
        }

#endregion

        private Sound()
        {
        }

        /// <summary>
        /// The loader belongs to this Sound and is disposed after playback or by Dispose.
        /// </summary>
        private Sound(MonoBehaviour coroutineTarget, SoundFileLoader soundFileLoader)
        {
            _coroutineTarget = coroutineTarget;
            _soundFileLoader = soundFileLoader;
        }

        /// <summary>
        /// With playWhenLoaded the begin-play handler is subscribed before the ready handler, so if
        /// the loader raises its event as an ordinary multicast delegate, Play starts before
        /// isReadyToPlay is set and before OnSoundReadyToPlay fires.
        /// </summary>
        public void Load(string uri, bool playWhenLoaded = false)
        {
            if (playWhenLoaded)
            {
                _soundFileLoader.OnFileLoadComplete += OnSoundFileLoadCompleteBeginPlay;  
            }

            // A URI counts as a theme effect when it matches "themes" and the six characters
            // before its last '/' are "sounds", e.g. ".../themes/x/sounds/click.ogg"; once the
            // first test passes, the last '/' must be at index 6 or later or Substring gets a
            // negative start.
            if (uri.IsMatchRegex("themes", true, false) &&
                (uri.Substring(uri.LastIndexOf("/") - 6, 6) == "sounds"))
            {
                _isThemeSoundEffect = true;
            }
            else
            {
                _isThemeSoundEffect = false;
            }

            // Only the exact lowercase extensions .mp3 and .swa are redirected; the greedy pattern
            // splits at the last separator and inserts an ogg folder, so "a/b/click.mp3" becomes
            // "a/b/ogg/click.mp3.ogg", keeping the old extension inside the new name.
            if (Path.GetExtension(uri) == ".mp3" || Path.GetExtension(uri) == ".swa")
            {
                uri = uri.ReplaceRegex("(.*)(/|\\\\)(.*)(\\.)(mp3|swa)", "$1$2ogg$2$3$4$5.ogg", true, false);
            }

            // Both handlers remove themselves after running once, so each Load call adds a fresh
            // pair.
            _soundFileLoader.OnFileLoadComplete += OnSoundFileLoadComplete;
            _soundFileLoader.Load(uri);
        }

        private void OnSoundFileLoadCompleteBeginPlay(SoundFileLoader target)
        {
            _soundFileLoader.OnFileLoadComplete -= OnSoundFileLoadCompleteBeginPlay;
            Play();
        }

        /// <summary>
        /// Playback for both the queue and PlaySoundPath is started from this notification.
        /// </summary>
        private void OnSoundFileLoadComplete(SoundFileLoader target)
        {
            _soundFileLoader.OnFileLoadComplete -= OnSoundFileLoadComplete;
            _isReadyToPlay = true;
            if (_onSoundReadyToPlay != null)
            {
                _onSoundReadyToPlay.Invoke(this);
            }
        }

        /// <summary>
        /// Does nothing when the coroutine target is null, which includes a destroyed MonoBehaviour
        /// because Unity compares destroyed objects equal to null.
        /// </summary>
        public void Play()
        {
            if (_coroutineTarget != null)
            {
                _coroutineTarget.StartCoroutine(Play_Coroutine());
            }
        }

        /// <summary>
        /// Polls each frame until the clip stops, then releases the clip, the source and the loader
        /// before raising OnSoundPlayComplete.
        /// </summary>
        private IEnumerator Play_Coroutine()
        {
            // A new component is added for each playback, so sounds playing at the same time on
            // one GameObject each have their own source.
            _audioSource = _coroutineTarget.gameObject.AddComponent<AudioSource>();
            _audioSource.clip = _soundFileLoader.content;

            if (_isThemeSoundEffect)
            {
                _audioSource.Normalize(0.5f);
            }
            else
            {
                _audioSource.ChangeSpeed(Sound.voicePlaybackSpeed);
                _audioSource.Normalize(1.0f);
            }

            _audioSource.Play();

            if (_paused)
            {
               _audioSource.Pause();   
            }

            // The null check also ends the wait after Dispose destroys the source, since a
            // destroyed Unity object compares equal to null on later frames.
            while(_audioSource != null && _audioSource.isPlaying)
            {
                yield return null;
            }

            if (_audioSource != null)
            {
                if (_audioSource.clip != null)
                {
                    _audioSource.clip.UnloadAudioData();
                }

                UnityEngine.Object.Destroy(_audioSource.clip);
                UnityEngine.Object.Destroy(_audioSource);
            }
            
            if (_soundFileLoader != null)
            {
                _soundFileLoader.Dispose();
            }

            // After Dispose both events are null, so a disposed sound raises no completion and
            // cannot advance the queue through this path.
            if (_onSoundPlayComplete != null)
            {
               _onSoundPlayComplete.Invoke(this); 
            }           
        }

        public static float voicePlaybackSpeed
        {
            get
            {
                return _voicePlaybackSpeed;
            }
            set
            {
                _voicePlaybackSpeed = value;
            }
        }

        /// <summary>
        /// Clears both events first so a still-running playback coroutine cannot notify the queue
        /// or tracking callbacks; the coroutine is not stopped but ends on its next frame when it
        /// finds the source destroyed.
        /// </summary>
        public void Dispose()
        {
            _onSoundReadyToPlay = null;
            _onSoundPlayComplete = null;

            if (_audioSource != null)
            {
                if (_audioSource.clip != null)
                {
                    _audioSource.clip.UnloadAudioData();
                }
                UnityEngine.Object.Destroy(_audioSource.clip);
                UnityEngine.Object.Destroy(_audioSource);
            }

            if (_soundFileLoader != null)
            {
                _soundFileLoader.Dispose();
            }
        }

        #region Static Properties

        public bool isReadyToPlay
        {
            get { return _isReadyToPlay; }
        }

        /// <summary>
        /// Write-only global switch: off pauses the AudioListener and sets its volume to 0, and on
        /// resumes it at full volume, affecting every AudioSource in the scene and not only those
        /// created here.
        /// </summary>
        public static bool soundOn
        {
            set
            {
                if (value){
                    AudioListener.pause = false;
                    AudioListener.volume = 1.0f;
                }
                else {
                    AudioListener.pause = true;
                    AudioListener.volume = 0.0f;
                }
            }
        }

        #endregion

        #region Static Methods

        #region Enqueued

        public static void EnqueueSoundEffect(MonoBehaviour coroutineTarget, SoundEffectType soundEffectType, XmlNode fullThemeXml)
        {
            EnqueueThemeSound(coroutineTarget, soundEffectType, fullThemeXml, null);
        }

        public static void EnqueueSoundEffect(MonoBehaviour coroutineTarget, SoundEffectType soundEffectType, XmlNode fullThemeXml, Action<Sound> onSoundPlayComplete)
        {
            EnqueueThemeSound(coroutineTarget, soundEffectType, fullThemeXml, onSoundPlayComplete);
        }

        /// <summary>
        /// EnterLap and EndOfLap are loaded with allowCache false, and every other effect with
        /// allowCache true; the XML lookup happens at enqueue time, so the file name is fixed when
        /// the sound is queued.
        /// </summary>
        private static void EnqueueThemeSound(MonoBehaviour coroutineTarget, SoundEffectType soundEffectType, XmlNode fullThemeXml, Action<Sound> onSoundPlayComplete)
        {
            XmlNode audioXml = fullThemeXml.SelectSingleNode("template_component/audio");

            switch (soundEffectType)
            {
                case SoundEffectType.EnterLap:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("enter_lap"), onSoundPlayComplete);
                    break;
                case SoundEffectType.EnterSoa:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("enter_soa"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.ButtonClick:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("default_button_click"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.PageFinished:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("page_finished"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.CorrectAnswer:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("correct_answer"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.IncorrectAnswer:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("incorrect_answer"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.SelfReviewSplash:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("self_review"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.EndOfLap:
                    EnqueueThemeSound(coroutineTarget, audioXml.GetString("end_of_lap"), onSoundPlayComplete);
                    break;
            }
        }

        private static void EnqueueThemeSound(MonoBehaviour coroutineTarget, string fileName, bool allowCache = false)
        {
            EnqueueThemeSound(coroutineTarget, fileName, null, allowCache);
        }

        /// <summary>
        /// Theme effect names are relative to Location.themeSoundsPath.
        /// </summary>
        private static void EnqueueThemeSound(MonoBehaviour coroutineTarget, string fileName, Action<Sound> onSoundPlayComplete, bool allowCache = false)
        {
            EnqueueSoundPath(coroutineTarget, Location.themeSoundsPath + fileName, onSoundPlayComplete, allowCache);
        }

        public static void EnqueueThemeVoice(MonoBehaviour coroutineTarget, string currentNarrator, string fileName)
        {
            EnqueueThemeVoice(coroutineTarget, currentNarrator, fileName, null);
        }

        /// <summary>
        /// Voices live in a per-narrator folder under the theme sounds path, so narrator "n" and
        /// file "hi.mp3" give themeSoundsPath + "n/hi.mp3", loaded without caching.
        /// </summary>
        public static void EnqueueThemeVoice(MonoBehaviour coroutineTarget, string currentNarrator, string fileName, Action<Sound> onSoundPlayComplete)
        {
            // Only the empty string falls back to the fixed default narrator folder.
            if (currentNarrator == "")
            {
                currentNarrator = "johnny";
            }

            EnqueueSoundPath(coroutineTarget, Location.themeSoundsPath + currentNarrator + "/" + fileName, onSoundPlayComplete);
        }

        public static void EnqueueSound(MonoBehaviour coroutineTarget, string fileName)
        {
            EnqueueSound(coroutineTarget, fileName, null);
        }

        public static void EnqueueSound(MonoBehaviour coroutineTarget, string fileName, Action<Sound> onSoundPlayComplete)
        {
            EnqueueSoundPath(coroutineTarget, Location.soundsPath + fileName, onSoundPlayComplete);
        }

        /// <summary>
        /// Only the path is recorded here, and loading waits until PlayNextEnqueuedSound dequeues
        /// the sound, so at most one queued sound loads at a time.
        /// </summary>
        private static void EnqueueSoundPath(MonoBehaviour coroutineTarget, string pathName, Action<Sound> onSoundPlayComplete, bool allowCache = false)
        {
            Sound sound = new Sound(coroutineTarget, new SoundFileLoader(coroutineTarget, allowCache));
            sound._pathName = pathName;
            // The queue callbacks are added before the caller's, so when the caller's completion
            // callback runs, the next queued sound has already been dequeued and begun loading; a
            // null caller callback leaves the event unchanged.
            sound.OnSoundReadyToPlay += OnEnqueuedSoundReadyToPlayCallback;
            sound.OnSoundPlayComplete += OnEnqueuedSoundPlayCompleteCallback;
            sound.OnSoundPlayComplete += onSoundPlayComplete;
            _soundQueue.Enqueue(sound);
            PlayNextEnqueuedSound();
        }

        /// <summary>
        /// Plays _currentSound rather than target, relying on the rule that only the current queued
        /// sound is ever loaded.
        /// </summary>
        private static void OnEnqueuedSoundReadyToPlayCallback(Sound target)
        {
            _currentSound.Play();
        }

        /// <summary>
        /// Clears the slot before advancing so PlayNextEnqueuedSound sees the queue as idle.
        /// </summary>
        private static void OnEnqueuedSoundPlayCompleteCallback(Sound target)
        {
            _currentSound = null;
            PlayNextEnqueuedSound();
        }

        /// <summary>
        /// Called after each enqueue and each completion: it drops sounds whose MonoBehaviour has
        /// been destroyed, because their coroutine cannot run, then loads the queue head if nothing
        /// is current.
        /// </summary>
        private static void PlayNextEnqueuedSound()
        {
            if (_currentSound != null && _currentSound._coroutineTarget == null)
            {
                _currentSound.Dispose();
                _currentSound = null;
            }

            // Only dead sounds at the front are removed; with a queue of A dead, B live, C dead, A
            // is disposed, B starts loading and C stays until it reaches the front.
            while(_soundQueue.Count > 0 && _soundQueue.Peek()._coroutineTarget == null)
            {
                _soundQueue.Dequeue().Dispose();
            }

            if (_currentSound == null && _soundQueue.Count > 0)
            {
                _currentSound = _soundQueue.Dequeue();
                _currentSound.Load(_currentSound._pathName);
            }

        }
        #endregion

        #region Non-Enqueued
        /// <summary>
        /// Main.Instance both runs the coroutine and receives the AudioSource.
        /// </summary>
        public static void PlaySoundEffect(SoundEffectType soundEffectType, XmlNode fullThemeXml)
        {
            PlaySoundEffect(Main.Instance, soundEffectType, fullThemeXml);
        }

        public static void PlaySoundEffect(MonoBehaviour coroutineTarget, SoundEffectType soundEffectType, XmlNode fullThemeXml)
        {
            PlaySoundEffect(coroutineTarget, soundEffectType, fullThemeXml, null);
        }

        /// <summary>
        /// Same enum-to-node mapping and cache choices as EnqueueThemeSound, but the sound starts
        /// loading at once and may overlap other sounds.
        /// </summary>
        public static void PlaySoundEffect(MonoBehaviour coroutineTarget, SoundEffectType soundEffectType, XmlNode fullThemeXml, Action<Sound> onSoundPlayComplete)
        {
            XmlNode audioXml = fullThemeXml.SelectSingleNode("template_component/audio");
            switch (soundEffectType)
            {
                case SoundEffectType.EnterLap:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("enter_lap"), onSoundPlayComplete);
                    break;
                case SoundEffectType.EnterSoa:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("enter_soa"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.ButtonClick:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("default_button_click"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.PageFinished:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("page_finished"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.CorrectAnswer:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("correct_answer"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.IncorrectAnswer:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("incorrect_answer"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.SelfReviewSplash:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("self_review"), onSoundPlayComplete, true);
                    break;
                case SoundEffectType.EndOfLap:
                    PlayThemeSound(coroutineTarget, audioXml.GetString("end_of_lap"), onSoundPlayComplete);
                    break;
            }
        }

        private static void PlayThemeSound(MonoBehaviour coroutineTarget, string fileName, Action<Sound> onSoundPlayComplete = null, bool allowCache = false)
        {
            PlaySoundPath(coroutineTarget, Location.themeSoundsPath + fileName, onSoundPlayComplete, allowCache);
        }

        public static void PlaySound(MonoBehaviour coroutineTarget, string fileName, Action<Sound> onSoundPlayComplete = null, bool allowCache = false)
        {
            PlaySoundPath(coroutineTarget, Location.soundsPath + fileName, onSoundPlayComplete, allowCache);
        }

        /// <summary>
        /// Unlike the queued path, Load is called right away, and the sound stays in the tracked
        /// list until its completion callback removes it.
        /// </summary>
        private static void PlaySoundPath(MonoBehaviour coroutineTarget, string pathName, Action<Sound> onSoundPlayComplete, bool allowCache)
        {
            Sound sound = new Sound(coroutineTarget, new SoundFileLoader(coroutineTarget, allowCache));
            sound.OnSoundReadyToPlay += OnSoundReadyToPlayCallback;
            sound.OnSoundPlayComplete += OnSoundPlayCompleteCallback;
            sound.OnSoundPlayComplete += onSoundPlayComplete;
            sound.Load(pathName);
            _trackedSounds.Add(sound);
        }

        /// <summary>
        /// Unsubscribes first so this handler plays each sound only once.
        /// </summary>
        private static void OnSoundReadyToPlayCallback(Sound target)
        {
            target.OnSoundReadyToPlay -= OnSoundReadyToPlayCallback;
            target.Play();
        }

        /// <summary>
        /// Removing from the private backing delegate has the same effect as the public remove
        /// accessor.
        /// </summary>
        private static void OnSoundPlayCompleteCallback(Sound target)
        {
            target._onSoundPlayComplete -= OnSoundPlayCompleteCallback;
            _trackedSounds.Remove(target);
        }
        #endregion
        #endregion

        #region Clear Sounds
        /// <summary>
        /// True while a current, queued or tracked sound exists.
        /// </summary>
        public static bool HasSounds()
        {
            if (_currentSound != null)
            {
                return true;
            }

            if (_soundQueue.Count > 0)
            {
                return true;
            }

            if (_trackedSounds.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares owners by reference across the current sound, the queue and the tracked list.
        /// </summary>
        public static bool HasSounds(MonoBehaviour coroutineTarget)
        {
            if (_currentSound != null && _currentSound._coroutineTarget == coroutineTarget)
            {
                return true;
            }

            foreach(Sound sound in _soundQueue)
            {
                if (sound._coroutineTarget == coroutineTarget)
                {
                    return true;
                }
            }

            foreach(Sound sound in _trackedSounds)
            {
                if (sound._coroutineTarget == coroutineTarget)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Dispose clears each sound's events, so no completion callback fires later to restart the
        /// queue; afterwards the queue, the list and the current slot are all empty.
        /// </summary>
        public static void StopSounds()
        {
            if (_currentSound != null)
            {
                _currentSound.Dispose();
                _currentSound = null;
            }

            foreach (Sound sound in _soundQueue)
            {
                sound.Dispose();
            }

            _soundQueue.Clear();

            foreach (Sound sound in _trackedSounds)
            {
                sound.Dispose();
            }

            _trackedSounds.Clear();
        }

        /// <summary>
        /// Keeps the relative order of sounds owned by other MonoBehaviours; nothing here starts
        /// the next queued sound, so after removing the current sound the queue waits for the next
        /// enqueue call.
        /// </summary>
        public static void StopSounds(MonoBehaviour coroutineTarget)
        {
            if (_currentSound != null && _currentSound._coroutineTarget == coroutineTarget)
            {
                _currentSound.Dispose();
                _currentSound = null;
            }

            _soundQueue = RemoveSound(coroutineTarget, _soundQueue);
            _trackedSounds = RemoveSound(coroutineTarget, _trackedSounds);
        }

        /// <summary>
        /// Builds a new queue rather than changing the old one, so disposing while enumerating is
        /// allowed; the caller must assign the result back.
        /// </summary>
        private static Queue<Sound> RemoveSound(MonoBehaviour coroutineTarget, Queue<Sound> sounds)
        {
            Queue<Sound> retainedSounds = new Queue<Sound>();
            foreach (Sound sound in sounds)
            {
                if (sound._coroutineTarget == coroutineTarget)
                {
                    sound.Dispose();
                }
                else
                {
                    retainedSounds.Enqueue(sound);
                }
            }

            return retainedSounds;
        }

        private static List<Sound> RemoveSound(MonoBehaviour coroutineTarget, List<Sound> sounds)
        {
            List<Sound> retainedSounds = new List<Sound>();
            foreach (Sound sound in sounds)
            {
                if (sound._coroutineTarget == coroutineTarget)
                {
                    sound.Dispose();
                }
                else
                {
                    retainedSounds.Add(sound);
                }
            }

            return retainedSounds;
        }
        #endregion
    }
}
