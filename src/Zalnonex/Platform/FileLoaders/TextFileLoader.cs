using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads text files and provides the content.
	/// </summary>
	public class TextFileLoader
		: IDisposable, IFileLoader<string>
	{
		#region Data

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		// Holds the content created from the file loaded.
		private String _content;

		// Flag indicating whether an error occurred during loading.
		private bool _error;

		// Error message corresponding to a load error.
		private string _errorMessage;

		private event Action<TextFileLoader> _onFileLoadComplete;

		#endregion

		#region Properties

		/// <summary>
		/// On file load complete event.
		/// </summary>
		public event Action<TextFileLoader> OnFileLoadComplete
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

		private TextFileLoader()
		{
		}

		public TextFileLoader(MonoBehaviour coroutineTarget)
		{
			_coroutineTarget = coroutineTarget;
		}

		#endregion

		#region Functions (IDisposable)

		/// <summary>
		/// Destroys the content created from the load.
		/// </summary>
		public void Dispose()
		{
			// Only listeners are released; a string holds nothing to destroy.
			_onFileLoadComplete = null;
		}

		#endregion

		#region Functions (IFileLoader<String>)

		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		public String content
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
			// Returns at once. content is only meaningful after OnFileLoadComplete fires.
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
			// Resetting keeps a reused loader from reporting the previous error.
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
					// The text must be read before the using block disposes the request.
					_content = request.downloadHandler.text;

					if (_content == null)
					{
						HandleFileLoadError("Failed to process file due to null content.\n" + uri);
					}
				}
			}
			// Raised on both success and failure; listeners must check error.
			DispatchFileLoadCompleteEvent();
		}

		/// <summary>
		/// Handles the process of reporting a loading error.
		/// </summary>
		/// <param name="message">The error message.</param>
		private void HandleFileLoadError(string message)
		{
			// On failure content becomes an empty string, never null, so error is the only
			// reliable failure signal.
			Debug.LogError(message);

			// Reset content as it isn't valid due to the load error.
			_content = "";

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
