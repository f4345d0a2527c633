// Stand-in for Unity: DownloadHandlerAudioClip and UnityWebRequestMultimedia.GetAudioClip. The downloaded
// bytes are decoded for real in the background (AudioDecoder: WAV, Ogg Vorbis, MP3) into an AudioClip named
// after the file; data that does not decode makes the request a DataProcessingError and audioClip null.
using System.IO;

namespace UnityEngine.Networking
{
	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly AudioType _audioType;
		AudioClip _audioClip;

		internal DownloadHandlerAudioClip(string url, AudioType audioType) { _audioType = audioType; }

		public AudioClip audioClip => _audioClip;

		public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;

		internal override object Decode(byte[] bytes, UnityWebRequest request) => AudioDecoder.Decode(bytes, _audioType);

		internal override void Receive(byte[] bytes, object decoded, UnityWebRequest request)
		{
			base.Receive(bytes, decoded, request);
			if (decoded is DecodedAudio audio && audio.error == null)
				_audioClip = AudioClip.FromDecoded(Path.GetFileNameWithoutExtension(request.uri?.LocalPath ?? ""), audio);
			else
				_error = "Cannot decode audio clip \"" + request._url + "\": " + ((decoded as DecodedAudio)?.error ?? "no data");
		}
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
			=> new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType));
	}
}
