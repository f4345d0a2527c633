namespace Zalnonex.Platform
{
	/// <summary>
	/// An object driven by the frames of the media it sits on (script commands per frame).
	/// </summary>
	public interface IScriptable
	{
		bool hasScript { get; }

		void PlaybackStarted(long frame);

		void PlaybackStopped(long frame);

		void SetFrame(long frame);
	}
}
