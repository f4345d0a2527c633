using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Controls;

namespace Zalnonex.Platform
{
	/// <summary>
	/// An object that holds the controls that open the branches of a page.
	/// </summary>
	public interface IBranchingControls
	{
		bool HasControlForBranch(int branchNumber);

		Rect ControlRectBranch(int branchNumber);

		List<Control> ControlsForBranch(int branchNumber);
	}
}
