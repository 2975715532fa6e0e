// Stand-in for the Unity engine: WWW and WWWForm, real HTTP through HttpClient; file:// URLs and plain paths read files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWWForm
	{
		private readonly StringBuilder m_body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_body.Length > 0) m_body.Append('&');
			m_body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? string.Empty));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		/// <summary>The fields url-encoded, as the body of a POST.</summary>
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_body.ToString()); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();
		private readonly Task m_task;
		private byte[] m_bytes = new byte[0];
		private string m_error;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_task = Task.Run(() => Fetch(url, postData, headers));
		}

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		/// <summary>
		/// Progress jumps straight from 0 to 1 when the task completes, unlike Unity, which reports
		/// fractional download progress while the request is running.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }
		/// <summary>Null on success, the failure otherwise (as "404 Not Found" for an HTTP status).</summary>
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : string.Empty; } }

		private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
				{
					string path = uri != null && uri.IsFile ? uri.LocalPath : url;
					m_bytes = await File.ReadAllBytesAsync(path);
					return;
				}
				using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
				{
					if (postData != null) req.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
							if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							{
								req.Content.Headers.Remove(h.Key);
								req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
					using (HttpResponseMessage resp = await s_client.SendAsync(req))
					{
						m_bytes = await resp.Content.ReadAsByteArrayAsync();
						if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		/// <summary>
		/// Dispose does nothing here and the fetch task keeps running, unlike Unity, which aborts
		/// the request and frees it.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}
}
