namespace Zalnonex.Platform
{
	/// <summary>
	/// An object that leads to a branch and shows when that branch has been visited.
	/// </summary>
	public interface IBranchingVisitable
	{
		int branchNumber { get; }

		void MarkAsVisited();
	}
}
