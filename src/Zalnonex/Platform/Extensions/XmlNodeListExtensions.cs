/*
 * Sorts the nodes of an XmlNodeList by the string GetString reads from each node through an XPath.
 * Sort turns the flags into one of four StringX comparers and a direction factor, copies the list
 * with ToArray and insertion-sorts the array. It then serializes the nodes into a wrapper document
 * and parses that back, so the returned nodes belong to a new document.
 */
#region Using Directives

using Zalnonex.Platform.Extensions.Internal;
using Zalnonex.Platform.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static Zalnonex.Platform.Extensions.XmlNodeListExtensions;

using UnityEngine;
using UnityEngine.SceneManagement;

#endregion

namespace Zalnonex.Platform.Extensions
{
	public static class XmlNodeListExtensions
	{
		#region | Types |

		/// <summary>
		/// Flags combine; Default sorts ascending, case-sensitive and alphabetical.
		/// </summary>
		public enum XmlNodeListSortType
		{
			Default = 0,
			CaseInsensitive = 1 << 0,
			Descending = 1 << 1,
			Numeric = 1 << 2,
		}

		#endregion

		#region | Extension Methods |

			#region public: Sort()

			public static XmlNodeList Sort(this XmlNodeList instance, string xPath, XmlNodeListSortType sortType = XmlNodeListSortType.Default)
			{
				instance.ThrowIfNull(nameof(instance));
				xPath.ThrowIfNull(nameof(xPath));

				var caseInsensitive = (sortType & XmlNodeListSortType.CaseInsensitive) != 0;
				var descending = (sortType & XmlNodeListSortType.Descending) != 0;
				var numeric = (sortType & XmlNodeListSortType.Numeric) != 0;

				// Ascending shifts an earlier node only when Compare returns exactly 1, and
				// descending only when it returns exactly -1.
				var resultSortFactor = descending ? -1 : 1; 
				IComparer<string> sorter;

				if (numeric)
				{
					if (caseInsensitive)
					{
						sorter = new StringX.NumericSorterCaseInsensitive();
					}
					else
					{
						sorter = new StringX.NumericSorter();
					}
				}
				else
				{
					if (caseInsensitive)
					{
						sorter = new StringX.AlphabeticSorterCaseInsensitive();
					}
					else
					{
						sorter = new StringX.AlphabeticSorter();
					}
				}

				XmlNode[] nodes = instance.ToArray();

				for (int i = 1; i < nodes.Length; i++)
				{
					XmlNode selected = nodes[i];
					string selectedString = selected.GetString(xPath);
					int j;
					// Ties stop the scan, so equal keys keep their input order.
					for (j = i - 1; j >= 0; j--)
					{
						var sortResult = sorter.Compare(nodes[j].GetString(xPath), selectedString);
						if (sortResult != resultSortFactor)
							break;
						nodes[j + 1] = nodes[j];
					}
					nodes[j + 1] = selected;
				}

				// Rebuilding through markup gives a list in the new order, as an XmlNodeList
				// cannot be reordered in place.
				string resultText = "<xml>";

				for (int j = 0; j < nodes.Length; j++)
				{
					resultText += nodes[j].OuterXml;
				}

				resultText += "</xml>";

				XmlDocument resultXmlDocument = new XmlDocument();
				resultXmlDocument.LoadXml(resultText);
				// Takes each child element of the wrapper root, in sorted order.
				return resultXmlDocument.SelectNodes("xml/*");
			}

			#endregion

		#endregion

		#region | Private Methods |

		/// <summary>
		/// Sized from Count and filled by enumeration, casting each item to XmlNode.
		/// </summary>
		private static XmlNode[] ToArray(this XmlNodeList instance)
		{
			XmlNode[] result = new XmlNode[instance.Count];
			int i = 0;
			foreach (var node in instance)
			{
				result[i++] = (XmlNode)node;
			} 
			return result;
		}

		#endregion
	}
}
