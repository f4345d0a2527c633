// Stand-in for Unity: DownloadHandlerAssetBundle and UnityWebRequestAssetBundle.GetAssetBundle. The stand-in
// cannot read Unity's AssetBundle format: the download itself runs for real (so a missing file or a failed
// connection is reported as such), then the handler reports that it cannot load the bundle, which makes the
// request a DataProcessingError, and assetBundle stays null.
namespace UnityEngine.Networking
{
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		internal DownloadHandlerAssetBundle() { }

		public AssetBundle assetBundle => null;

		public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;

		internal override void Receive(byte[] bytes, object decoded, UnityWebRequest request)
		{
			base.Receive(bytes, decoded, request);
			_error = "AssetBundle stand-in: cannot load " + request._url + " (" + bytes.Length + " bytes): Unity's AssetBundle format is not supported";
		}
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle());
	}
}
