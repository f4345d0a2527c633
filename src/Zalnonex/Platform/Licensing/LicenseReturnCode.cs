// The licence algorithm is not in this code: see License.
namespace Zalnonex.Platform.Licensing
{
	/// <summary>
	/// The result of a licence check. A failure's number is the position of its message among the theme's
	/// errors/security/error_msg nodes (counted from 1).
	/// </summary>
	public enum LicenseReturnCode
	{
		VALID = 0,
		MISSING_PASSCODE = 1,
		INVALID_PASSCODE = 2
	}
}
