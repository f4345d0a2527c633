using System;
using System.Reflection;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Utilities.JSON.DataObjects
{
	[Serializable]
	public class BaseJsonDataObject : IJsonDataObject
	{
		/// <summary>
		/// Unescapes the public string fields of this object (not those of objects it holds).
		/// </summary>
		public void Unescape()
		{
			foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.FieldType == typeof(string) && field.GetValue(this) != null)
				{
					field.SetValue(this, ((string)field.GetValue(this)).Unescape());
				}
			}
		}
	}
}
