using System;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// A page layout group that arranges the page's panels over several frames and reports when it is done.
	/// </summary>
	public interface IPageLayoutGroup
	{
		event Action<IPageLayoutGroup> OnLayoutComplete;

		void ResetLayout();

		bool layoutComplete { get; }
	}
}
