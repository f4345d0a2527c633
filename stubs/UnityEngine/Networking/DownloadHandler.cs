// Stand-in for Unity: DownloadHandler, what a UnityWebRequest does with the bytes it receives, and
// DownloadHandlerBuffer, which keeps them (data) and reads them as UTF-8 (text; a byte order mark is kept,
// as Unity keeps it). Subclasses decode the bytes in the background (Decode, no engine objects there) and
// build their result on the frame loop (Receive); an error they set makes the request a DataProcessingError.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] _data;
		internal string _error;

		public byte[] data => _data;
		public string text => _data == null ? "" : Encoding.UTF8.GetString(_data);

		// Runs in the background when the bytes have arrived; returns what Receive needs.
		internal virtual object Decode(byte[] bytes, UnityWebRequest request) => null;

		// Runs on the frame loop when the request completes.
		internal virtual void Receive(byte[] bytes, object decoded, UnityWebRequest request) => _data = bytes;

		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
