using System;
using System.Collections.Generic;
using System.Text.Json;
using Zalnonex.Platform.Utilities.JSON.DataObjects;
using UnityEngine;

namespace Zalnonex.Platform.Utilities.JSON
{
	/// <summary>
	/// Reads JSON into plain data objects (public fields, as Unity's JsonUtility does); null when the text is not such JSON.
	/// </summary>
	public static class JsonUtilities
	{
		private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>
		/// An object of type T from a JSON object; its strings are unescaped when it is a data object or a list of them.
		/// </summary>
		public static T ParseJson<T>(this string instance) where T : class
		{
			T result = Deserialize<T>(instance);
			if (result is IJsonDataObjectList)
			{
				((IJsonDataObjectList)result).Unescape();
			}
			else if (result is IJsonDataObject)
			{
				((IJsonDataObject)result).Unescape();
			}
			return result;
		}

		/// <summary>
		/// The items of a top-level JSON array, as they are (not unescaped).
		/// </summary>
		public static List<T> ParseJsonArray<T>(this string instance)
		{
			return Deserialize<List<T>>(instance);
		}

		private static T Deserialize<T>(string json) where T : class
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				return JsonSerializer.Deserialize<T>(json, _options);
			}
			catch (JsonException e)
			{
				Debug.LogError("JSON: " + e.Message);
				return null;
			}
		}
	}
}
