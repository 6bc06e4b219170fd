// Stand-in for UnityEngine.Networking and WWWForm: real HTTP requests made with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<(string name, string value)> fields = new List<(string, string)>();
		internal readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();
		public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

		/// <summary>Url-encoded without binary data, multipart with it.</summary>
		internal HttpContent ToContent()
		{
			if (files.Count == 0)
			{
				var pairs = new List<KeyValuePair<string, string>>();
				foreach (var f in fields) pairs.Add(new KeyValuePair<string, string>(f.name, f.value));
				return new FormUrlEncodedContent(pairs);
			}
			var m = new MultipartFormDataContent();
			foreach (var f in fields) m.Add(new StringContent(f.value), f.name);
			foreach (var f in files)
			{
				var b = new ByteArrayContent(f.data);
				b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
				m.Add(b, f.name, f.file);
			}
			return m;
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
	}

	public class UnityWebRequest : IDisposable
	{
		/// <summary>
		/// Every request here times out after 30 seconds, while Unity's UnityWebRequest.timeout
		/// defaults to 0, which means no timeout.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly HttpMethod method;
		readonly WWWForm form;
		Task task;
		public string url { get; set; }
		public string error { get; private set; }
		public bool isError => error != null;
		public long responseCode { get; private set; }
		/// <summary>
		/// Stays 0 until the whole body has arrived and been stored, whereas Unity's count grows
		/// while the download is running.
		/// </summary>
		public ulong downloadedBytes => (ulong)(downloadHandler.data?.Length ?? 0);
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		UnityWebRequest(string url, HttpMethod method, WWWForm form) { this.url = url; this.method = method; this.form = form; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null);
		public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, HttpMethod.Post, formData ?? new WWWForm());

		public AsyncOperation Send()
		{
			task = Run();
			return new AsyncOperation { check = () => task.IsCompleted };
		}

		async Task Run()
		{
			try
			{
				using (var req = new HttpRequestMessage(method, url))
				{
					if (form != null) req.Content = form.ToContent();
					using (var resp = await client.SendAsync(req).ConfigureAwait(false))
					{
						responseCode = (long)resp.StatusCode;
						downloadHandler.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					}
				}
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
				downloadHandler.data = new byte[0];
			}
		}
		/// <summary>
		/// Disposing does nothing here, whereas Unity's Dispose releases the request's native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}
}
