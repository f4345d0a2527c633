// The voice a page, text block or title plays for the table of contents' narrator (XmlNodeExtensions.GetVoice):
// the narrator's own voice, else a narrator-independent voice in the narrator's language (the "_es" of
// "maria_es", the "_es" of "intro_es.mp3"), else one with no language, else any other.
using Xunit;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Tests.Extensions
{
	public class VoiceTests
	{
		[Fact]
		public void ANarratorWithoutAVoiceOfItsOwnGetsTheNarratorIndependentVoiceInItsLanguage()
		{
			var text = XmlNodeExtensions.Create("<TB><voice>intro.mp3</voice><voice>intro_es.mp3</voice></TB>", false);

			Assert.Equal("intro_es.mp3", text.GetVoice("maria_es"));
		}
	}
}
