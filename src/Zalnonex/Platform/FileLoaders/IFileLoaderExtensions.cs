using UnityEngine;
using UnityEngine.Networking;

namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Helpers that turn a UnityWebRequest result into a yes/no error and a readable message for
	/// the loaders.
	/// </summary>
	public static class IFileLoaderExtensions
	{
		/// <summary>
		/// Determines whether a Unity web request resulted in an error.
		/// </summary>
		/// <returns><c>true</c> if an error is indicated by the request's result; otherwise, <c>false</c>.</returns>
		/// <param name="instance">The Unity web request instance to check for errors.</param>
		public static bool HasError(this UnityWebRequest instance)
		{
			bool hasError = false;
			if (instance != null)
			{
				// Success and InProgress are not listed, so they count as no error.
				switch (instance.result)
				{
					case UnityWebRequest.Result.ConnectionError:
					case UnityWebRequest.Result.DataProcessingError:
					case UnityWebRequest.Result.ProtocolError:
					hasError = true;
					break;
				}
			}
			else
			{
				// A null request counts as an error, so callers never go on to read from it.
				hasError = true;
			}

			return hasError;
		}

		/// <summary>
		/// Get the error message indicated by a Unity webr equest.
		/// </summary>
		/// <returns>The error message.</returns>
		/// <param name="instance">The Unity web request instance to get the error message from.</param>
		public static string GetErrorMessage(this UnityWebRequest instance)
		{
			string message = "";
			if (instance != null)
			{
				switch (instance.result)
				{
					case UnityWebRequest.Result.ConnectionError:
					message += "Failed to download file due to a connection error.";
					break;

					case UnityWebRequest.Result.DataProcessingError:
					message += "Failed to download file due to a data procssing error.";
					break;

					case UnityWebRequest.Result.ProtocolError:
					message += "Failed to download file due to a protocol error.";
					break;
				}
				// The sections are the result text, response code, Unity's error string and the
				// uri, separated by blank lines. For a result not listed above, the first section
				// is empty.
				message += "\n\n";
				message += "Response code: " + instance.responseCode.ToString();
				message += "\n\n";
				message += instance.error;
				message += "\n\n";
				// A null uri leaves the last section empty instead of throwing.
				message += instance.uri?.ToString();
			}
			else
			{
				message += "Web request null";
			}
			return message;
		}
	}
}
