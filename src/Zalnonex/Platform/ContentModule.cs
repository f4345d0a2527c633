/*
 * Reads module data from the XML loaded by Content using XPath; each getter returns 0, an empty
 * string or null while xml is null, as before loading finishes or after an error.
 */
using Zalnonex.Platform.Extensions;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform {
	public class ContentModule : Content {
		private ContentModule() {}

		public ContentModule(MonoBehaviour coroutineTarget) : base(coroutineTarget) {}

		public float GetEstimatedTimeToComplete() {
			return xml == null ? 0f : xml.GetFloat("estimated_time_to_complete");
		}
		public string GetModuleTitle() {
			return xml == null ? "" : xml.GetString("lap_title").CleanUp(false);
		}
		public int GetSoaCount() {
			return xml == null ? 0 : xml.SelectNodes("lap_content/segment/soa_source").Count;
		}
		public string GetSoaFileName(int segmentNumber, int soaNumberWithinSegment) {
			// Without parentheses, segment[n] counts segments within each lap_content parent;
			// XPath positions start at 1.
			return xml == null ? "" : xml.GetString("lap_content/segment[" + segmentNumber + "]/soa_source[" + soaNumberWithinSegment + "]");
		}
		public XmlNodeList GetSegments() {
			return xml == null ? null : xml.SelectNodes("lap_content/segment");
		}
		public XmlNode GetSegment(int segmentNumber) {
			// GetSegment(1) is the first segment; zero or an out-of-range number gives null.
			return xml == null ? null : xml.SelectSingleNode("(lap_content/segment)[" + segmentNumber + "]");
		}
		public XmlNodeList GetSoas() {
			return xml == null ? null : xml.SelectNodes("lap_content/segment/soa_source");
		}
		public XmlNodeList GetSoasInSegment(int segmentNumber) {
			return xml == null ? null : xml.SelectNodes("(lap_content/segment)[" + segmentNumber + "]/soa_source");
		}
		public XmlNode GetFirstSoaInSegment(int segmentNumber) {
			return xml == null ? null : xml.SelectSingleNode("(lap_content/segment)[" + segmentNumber + "]/soa_source[1]");
		}
		public XmlNode GetLastSoaInSegment(int segmentNumber) {
			return xml == null ? null : xml.SelectSingleNode("(lap_content/segment)[" + segmentNumber + "]/soa_source[last()]");
		}
		public XmlNode GetSoa(int soaNumber) {
			// Numbers SOAs across all segments in document order: with two SOAs in segment 1 and
			// three in segment 2, GetSoa(3) is the first SOA of segment 2.
			return xml == null ? null : xml.SelectSingleNode("(lap_content/segment/soa_source)[" + soaNumber + "]");
		}
	}
}
