// Stand-in for Unity's audio import: turns the bytes of a sound file into interleaved float samples for an
// AudioClip. WAV (PCM 8/16/24/32-bit and 32-bit float) is read here; Ogg Vorbis hands on to the NuGet package
// NVorbis and MP3 to NLayer. The kind is taken from the data's signature, MP3 when the caller says MPEG or
// the data starts like one. Thread-safe: creates no engine objects (the caller makes the AudioClip).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	internal sealed class DecodedAudio
	{
		public float[] samples;
		public int channels, frequency;
		public string error;
	}

	internal static class AudioDecoder
	{
		public static DecodedAudio Decode(byte[] data, AudioType type)
		{
			try
			{
				if (Starts(data, "RIFF") && data.Length >= 12 && Encoding.ASCII.GetString(data, 8, 4) == "WAVE") return Wav(data);
				if (Starts(data, "OggS")) return Vorbis(data);
				if (type == AudioType.MPEG || Starts(data, "ID3") || (data.Length > 1 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0)) return Mpeg(data);
				return Fail("unknown audio format");
			}
			catch (Exception e) { return Fail(e.Message); }
		}

		static bool Starts(byte[] data, string magic)
		{
			if (data.Length < magic.Length) return false;
			for (int i = 0; i < magic.Length; i++) if (data[i] != magic[i]) return false;
			return true;
		}

		static DecodedAudio Fail(string why) => new DecodedAudio { error = why };

		static DecodedAudio Wav(byte[] data)
		{
			int format = 0, channels = 0, frequency = 0, bits = 0;
			for (int p = 12; p + 8 <= data.Length;)
			{
				string id = Encoding.ASCII.GetString(data, p, 4);
				int size = BitConverter.ToInt32(data, p + 4);
				int body = p + 8;
				if (id == "fmt ")
				{
					format = BitConverter.ToUInt16(data, body);
					channels = BitConverter.ToUInt16(data, body + 2);
					frequency = BitConverter.ToInt32(data, body + 4);
					bits = BitConverter.ToUInt16(data, body + 14);
					if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(data, body + 24);
				}
				else if (id == "data")
				{
					if (channels <= 0 || frequency <= 0 || (format != 1 && !(format == 3 && bits == 32)) || bits % 8 != 0 || bits == 0 || bits > 32)
						return Fail("unsupported WAV format " + format + " (" + bits + " bits)");
					int bytes = bits / 8;
					int count = Math.Min(size, data.Length - body) / bytes;
					count -= count % channels;
					var samples = new float[count];
					for (int i = 0; i < count; i++)
					{
						int s = body + i * bytes;
						samples[i] = format == 3 ? BitConverter.ToSingle(data, s)
							: bytes == 1 ? (data[s] - 128) / 128f
							: bytes == 2 ? BitConverter.ToInt16(data, s) / 32768f
							: bytes == 3 ? ((data[s] | data[s + 1] << 8 | (sbyte)data[s + 2] << 16) / 8388608f)
							: BitConverter.ToInt32(data, s) / 2147483648f;
					}
					return new DecodedAudio { samples = samples, channels = channels, frequency = frequency };
				}
				p = body + size + (size & 1);
			}
			return Fail("WAV file without fmt and data chunks");
		}

		static DecodedAudio Vorbis(byte[] data)
		{
			using var reader = new NVorbis.VorbisReader(new MemoryStream(data), true);
			return ReadAll(reader.Channels, reader.SampleRate, reader.ReadSamples);
		}

		static DecodedAudio Mpeg(byte[] data)
		{
			using var reader = new NLayer.MpegFile(new MemoryStream(data));
			return ReadAll(reader.Channels, reader.SampleRate, reader.ReadSamples);
		}

		static DecodedAudio ReadAll(int channels, int frequency, Func<float[], int, int, int> read)
		{
			var all = new List<float>();
			var buffer = new float[16384 * Math.Max(1, channels)];
			for (int n; (n = read(buffer, 0, buffer.Length)) > 0;) all.AddRange(new ArraySegment<float>(buffer, 0, n));
			if (channels <= 0 || frequency <= 0 || all.Count < channels) return Fail("no audio frames");
			all.RemoveRange(all.Count - all.Count % channels, all.Count % channels);
			return new DecodedAudio { samples = all.ToArray(), channels = channels, frequency = frequency };
		}
	}
}
