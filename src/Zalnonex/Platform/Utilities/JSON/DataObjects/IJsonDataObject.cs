namespace Zalnonex.Platform.Utilities.JSON.DataObjects
{
	/// <summary>
	/// A data object read from JSON whose strings arrive URL-escaped.
	/// </summary>
	public interface IJsonDataObject
	{
		void Unescape();
	}
}
