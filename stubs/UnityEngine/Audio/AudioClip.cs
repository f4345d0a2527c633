// Stand-in for Unity: AudioClip, sound as interleaved float samples kept in memory (channels x samples at a
// frequency). Clips come from AudioClip.Create and from DownloadHandlerAudioClip (decoded by AudioDecoder).
// GetData/SetData read and write the real buffer, wrapping around at the end of the clip.
// Nothing is ever played aloud: AudioSource only keeps time.
namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14 }

	public sealed class AudioClip : Object
	{
		int _samples, _channels, _frequency;
		float[] _data;

		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency, _data = new float[lengthSamples * channels] };
		}

		internal static AudioClip FromDecoded(string name, DecodedAudio audio)
			=> new AudioClip { name = name, _samples = audio.samples.Length / audio.channels, _channels = audio.channels, _frequency = audio.frequency, _data = audio.samples };

		public int samples => _samples;
		public int channels => _channels;
		public int frequency => _frequency;
		public float length => (float)_samples / _frequency;

		public bool GetData(float[] data, int offsetSamples)
		{
			if (_data == null || _data.Length == 0) return false;
			int start = offsetSamples * _channels;
			for (int i = 0; i < data.Length; i++) data[i] = _data[(start + i) % _data.Length];
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (_data == null || _data.Length == 0) return false;
			int start = offsetSamples * _channels;
			for (int i = 0; i < data.Length; i++) _data[(start + i) % _data.Length] = data[i];
			return true;
		}

		// The samples stay in memory (there is no audio device to free them from): true, as a successful unload.
		public bool UnloadAudioData() => true;

		internal override void DestroyNow()
		{
			base.DestroyNow();
			_data = null;
		}
	}
}
