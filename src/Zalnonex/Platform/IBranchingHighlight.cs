namespace Zalnonex.Platform
{
	/// <summary>
	/// An object that shows which branch of a page is selected.
	/// </summary>
	public interface IBranchingHighlight
	{
		void HighlightBranch(int branchNumber, bool respondingToControl);

		void UnhighlightAllBranches();
	}
}
