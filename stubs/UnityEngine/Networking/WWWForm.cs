// Stand-in for Unity: WWWForm, the fields of a form POST. Fields keep the order they were added in and are
// sent as application/x-www-form-urlencoded (UTF-8, percent-escaped).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

		public byte[] data
		{
			get
			{
				var body = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in _fields)
				{
					if (body.Length > 0) body.Append('&');
					body.Append(System.Uri.EscapeDataString(pair.Key)).Append('=').Append(System.Uri.EscapeDataString(pair.Value));
				}
				return Encoding.UTF8.GetBytes(body.ToString());
			}
		}
	}
}
