// Stands in for the engine's WWW: a real HTTP request (System.Net.Http); outside hosts go to GAME_SERVER_URL or fail fast; file:// and jar:file://zip!/entry are read at once.
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction {
		/// <summary>
		/// Requests through this client give up after five seconds, which Unity's WWW does not
		/// impose.
		/// </summary>
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		readonly Task _task;
		readonly int _frame;
		string _error;
		byte[] _bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Hashtable headers) {
			_frame = Time.frameCount;
			_task = url.StartsWith("file:") || url.StartsWith("jar:") ? Fetch(url, postData, headers) : Task.Run(() => Fetch(url, postData, headers));
		}

		// Done when the answer is in, and at the latest in the frame after the request (waiting for it, bounded by a short timeout).
		public bool isDone => _task.IsCompleted || (Time.frameCount > _frame && _task.Wait(TimeSpan.FromSeconds(10)));
		public override bool keepWaiting => !isDone;
		public string error => isDone ? _error : null;
		public byte[] bytes => isDone ? _bytes : new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		/// <summary>
		/// Unity decodes the downloaded image; this gives a new blank 2x2 texture whatever was
		/// fetched.
		/// </summary>
		public Texture2D texture => new Texture2D(2, 2);
		/// <summary>
		/// Unity's Dispose aborts the request and frees it; here it does nothing.
		/// </summary>
		public void Dispose() { }

		async Task Fetch(string address, byte[] postData, Hashtable headers) {
			try {
				int entry = address.IndexOf("!/");
				if (address.StartsWith("jar:") && entry > 0) {
					using (ZipArchive zip = ZipFile.OpenRead(new Uri(address.Substring(4, entry - 4)).LocalPath))
					using (Stream s = (zip.GetEntry(address.Substring(entry + 2)) ?? throw new FileNotFoundException(address)).Open()) {
						var copy = new MemoryStream(); s.CopyTo(copy); _bytes = copy.ToArray();
					}
					return;
				}
				if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri) || uri.IsFile) { _bytes = File.ReadAllBytes(uri != null ? uri.LocalPath : address); return; }
				var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (!uri.IsLoopback && uri.Host != "localhost") {
					string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
					if (string.IsNullOrEmpty(server)) { _error = "Cannot resolve destination host"; return; }
					request.RequestUri = new Uri(server.TrimEnd('/') + uri.PathAndQuery);
					request.Headers.TryAddWithoutValidation("X-Game-Host", uri.Host);
				}
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (DictionaryEntry h in headers) {
						string k = h.Key.ToString(), v = h.Value?.ToString();
						if (request.Content != null && k.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { request.Content.Headers.Remove(k); request.Content.Headers.TryAddWithoutValidation(k, v); }
						else request.Headers.TryAddWithoutValidation(k, v);
					}
				using (HttpResponseMessage response = await _client.SendAsync(request)) {
					_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				_error = e is TaskCanceledException ? "Request timeout" : e.Message;
			}
		}
	}
}
