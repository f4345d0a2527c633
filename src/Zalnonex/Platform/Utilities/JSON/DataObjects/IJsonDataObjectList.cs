namespace Zalnonex.Platform.Utilities.JSON.DataObjects
{
	/// <summary>
	/// A JSON object holding a list of data objects; Unescape unescapes each of them.
	/// </summary>
	public interface IJsonDataObjectList
	{
		void Unescape();
	}
}
