namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// Media that plays over time (video).
	/// </summary>
	public interface IPlayable
	{
		bool autoStart { get; }

		void Play();

		void Stop();
	}
}
