using System;
using System.Collections;
using System.IO;

using Zalnonex.Platform.Caching;

using UnityEngine;
using UnityEngine.Networking;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads sound files and provides the content.
	/// </summary>
	public class SoundFileLoader : IDisposable, IFileLoader<AudioClip>
	{
		#region Constants

		/// <summary>
		/// IsBlankOrNovoice matches against the file name of NOVOICE_SWA.
		/// </summary>
		public const string NOVOICE_SWA = "novoice.swa";
		public const string NOVOICE_MP3 = "novoice.mp3";

		#endregion

		#region Data

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		// Flag indicating if caching is allowed.
		private readonly bool _allowCache;

		// Holds the content created from the file loaded.
		private AudioClip _content;

		// Flag indicating whether an error occurred during loading.
		private bool _error;

		// Error message corresponding to a load error.
		private string _errorMessage;

		private event Action<SoundFileLoader> _onFileLoadComplete;

		#endregion

		#region Properties

		/// <summary>
		/// On file load complete event.
		/// </summary>
		public event Action<SoundFileLoader> OnFileLoadComplete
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

		#endregion

		#region Functions (Constructor)

		private SoundFileLoader()
		{
		}

		/// <summary>
		/// Caching applies only to downloads. Dummy clips and cache hits are never offered to the
		/// cache.
		/// </summary>
		public SoundFileLoader(MonoBehaviour coroutineTarget, bool allowCache)
		{
			_coroutineTarget = coroutineTarget;
			_allowCache = allowCache;
		}

		#endregion

		#region Functions (IDisposable)

		/// <summary>
		/// Destroys the content created from the load.
		/// </summary>
		public void Dispose()
		{
			_onFileLoadComplete = null;
			if (_content != null)
			{
				_content.UnloadAudioData();
			}
			UnityEngine.Object.Destroy(_content);
		}

		#endregion

		#region Functions (IFileLoader<AudioClip>)

		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		public AudioClip content
		{
			get
			{
				return _content;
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
		}

		/// <summary>
		/// Load content from file specified by uri.
		/// </summary>
		/// <param name="uri">Uri to load.</param>
		public void Load(string uri)
		{
			_coroutineTarget.StartCoroutine(LoadCoroutine(uri));
		}

		#endregion

		#region Functions (Private)

		/// <summary>
		/// Coroutine to download content from Uri.
		/// </summary>
		/// <param name="uri">Uri to download content from.</param>
		private IEnumerator LoadCoroutine(string uri)
		{
			_error = false;
			_errorMessage = null;

			// While the audio listener is paused nothing is downloaded. A silent dummy clip is
			// returned and error stays false.
			if (AudioListener.pause) // true if the game is paused
			{
				CreateDummyAudioClip();
			}
			else if (IsBlankOrNovoice(uri))
			{
				// Blank names and the no-voice file also get the dummy clip without an error.
				CreateDummyAudioClip();
			}
			else if (AudioClipCache.IsCached(uri))
			{
				// None of the first three branches yields, so the event fires before Load returns.
				_content = AudioClipCache.GetCachedContent(uri);
			}
			else
			{
				// Waiting on the nested coroutine guarantees _content is set, or replaced by the
				// dummy on error, before caching and dispatch.
				yield return _coroutineTarget.StartCoroutine(Internal_Load(uri));

				if (_allowCache && AudioClipCache.ShouldBeCached(uri, _content))
				{
					AudioClipCache.CacheContent(uri, _content);
				}
			}

			// Raised on every branch; listeners must check error.
			DispatchFileLoadCompleteEvent();
		}

		//============================== Private Functions ===============================//

		private bool IsBlankOrNovoice(string uri)
		{
			string file_name = Path.GetFileName(uri);

			// Path.GetFileName gives "" when the uri ends in a directory separator, for example
			// "sounds/".
			if (file_name == "")
			{
				return true;
			}
			// This is a substring test, so "voice/novoice.swa" and "novoice.swa.bak" both match.
			if (file_name.Contains(Path.GetFileName(NOVOICE_SWA)))
			{
				return true;
			}
			return false;
		}

		private AudioType GetAudioType(string uri)
		{
			AudioType return_value;
			// The comparison is exact and case-sensitive. ".MP3" and "a.mp3?x=1" (extension
			// ".mp3?x=1") both fall through to UNKNOWN and are rejected.
			if (Path.GetExtension(uri) == ".mp3")
			{
				return_value = AudioType.MPEG;
			}
			else if (Path.GetExtension(uri) == ".swa")
			{
				// .swa files are decoded as MPEG, like .mp3.
				return_value = AudioType.MPEG;
			}
			else if (Path.GetExtension(uri) == ".ogg")
			{
				return_value = AudioType.OGGVORBIS;
			}
			else
			{
				return_value = AudioType.UNKNOWN;
			}
			return return_value;
		}

		private bool CanPlayOnThisPlatform(AudioType audioType)
		{
			if (audioType == AudioType.UNKNOWN)
			{
				return false;
			}
			else if (audioType == AudioType.MPEG)
			{
				RuntimePlatform platform = Application.platform;
				// MPEG counts as unplayable on the Windows player and editor, so .mp3 and .swa
				// loads fail there with an error and the dummy clip.
				if ((platform == RuntimePlatform.WindowsPlayer) || (platform == RuntimePlatform.WindowsEditor))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Handles the process of reporting a loading error.
		/// </summary>
		/// <param name="message">The error message.</param>
		private void HandleFileLoadError(string message)
		{
			Debug.LogError(message);

			// Reset content as it isn't valid due to the load error.
			CreateDummyAudioClip();

			// Set error flag and message.
			_error = true;
			_errorMessage = message;
		}

		private void CreateDummyAudioClip()
		{
			// One sample, one channel, 22050 Hz, not streamed: about 45 microseconds of silence,
			// used wherever no real clip is available.
			_content = AudioClip.Create("missing", 1, 1, 22050, false);
		}

		private void DispatchFileLoadCompleteEvent()
		{
			// Dispatch the load complete event if there are expected to be
			// listeners for it.
			if (_onFileLoadComplete != null)
			{
				_onFileLoadComplete(this);
			}
		}

		private IEnumerator Internal_Load(string uri)
		{
			AudioType audioType = GetAudioType(uri);
			if (CanPlayOnThisPlatform(audioType) == false)
			{
				// Reported without sending any request. The caller still caches and dispatches
				// afterwards.
				HandleFileLoadError("Audio file format \"" + audioType.ToString() + "\" not supported on \"" + Application.platform.ToString() + "\" platform.\n" + uri);
			}
			else
			{
				using (var request = UnityWebRequestMultimedia.GetAudioClip(uri, audioType))
				{
					yield return request.SendWebRequest();

					if (request.HasError())
					{
						HandleFileLoadError(request.GetErrorMessage());
					}
					else
					{
						// The clip must be taken before the using block disposes the request.
						_content = DownloadHandlerAudioClip.GetContent(request);
						if (_content == null)
						{
							HandleFileLoadError("Failed to process file due to null content.\n" + uri);
						}
					}
				}
			}
		}

		#endregion
	}
}
