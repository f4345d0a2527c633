// Stand-in for Unity: TextAsset, a text file shipped with the program (see Resources). text is the file read
// as UTF-8.
namespace UnityEngine
{
	public sealed class TextAsset : Object
	{
		readonly string _text;

		internal TextAsset(string name, string text)
		{
			this.name = name;
			_text = text;
		}

		public string text => _text;
	}
}
