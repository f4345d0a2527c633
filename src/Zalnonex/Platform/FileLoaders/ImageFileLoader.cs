using System;
using System.Collections;

using UnityEngine;

using Zalnonex.Platform.Caching;
using Zalnonex.Platform.Extensions;
using UnityEngine.Networking;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads image files and provides the content.
	/// </summary>
	public class ImageFileLoader
		: IDisposable, IFileLoader<Texture2D>
	{
		#region Data

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		// Flag indicating if caching is allowed.
		private readonly bool _allowCache;

		// Holds the content created from the file loaded.
		private Texture2D _content;

		// Flag indicating whether an error occurred during loading.
		private bool _error;

		// Error message corresponding to a load error.
		private string _errorMessage;

		private event Action<ImageFileLoader> _onFileLoadComplete;

		#endregion

		#region Properties

		/// <summary>
		/// On file load complete event.
		/// </summary>
		public event Action<ImageFileLoader> OnFileLoadComplete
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

		private ImageFileLoader()
		{
		}

		/// <summary>
		/// Caching is off unless the two-argument constructor asks for it.
		/// </summary>
		public ImageFileLoader(MonoBehaviour coroutineTarget)
			: this(coroutineTarget, false)
		{
		}

		public ImageFileLoader(MonoBehaviour coroutineTarget, bool allowCache)
		{
			_coroutineTarget = coroutineTarget;
			_allowCache = allowCache;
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
		public void Dispose()
		{
			_onFileLoadComplete = null;
			UnityEngine.Object.Destroy(_content);
		}

		#endregion

		#region Functions (IFileLoader<Texture2D>)

		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		public Texture2D content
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

		//============================== Private Functions ===============================//

		/// <summary>
		/// Coroutine to download content from Uri.
		/// </summary>
		/// <param name="uri">Uri to download content from.</param>
		private IEnumerator LoadCoroutine(string uri)
		{
			// A cache hit never yields. Because StartCoroutine runs up to the first yield
			// synchronously, the event fires before Load returns, so subscribe first.
			if (Texture2DCache.IsCached(uri))
			{
				_error = false;
				_errorMessage = null;

				// Get content from cache instead of creating it.
				_content = Texture2DCache.GetCachedContent(uri);
			}
			else
			{
				_error = false;
				_errorMessage = null;
				using (UnityWebRequest request = UnityWebRequest.Get(uri))

				{
					yield return request.SendWebRequest();

					if (request.HasError())
					{
						HandleFileLoadError(request.GetErrorMessage());
					}
					else
					{
						// The 2x2 size is only a placeholder. LoadImage replaces the size and
						// format with those of the decoded image; mipmaps are requested.
						_content = new Texture2D(2, 2, TextureFormat.RGBA32, true);
						// LoadImage returns false when the bytes cannot be decoded as an image.
						if (!_content.LoadImage(request.downloadHandler.data))
						{
							HandleFileLoadError("Failed to load image\n" + uri);
						}

						else if (_content == null)
						{
							HandleFileLoadError("Failed to process file due to null content.\n" + uri);
						}
					}

					// This also runs after an error, on the error texture created by
					// HandleFileLoadError, so _content is not null here.
					_content.wrapMode = TextureWrapMode.Clamp;

					// This is reached on the error path too, so ShouldBeCached also decides for
					// the error texture.
					if (_allowCache && Texture2DCache.ShouldBeCached(uri, _content))
					{
						Texture2DCache.CacheContent(uri, _content);
					}
				}
			}
			DispatchFileLoadCompleteEvent();
		}

		/// <summary>
		/// Handles the process of reporting a loading error.
		/// </summary>
		/// <param name="message">The error message.</param>
		private void HandleFileLoadError(string message)
		{
			Debug.LogError(message);

			// Reset content as it isn't valid due to the load error.
			_content = new Texture2D(800, 600);
			// After a failure content is an 800x600 texture carrying the message, never null.
			// Callers must check error to tell it apart.
			_content.MakeError(message);

			// Set error flag and message.
			_error = true;
			_errorMessage = message;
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
		#endregion
	}
}
