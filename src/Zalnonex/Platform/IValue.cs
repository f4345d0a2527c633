namespace Zalnonex.Platform
{
	/// <summary>
	/// Marks a class whose public string constants are the allowed values of an XML attribute (see <see cref="DropdownValues{T}"/>).
	/// </summary>
	public interface IValue
	{
	}
}
