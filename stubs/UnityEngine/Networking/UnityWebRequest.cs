// Stand-in for Unity: UnityWebRequest. A URL with http:// or https:// goes through one HttpClient shared by
// the whole process, with one cookie jar (as Unity keeps cookies for the process) and redirects followed; a
// file:// URL or a plain file path (absolute, or relative to the current directory) is read from disk.
// The work runs in the background; the request only changes when the frame loop polls its operation, so
// everything the program sees happens on the frame loop. Results and errors as Unity reports them: HTTP
// status >= 400 is a ProtocolError (the body is still kept), a missing file, an unknown host or a refused
// connection is a ConnectionError, a download handler that cannot use the data gives a DataProcessingError.
// Responses of files have responseCode 0 (no server answered).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		static readonly CookieContainer s_cookies = new CookieContainer();
		static readonly HttpClient s_http = new HttpClient(new SocketsHttpHandler
		{
			CookieContainer = s_cookies,
			UseCookies = true,
			AllowAutoRedirect = true,
			MaxAutomaticRedirections = 32,
			AutomaticDecompression = DecompressionMethods.All,
			ConnectTimeout = TimeSpan.FromSeconds(10),
		}) { Timeout = Timeout.InfiniteTimeSpan };

		internal readonly string _url;
		readonly string _method;
		internal byte[] _body;
		internal string _contentType;
		Uri _uri;
		string _path;
		Task<Outcome> _task;
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		Result _result = Result.InProgress;
		long _responseCode;
		string _error;
		bool _done;

		internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
		{
			_url = url ?? "";
			_method = method;
			this.downloadHandler = downloadHandler;
			if (_url.Contains("://"))
			{
				Uri.TryCreate(_url, UriKind.Absolute, out _uri);
				if (_uri != null && _uri.IsFile) _path = _uri.LocalPath;
			}
			else
			{
				_path = Path.GetFullPath(_url.Length == 0 ? "." : _url);
				_uri = new Uri(_path);
			}
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

		/// <summary>
		/// The content type is always form-urlencoded here, unlike Unity, which sends
		/// multipart/form-data when the form holds binary fields.
		/// </summary>
		public static UnityWebRequest Post(string uri, WWWForm formData)
			=> new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer())
			{
				_body = formData?.data ?? Array.Empty<byte>(),
				_contentType = "application/x-www-form-urlencoded",
			};

		public DownloadHandler downloadHandler { get; set; }
		public Uri uri => _uri;
		public Result result => _result;
		public long responseCode => _responseCode;
		public string error => _error;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its dispatch cannot be repeated.");
			DownloadHandler handler = downloadHandler;
			CancellationToken token = _cancel.Token;
			_task = Task.Run(async () =>
			{
				Outcome outcome = _path != null ? ReadFile(_path)
					: _uri != null && (_uri.Scheme == Uri.UriSchemeHttp || _uri.Scheme == Uri.UriSchemeHttps) ? await Fetch(token)
					: new Outcome { result = Result.ConnectionError, error = _uri == null ? "Malformed URL" : "Unsupported Protocol" };
				if (outcome.result == Result.Success && handler != null) outcome.decoded = handler.Decode(outcome.data, this);
				return outcome;
			});
			return new UnityWebRequestAsyncOperation(this);
		}

		// Called by the operation on the frame loop: takes over the outcome once the background work is done.
		internal bool Poll()
		{
			if (_done) return true;
			if (_task == null || !_task.IsCompleted) return false;
			Outcome outcome = _task.IsFaulted || _task.IsCanceled
				? new Outcome { result = Result.ConnectionError, error = _task.Exception?.InnerException?.Message ?? "Request aborted" }
				: _task.Result;
			_responseCode = outcome.code;
			_result = outcome.result;
			_error = outcome.error;
			DownloadHandler handler = downloadHandler;
			if (outcome.data != null && handler != null)
			{
				handler.Receive(outcome.data, outcome.decoded, this);
				if (handler._error != null && _result == Result.Success)
				{
					_result = Result.DataProcessingError;
					_error = handler._error;
				}
			}
			_done = true;
			return true;
		}

		// Aborts a request still in flight and frees the handler.
		public void Dispose()
		{
			if (!_done) _cancel.Cancel();
			downloadHandler?.Dispose();
		}

		//------------------------- Background work (touches no engine object)

		sealed class Outcome
		{
			public Result result;
			public long code;
			public string error;
			public byte[] data;
			public object decoded;
		}

		static Outcome ReadFile(string path)
		{
			try { return new Outcome { result = Result.Success, data = File.ReadAllBytes(path) }; }
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host" };
			}
		}

		async Task<Outcome> Fetch(CancellationToken token)
		{
			try
			{
				using var message = new HttpRequestMessage(new HttpMethod(_method), _uri);
				if (_body != null)
				{
					message.Content = new ByteArrayContent(_body);
					message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(_contentType);
				}
				using HttpResponseMessage response = await s_http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
				var outcome = new Outcome
				{
					code = (long)response.StatusCode,
					data = await response.Content.ReadAsByteArrayAsync(token),
					result = Result.Success,
				};
				if (outcome.code >= 400)
				{
					outcome.result = Result.ProtocolError;
					outcome.error = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + outcome.code + " " + response.ReasonPhrase;
				}
				return outcome;
			}
			catch (OperationCanceledException) when (token.IsCancellationRequested)
			{
				return new Outcome { result = Result.ConnectionError, error = "Request aborted" };
			}
			catch (OperationCanceledException)
			{
				return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host" };
			}
			catch (HttpRequestException e)
			{
				string error;
				switch (e.HttpRequestError)
				{
					case HttpRequestError.NameResolutionError: error = "Cannot resolve destination host"; break;
					case HttpRequestError.ConnectionError: error = "Cannot connect to destination host"; break;
					case HttpRequestError.SecureConnectionError: error = "Unable to complete SSL connection"; break;
					case HttpRequestError.ResponseEnded: error = "Received no data in response"; break;
					default: error = "Unknown Error"; break;
				}
				return new Outcome { result = Result.ConnectionError, error = error };
			}
		}
	}

	// The operation SendWebRequest returns: done when the request is done (polled at the start of each frame).
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		readonly UnityWebRequest _request;

		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { _request = request; }

		internal override void Poll()
		{
			if (_request.Poll()) Complete();
		}
	}
}
