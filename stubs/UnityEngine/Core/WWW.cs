// Stands in for UnityEngine.WWW: a real HTTP request (HttpClient); a coroutine may yield it until done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		/// <summary>
		/// Requests give up after 30 seconds here, unlike Unity's WWW, which sets no timeout.
		/// </summary>
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			m_task = Send(req);
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage rsp = await s_client.SendAsync(req).ConfigureAwait(false))
				{
					Dictionary<string, string> headers = new Dictionary<string, string>();
					headers["STATUS"] = "HTTP/" + rsp.Version + " " + (int)rsp.StatusCode + " " + rsp.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in rsp.Headers)
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in rsp.Content.Headers)
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					byte[] body = await rsp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					lock (m_headers)
					{
						foreach (KeyValuePair<string, string> h in headers)
							m_headers[h.Key] = h.Value;
						m_bytes = body;
						if (!rsp.IsSuccessStatusCode)
							m_error = (int)rsp.StatusCode + " " + rsp.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				lock (m_headers)
					m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public bool isDone { get { return m_task.IsCompleted; } }
		public override bool keepWaiting { get { return !m_task.IsCompleted; } }

		public string error { get { lock (m_headers) return isDone ? m_error : null; } }
		public byte[] bytes { get { lock (m_headers) return m_bytes; } }
		public Dictionary<string, string> responseHeaders { get { lock (m_headers) return new Dictionary<string, string>(m_headers); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
	}
}
