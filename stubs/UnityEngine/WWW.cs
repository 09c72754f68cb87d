// Part of the Unity engine's plain stand-in: WWW (real HTTP through HttpClient, file:// reads) and WWWForm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		string _error;
		byte[] _bytes = new byte[0];

		readonly string url;
		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Hashtable headers)
		{
			this.url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		void Fetch(byte[] postData, Hashtable headers)
		{
			try
			{
				if (url.StartsWith("file://")) _bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
				else
				{
					HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null)
					{
						req.Content = new ByteArrayContent(postData);
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
						foreach (DictionaryEntry h in headers)
						{
							string k = h.Key.ToString(), v = Convert.ToString(h.Value);
							if (k.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { if (req.Content != null) { req.Content.Headers.Remove(k); req.Content.Headers.TryAddWithoutValidation(k, v); } }
							else { req.Headers.Remove(k); req.Headers.TryAddWithoutValidation(k, v); }
						}
					using (HttpResponseMessage resp = http.SendAsync(req).GetAwaiter().GetResult())
					{
						_bytes = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
						if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
			}
			catch (Exception e) { _error = (e.InnerException ?? e).Message; }
			done = true;
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? _error : null; } }
		public byte[] bytes { get { return done ? _bytes : new byte[0]; } }
		public string text { get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd(); } }
		/// <summary>
		/// Only the image's size is read and the pixels stay blank, where Unity's texture holds the
		/// decoded image.
		/// </summary>
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		/// <summary>
		/// Does nothing, so a running fetch goes on, where Unity's Dispose cancels a download still
		/// in progress.
		/// </summary>
		public void Dispose() { }

	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> kv in fields)
					sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(kv.Key)).Append('=').Append(WebUtility.UrlEncode(kv.Value));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
		public Hashtable headers { get { Hashtable h = new Hashtable(); h["Content-Type"] = "application/x-www-form-urlencoded"; return h; } }
	}
}
