using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads AssetBundle files and provides the content.
	/// </summary>
	public class AssetBundleFileLoader
		: IDisposable, IFileLoader<AssetBundle>
	{
		#region Data

		// Coroutine target used to run the loading process.
		private readonly MonoBehaviour _coroutineTarget;

		// Holds the content created from the file loaded.
		private AssetBundle _content;

		// Flag indicating whether an error occurred during loading.
		private bool _error;

		// Error message corresponding to a load error.
		private string _errorMessage;

		private event Action<AssetBundleFileLoader> _onFileLoadComplete;

		#endregion

		#region Properties

		/// <summary>
		/// On file load complete event.
		/// </summary>
		public event Action<AssetBundleFileLoader> OnFileLoadComplete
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

		/// <summary>
		/// The parameterless constructor is private so a loader always has a coroutine target; Load
		/// dereferences it without a check.
		/// </summary>
		private AssetBundleFileLoader()
		{
		}

		public AssetBundleFileLoader(MonoBehaviour coroutineTarget)
		{
			_coroutineTarget = coroutineTarget;
		}

		#endregion

		#region Functions (IDisposable)

		/// <summary>
		/// Unloads and releases memory used by the created content.
		/// </summary>
		public void Dispose()
		{
			// Listeners are dropped first, so a load still running when Dispose is called
			// completes without notifying anyone.
			_onFileLoadComplete = null;
			if (_content != null)
			{
				// Passing true also destroys every object already loaded from the bundle, not just
				// the bundle itself.
				_content.Unload(true);
			}
		}

		#endregion

		#region Functions (IFileLoader<AssetBundle>)

		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		public AssetBundle content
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
			// Returns at once. content, error and errorMessage only describe this load after
			// OnFileLoadComplete fires. A second call starts another coroutine that writes to the
			// same fields.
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
			// Resetting here keeps a reused loader from reporting the previous load's error.
			_error = false;
			_errorMessage = null;
			using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(uri))
			{
				yield return request.SendWebRequest();

				if (request.HasError())
				{
					HandleFileLoadError(request.GetErrorMessage());
				}
				else
				{
					// The bundle must be taken while the request is still alive, inside the using
					// block.
					_content = DownloadHandlerAssetBundle.GetContent(request);

					if (_content == null)
					{
						HandleFileLoadError("Failed to process file due to null content.\n" + uri);
					}
				}
			}
			// Raised on both success and failure, after the request is disposed. Listeners must
			// check error.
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
			_content = null;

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
