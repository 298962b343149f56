// Stands in for BestHTTP's requests: HttpClient does the work, and callbacks run on the main thread in a frame's Update, as BestHTTP's do.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;

namespace BestHTTP
{
	/// <summary>
	/// Only three methods are defined here; BestHTTP's enum also has Put, Delete, Patch and others.
	/// </summary>
	public enum HTTPMethods { Get, Head, Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public static class HTTPManager
	{
		/// <summary>
		/// This and KeepAliveDefaultValue are only stored, and nothing in this stub reads them,
		/// while BestHTTP uses them for its response cache and keep-alive default.
		/// </summary>
		public static bool IsCachingDisabled { get; set; }
		public static bool KeepAliveDefaultValue { get; set; }

		// The server's certificate is accepted as it is, as BestHTTP does by default.
		internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler {
			SslOptions = { RemoteCertificateValidationCallback = delegate { return true; } }
		});

		private static readonly ConcurrentQueue<Action> sQueue = new ConcurrentQueue<Action>();
		private static Delegator sDelegator;

		private class Delegator : MonoBehaviour
		{
			void Update()
			{
				Action a;
				while (sQueue.TryDequeue(out a))
					a();
			}
		}

		/// <summary>
		/// Called on the main thread before work starts, so the runner exists.
		/// </summary>
		internal static void Setup()
		{
			if (sDelegator == null) {
				GameObject go = new GameObject("HTTP Update Delegator");
				UnityEngine.Object.DontDestroyOnLoad(go);
				sDelegator = go.AddComponent<Delegator>();
			}
		}

		internal static void OnMainThread(Action a)
		{
			sQueue.Enqueue(a);
		}
	}

	public class HTTPRequest
	{
		private readonly Uri mUri;
		private readonly HTTPMethods mMethod;
		private readonly OnRequestFinishedDelegate mCallback;
		private readonly List<KeyValuePair<string, string>> mHeaders = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			mUri = uri;
			mMethod = methodType;
			mCallback = callback;
			StreamFragmentSize = 4096;
		}

		public byte[] RawData { get; set; }
		public bool UseStreaming { get; set; }
		public int StreamFragmentSize { get; set; }
		public bool DisableCache { get; set; }
		public Exception Exception { get; internal set; }

		public void AddHeader(string name, string value)
		{
			mHeaders.Add(new KeyValuePair<string, string>(name, value));
		}

		public HTTPRequest Send()
		{
			HTTPManager.Setup();
			System.Threading.Tasks.Task.Run(async delegate {
				HTTPResponse response = null;
				try {
					HttpRequestMessage msg = new HttpRequestMessage(mMethod == HTTPMethods.Post ? HttpMethod.Post :
						mMethod == HTTPMethods.Head ? HttpMethod.Head : HttpMethod.Get, mUri);
					if (RawData != null)
						msg.Content = new ByteArrayContent(RawData);
					foreach (KeyValuePair<string, string> h in mHeaders) {
						if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
							msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					using (HttpResponseMessage rsp = await HTTPManager.Client.SendAsync(msg)) {
						Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (KeyValuePair<string, IEnumerable<string>> h in rsp.Headers.Concat(rsp.Content.Headers))
							headers[h.Key] = h.Value.First();
						response = new HTTPResponse((int)rsp.StatusCode, await rsp.Content.ReadAsByteArrayAsync(), headers);
					}
				} catch (Exception ex) {
					Exception = ex;
				}
				Finish(response);
			});
			return this;
		}

		private void Finish(HTTPResponse response)
		{
			if (response == null || !UseStreaming) {
				HTTPManager.OnMainThread(delegate { mCallback(this, response); });
				return;
			}
			// A streamed body arrives in fragments of StreamFragmentSize, one callback each; the last one is
			// marked finished.
			byte[] data = response.Data;
			int size = Math.Max(1, StreamFragmentSize);
			int offset = 0;
			do {
				int n = Math.Min(size, data.Length - offset);
				byte[] fragment = new byte[n];
				Array.Copy(data, offset, fragment, 0, n);
				offset += n;
				HTTPResponse part = new HTTPResponse(response, fragment, offset >= data.Length);
				HTTPManager.OnMainThread(delegate { mCallback(this, part); });
			} while (offset < data.Length);
		}
	}

	public class HTTPResponse
	{
		private readonly Dictionary<string, string> mHeaders;
		private readonly List<byte[]> mFragments;

		internal HTTPResponse(int statusCode, byte[] data, Dictionary<string, string> headers)
		{
			StatusCode = statusCode;
			Data = data;
			mHeaders = headers;
		}

		internal HTTPResponse(HTTPResponse whole, byte[] fragment, bool finished)
			: this(whole.StatusCode, null, whole.mHeaders)
		{
			mFragments = new List<byte[]> { fragment };
			IsStreamingFinished = finished;
		}

		public int StatusCode { get; private set; }
		public byte[] Data { get; private set; }
		public bool IsStreamingFinished { get; private set; }
		public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

		public List<byte[]> GetStreamedFragments()
		{
			return mFragments;
		}

		public string GetFirstHeaderValue(string name)
		{
			string v;
			return mHeaders.TryGetValue(name, out v) ? v : null;
		}
	}
}
