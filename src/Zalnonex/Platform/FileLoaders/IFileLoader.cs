namespace Zalnonex.Platform.FileLoaders
{
	/// <summary>
	/// Loads a file and provides the content created from it.
	/// </summary>
	public interface IFileLoader<T>
	{
		/// <summary>
		/// Holds the content created from the file loaded.
		/// </summary>
		T content { get; }

		/// <summary>
		/// Flag indicating whether an error occurred during loading.
		/// </summary>
		bool error { get; }

		/// <summary>
		/// Error message corresponding to a load error.
		/// </summary>
		string errorMessage { get; }

		/// <summary>
		/// Load content from file specified by uri.
		/// </summary>
		void Load(string uri);
	}
}
