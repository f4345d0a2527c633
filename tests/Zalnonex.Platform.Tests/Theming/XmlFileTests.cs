// XmlFile loads a course file by name from Location.xmlsPath and hands on its document element; a missing file or
// broken XML reaches OnError with a message that starts with XML_ERROR_MESSAGE_HEADER (Main's log hook looks for it).
using UnityEngine;
using Xunit;

namespace Zalnonex.Platform.Tests.ThemingTests
{
	/// <summary>
	/// Each test makes its own ThemingTestCourse in a using, so its temporary folder is deleted
	/// when the test ends.
	/// </summary>
	public class XmlFileTests
	{
		[Fact]
		public void LoadsAFileByNameFromTheCoursesXmlsFolder()
		{
			using var course = new ThemingTestCourse();
			course.Write("xmls/demo.xml", "<unit_toc><unit_title>Demo</unit_title></unit_toc>");
			var xmlFile = new XmlFile(course.coroutineTarget);
			XmlFile completed = null;
			// OnComplete hands over the XmlFile itself. Its xml is the document element, not the
			// XmlDocument, so LocalName is the root tag.
			xmlFile.OnComplete += target => completed = target;
			xmlFile.Load("demo.xml");
			Host.RunUntil(() => completed != null, 5);
			Assert.Equal("unit_toc", completed.xml.LocalName);
			Assert.Equal("Demo", completed.xml.SelectSingleNode("unit_title").InnerText);
		}

		[Theory]
		[InlineData("missing.xml", null)]
		[InlineData("broken.xml", "<soa><header></soa>")]
		public void AMissingFileOrBrokenXmlIsReportedThroughOnError(string name, string text)
		{
			using var course = new ThemingTestCourse();
			// A null text writes no file, which gives the missing-file case. The other case writes
			// XML whose header element is never closed.
			if (text != null)
			{
				course.Write("xmls/" + name, text);
			}
			var xmlFile = new XmlFile(course.coroutineTarget);
			bool completed = false;
			XmlFile failed = null;
			xmlFile.OnComplete += target => completed = true;
			xmlFile.OnError += target => failed = target;
			xmlFile.Load(name);
			Host.RunUntil(() => failed != null, 5);
			Assert.False(completed);
			// On error, xml stays null, OnComplete never fires, and the message carries the header
			// prefix.
			Assert.Null(failed.xml);
			Assert.StartsWith(XmlFile.XML_ERROR_MESSAGE_HEADER, failed.errorMessage);
		}

		[Fact]
		public void AnErrorNobodyHandlesIsLoggedAsAnExceptionWithTheHeader()
		{
			using var course = new ThemingTestCourse();
			string condition = null;
			Application.logMessageReceived += (text, stackTrace, type) =>
			{
				// Keeps only exception-level messages, so other logging in the load does not
				// satisfy the wait.
				if (type == LogType.Exception) condition = text;
			};
			// With no OnError handler attached, the failure has to surface as a logged exception
			// that contains the header.
			new XmlFile(course.coroutineTarget).Load("missing.xml");
			Host.RunUntil(() => condition != null, 5);
			Assert.Contains(XmlFile.XML_ERROR_MESSAGE_HEADER, condition);
		}
	}
}
