using System;
using UnityEngine;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Mobile
{
	public class MobilePlatformStartScreen : TopLevelScreenBase, ILocationProvider
	{
		#region Fields

		private static bool _restarting = false;

		private static BookmarkUtilities.Bookmark _jumpLocation = null;

		private string _courseId;

		private string _contentId;

		private string _userName;

		private string _selectedUnitName;

		private string _selectedLetterVersion;

		private string _selectedEditionNumber;

		private string _selectedXtype;

		private string _selectedLapNumber;

		private string _selectedThemeName;

		private string _jumpSoaNumber;

		private string _jumpPageNumber;

		private string _jumpBranchNumber;

		private string _jumpBranchPartNumber;

		private string _contentUrl;

		private string _passcode;

		#endregion Fields

		#region Events

		private event Action<MobilePlatformStartScreen> _onLapSelected;
		public event Action<MobilePlatformStartScreen> OnLapSelected
		{
			add
			{
				_onLapSelected += value;
			}
			remove
			{
				_onLapSelected -= value;
			}
		}

		#endregion Events

		#region Properties

		public static bool restarting
		{
			set
			{
				_restarting = value;
			}
		}

		public static BookmarkUtilities.Bookmark jumpLocation
		{
			set
			{
				_jumpLocation = value;
			}
		}

		public string courseId { get { return _courseId; } }

		public string contentId { get { return _contentId; } }

		public string userName { get { return _userName; } }

		public string selectedUnitName { get { return _selectedUnitName; } }

		public string selectedLetterVersion { get { return _selectedLetterVersion; } }

		public string selectedEditionNumber { get { return _selectedEditionNumber; } }

		public string selectedXtype { get { return _selectedXtype; } }

		public string selectedLapNumber { get { return _selectedLapNumber; } }

		public string selectedThemeName { get { return _selectedThemeName; } }

		public string jumpSoaNumber { get { return _jumpSoaNumber; } }

		public string jumpPageNumber { get { return _jumpPageNumber; } }

		public string jumpBranchNumber { get { return _jumpBranchNumber; } }

		public string jumpBranchPartNumber { get { return _jumpBranchPartNumber; } }

		public string contentUrl { get { return _contentUrl; } }

		public string passcode { get { return _passcode; } }

		#endregion Properties
	}
}
