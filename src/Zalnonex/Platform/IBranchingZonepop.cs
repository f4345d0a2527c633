namespace Zalnonex.Platform
{
	/// <summary>
	/// An object that shows the throbbers of the zones that open zonepop branches.
	/// </summary>
	public interface IBranchingZonepop
	{
		void ShowZonePopThrobber(int branchNumber);

		void HideAllZonepopThrobbers();

		void ShowAllZonepopThrobbers(bool allowRandomNavigation);
	}
}
