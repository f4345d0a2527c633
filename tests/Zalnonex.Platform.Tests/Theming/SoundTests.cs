// A theme sound effect (the button click) is read from the course theme's sounds folder (an .mp3 name is fetched as
// ogg/<name>.mp3.ogg) and played on an AudioSource of the caller for the clip's length, frame by frame.
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Tests.ThemingTests
{
	public class SoundTests
	{
		// A mono 16-bit WAV of the given length in seconds (the stand-in decodes by the data's signature).
		static byte[] Wav(float seconds)
		{
			// At 8000 samples per second, 0.5 s is 4000 samples, which is 8000 data bytes.
			int rate = 8000, samples = (int)(rate * seconds);
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			// 36 counts the header bytes after the size field: "WAVE", the 24-byte fmt chunk and
			// the 8-byte data chunk header. For 0.5 s the size field is 36 + 8000 = 8036.
			writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples * 2); writer.Write("WAVEfmt ".ToCharArray());
			// fmt chunk of size 16 with format 1 (PCM), 1 channel, the rate, and bytes per second
			// = rate * 2 for mono 16-bit.
			writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2);
			writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(samples * 2);
			// The samples are all zero, which is silence.
			writer.Write(new byte[samples * 2]);
			return stream.ToArray();
		}

		[Fact]
		public void TheButtonClickPlaysFromTheCoursesThemeForTheClipsLength()
		{
			using var course = new ThemingTestCourse("modern_v2");
			string file = Path.Combine(course.path, "themes/modern_v2/sounds/ogg/click.mp3.ogg");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, Wav(0.5f));
			XmlNode theme = XmlNodeExtensions.Create("<theme><template_component><audio><default_button_click>click.mp3</default_button_click></audio></template_component></theme>");
			// soundOn is static, so this setting carries into later tests.
			Sound.soundOn = true;
			bool complete = false, played = false;
			Sound.PlaySoundEffect(course.coroutineTarget, Sound.SoundEffectType.ButtonClick, theme, sound => complete = true);
			float start = Time.time;
			Host.RunUntil(() =>
			{
				AudioSource source = course.coroutineTarget.GetComponent<AudioSource>();
				// Latched with |= because the source stops before completion is seen. The 0.4
				// bound sits below the clip's 0.5 s.
				played |= source != null && source.isPlaying && source.clip.length > 0.4f;
				return complete;
			}, 5);
			Assert.True(played);
			// Completion must come no sooner than the clip's 0.5 s and within 1 s.
			Assert.InRange(Time.time - start, 0.5f, 1f);
		}
	}
}
