/*
 * Picks one version entry and one lap out of the unit XML held by the Content base. SetVersion
 * stores three keys and finds a matching version node. SetLapNumber then reuses those stored keys
 * to find the lap's file name, so SetVersion must come first. Selecting a version clears any lap
 * chosen earlier. The getters return "" when no XML is loaded or no version is selected.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform
{
	public class ContentUnit : Content
	{
		/// <summary>
		/// Matched version node, or null when no node matched the keys.
		/// </summary>
		private XmlNode			_version;
		private string			_letterVersion;
		private string			_editionNumber;
		private string			_xType;
		private string			_lapNumber;
		private string			_lapTocXmlFileName;

		private ContentUnit() : base() {}
		public ContentUnit(MonoBehaviour coroutineTarget) : base(coroutineTarget) {}

		/// <summary>
		/// Returns true only when a node matched all three keys. The out flags tell how far the
		/// match got.
		/// </summary>
		public bool SetVersion(string letterVersion, string editionNumber, string xType, out bool letterVersionFound, out bool editionNumberFound, out bool xTypeFound) {
			// Clears the old version and any lap first, so a failed lookup leaves no selection
			// behind.
			ClearVersion();
			_letterVersion = letterVersion;
			_editionNumber = editionNumber;
			_xType = xType;
			_version = GetVersion(_letterVersion, _editionNumber, _xType, out letterVersionFound, out editionNumberFound, out xTypeFound);
			return _version != null;
		}

		/// <summary>
		/// Uses the keys stored by SetVersion. If no version was set, those keys are null, nothing
		/// matches, and this returns false.
		/// </summary>
		public bool SetLapNumber(string lapNumber) {
			ClearLap();
			_lapNumber = lapNumber;
			bool lapNumberFound;
			_lapTocXmlFileName = GetLapTocXmlFileName(_letterVersion, _editionNumber, _xType, _lapNumber, out lapNumberFound);
			return _lapTocXmlFileName != null;
		}

		/// <summary>
		/// Only the node's values are lowercased, so an argument with capitals never matches. Flags
		/// are not reset per node: letterVersionFound is true if any node had the letter version,
		/// even when the matching node lacks the edition.
		/// </summary>
		private XmlNode GetVersion(string letterVersion, string editionNumber, string xType, out bool letterVersionFound, out bool editionNumberFound, out bool xTypeFound) {
			letterVersionFound	= false;
			editionNumberFound	= false;
			xTypeFound			= false;
			if (xml != null)
			{
				XmlNodeList versionNodes = xml.SelectNodes("version");
				foreach (XmlNode node in versionNodes)
				{
					if (node.GetString("letter_version").ToLower() == letterVersion)
					{
						letterVersionFound = true;
						if (node.GetString("edition").ToLower() == editionNumber)
						{
							editionNumberFound = true;
							if (node.GetString("xType").ToLower() == xType)
							{
								xTypeFound = true;
								// The first node matching all three keys wins; later duplicates
								// are ignored.
								return node;
							}
						}
					}
				}
			}
			return null;
		}

		private string GetLapTocXmlFileName(string letterVersion, string editionNumber, string xType, string lapNumber, out bool lapNumberFound) {
			lapNumberFound = false;
			string lapTocXmlFileName = null;
			bool letterVersionFound, editionNumberFound, xTypeFound;
			// Looks the version up again from the keys instead of reading _version.
			XmlNode versionNode = GetVersion(letterVersion, editionNumber, xType, out letterVersionFound, out editionNumberFound, out xTypeFound);
			if (versionNode != null)
			{
				XmlNodeList laps = versionNode.SelectNodes("lap/soa_source");
				foreach (XmlNode lap in laps)
				{
					// uint.Parse throws for a null, non-numeric or out-of-range lapNumber. For
					// example, "3" matches a lap whose number is 3.
					if (lap.GetLapNumber() == uint.Parse(lapNumber, NumberStyles.Any, CultureInfo.InvariantCulture))
					{
						// The lap's own node value is the file name.
						lapTocXmlFileName = lap.GetString(".");
						// An empty name is still returned, but lapNumberFound stays false.
						lapNumberFound = lapTocXmlFileName != "";
						break;
					}
				}
			}
			return lapTocXmlFileName;
		}

		// Overrides
		protected override void Clear() {
			base.Clear();
			ClearVersion();
			ClearLap();
		}

		private void ClearVersion() {
			ClearErrorMessage();
			_version			= null;
			_letterVersion		= null;
			_editionNumber		= null;
			_xType				= null;
			// Clearing the version always clears the lap too, since a lap belongs to a version.
			ClearLap();
		}

		private void ClearLap () {
			ClearErrorMessage();
			_lapNumber			= null;
			_lapTocXmlFileName	= null;
		}

		// Properties
		#region properties
		#region XML
		public XmlNode version { get { return _version; } }
		public string lapTocXmlFileName { get { return _lapTocXmlFileName; } }
		#endregion
		#endregion

		// Methods
		#region methods
		#region XML
		public string GetModelNumber() {
			return xml != null ? xml.GetString("model_number").CleanUp() : "";
		}

		public string GetTargetGradeLevel() {
			// The "@" path reads an attribute of the root rather than a child element.
			return xml != null ? xml.GetString("@target_grade_level").CleanUp() : "";
		}

		public string GetUnitTitle() {
			return xml != null ? xml.GetString("unit_title").CleanUp() : "";
		}

		public string GetSrgCategoryId() {
			// Unlike most getters, this value is returned without CleanUp.
			return xml != null ? xml.GetString("srg/category_id") : "";
		}

		public string GetVersionCopyrightDate() {
			return _version != null ? _version.GetString("copyright_date") : "";
		}

		public string GetVersionSubtitle() {
			return _version != null ? _version.GetString("subtitle").CleanUp() : "";
		}
		#endregion
		#endregion
	}
}
