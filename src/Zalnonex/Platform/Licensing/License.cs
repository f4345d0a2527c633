// The licence algorithm is not in this code. CheckCode refuses every passcode and IsExempt is always false:
// nothing (no key, setting, date, option or hook) passes the check.
using System;

namespace Zalnonex.Platform.Licensing
{
	public static class License
	{
		//-------------------------
		public static LicenseReturnCode CheckCode(DateTime utcNow, string applicationPath, string unitName, string passcode)
		{
			if (string.IsNullOrEmpty(passcode))
			{
				return LicenseReturnCode.MISSING_PASSCODE;
			}
			return LicenseReturnCode.INVALID_PASSCODE;
		}
		//-------------------------
		public static bool IsExempt(string path, string passcode)
		{
			return false;
		}
	}
}
