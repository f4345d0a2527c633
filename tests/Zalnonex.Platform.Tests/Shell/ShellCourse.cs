// The small course the shell tests run (the sample course in stubs/Lms/course grows with a page of every type): unit
// demo aa edition 1 LAP 1, two segments (an objective and a skill, one content page each), a tutorial, a glossary.
using System.IO;

namespace Zalnonex.Platform.Tests.Shell
{
	/// <summary>
	/// The unit file names the LAP table of contents, which names the two SOA files, one segment
	/// each.
	/// </summary>
	static class ShellCourse
	{
		public static MainRun Make()
		{
			// sampleCourse false keeps the sample course out, so only the files below are read.
			var run = new MainRun(sampleCourse: false);
			string xmls = run.course + "xmls/";
			File.WriteAllText(xmls + "demo.xml", "<unit_toc><unit_title>Lockout and Tagout</unit_title><srg><category_id/></srg><version><letter_version>aa</letter_version>"
				+ "<edition>1</edition><subtitle>Controlling hazardous energy</subtitle><copyright_date>2024</copyright_date>"
				+ "<lap><soa_source>demoaalap1toc.xml</soa_source></lap></version></unit_toc>");
			File.WriteAllText(xmls + "demoaalap1toc.xml", "<lap_toc><lap_title>Lockout and Tagout</lap_title><lap_content>"
				+ "<segment><soa_source>demoaalap1obj1.xml</soa_source></segment><segment><soa_source>demoaalap1skill1.xml</soa_source></segment></lap_content></lap_toc>");
			File.WriteAllText(xmls + "demoaalap1obj1.xml", "<soa><header><type>objective</type><title>Hazardous Energy</title></header>"
				+ "<page><title>Sources of energy</title><TB><text>Machines store energy.</text></TB></page></soa>");
			// KeyboardCursorAndSoundTests overwrites this file with a voiced version of the same
			// SOA.
			File.WriteAllText(xmls + "demoaalap1skill1.xml", "<soa><header><type>skill</type><title>Applying Locks and Tags</title></header>"
				+ "<page><title>Your own lock</title><TB><text>Each worker puts a personal lock on every isolation point.</text></TB></page></soa>");
			File.WriteAllText(xmls + "tutorial.xml", "<soa><header><title>Using the Course</title></header><page><title>Moving around</title><TB><text>Use the arrows.</text></TB></page></soa>");
			// The "lockout" entry is the definition CourseLoadingTests reads.
			File.WriteAllText(xmls + "glossary.xml", "<glossary><entry><term>lockout</term><definition><classid>GEN</classid><text>Putting a lock on an energy-isolating device.</text></definition></entry></glossary>");
			return run;
		}
	}
}
