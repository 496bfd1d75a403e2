// Stand-in for UnityEngine.WWW and WWWForm: real HTTP through System.Net.Http.HttpClient on a background task.
// Redirect setting: environment variable GAME_WWW_REDIRECT = base URL (e.g. http://127.0.0.1:8085); when set,
// every non-loopback http(s) URL is requested as <base>/<original host><path>?<query>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true })
		{
			Timeout = TimeSpan.FromSeconds(20)
		};

		private readonly string m_Url;
		private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private volatile bool m_Done;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private float m_Progress;
		private float m_UploadProgress;
		private Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		private Texture2D m_Texture;

		public WWW(string url) : this(url, (byte[])null, null) { }

		public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null, form != null ? form.headers : null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			string target = RedirectUrl(url);
			Task.Run(() => Fetch(target, postData, headers));
		}

		// <base>/<original host><path>?<query> when GAME_WWW_REDIRECT is set; loopback and non-http URLs unchanged.
		public static string RedirectUrl(string url)
		{
			string b = Environment.GetEnvironmentVariable("GAME_WWW_REDIRECT");
			if (string.IsNullOrEmpty(b) || url == null) return url;
			int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
			if (schemeEnd < 0) return url;
			string scheme = url.Substring(0, schemeEnd).ToLowerInvariant();
			if (scheme != "http" && scheme != "https") return url;
			int start = schemeEnd + 3;
			int end = url.IndexOfAny(new char[] { '/', '?', '#' }, start);
			if (end < 0) end = url.Length;
			string authority = url.Substring(start, end - start);
			string rest = url.Substring(end);
			int at = authority.LastIndexOf('@');
			if (at >= 0) authority = authority.Substring(at + 1);
			string host = authority;
			int colon = host.LastIndexOf(':');
			if (colon >= 0 && !host.EndsWith("]")) host = host.Substring(0, colon);
			string h = host.ToLowerInvariant();
			if (h == "localhost" || h.StartsWith("127.") || h == "[::1]") return url;
			int hash = rest.IndexOf('#');
			if (hash >= 0) rest = rest.Substring(0, hash);
			if (!rest.StartsWith("/")) rest = "/" + rest;
			return b.TrimEnd('/') + "/" + host + rest;
		}

		private async Task Fetch(string target, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (target != null && target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_Bytes = File.ReadAllBytes(new Uri(target).LocalPath);
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> kv in headers)
					{
						if (req.Content != null && kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							req.Content.Headers.Remove(kv.Key);
							req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
						}
						else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
					}
				}
				using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
				{
					m_UploadProgress = 1f;
					Dictionary<string, string> hs = new Dictionary<string, string>();
					hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_Headers = hs;
					long total = resp.Content.Headers.ContentLength ?? -1;
					MemoryStream ms = new MemoryStream();
					using (Stream s = await resp.Content.ReadAsStreamAsync())
					{
						byte[] buf = new byte[16384];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
						{
							ms.Write(buf, 0, n);
							if (total > 0) m_Progress = Math.Min(0.99f, (float)ms.Length / total);
						}
					}
					m_Bytes = ms.ToArray();
					if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				Exception inner = e;
				while (inner.InnerException != null) inner = inner.InnerException;
				m_Error = e is TaskCanceledException && !m_Cancel.IsCancellationRequested ? "Request timeout" : inner.Message;
				if (string.IsNullOrEmpty(m_Error)) m_Error = e.GetType().Name;
			}
			finally
			{
				m_Progress = 1f;
				m_UploadProgress = 1f;
				m_Done = true;
			}
		}

		public override bool keepWaiting { get { return !m_Done; } }
		public bool isDone { get { return m_Done; } }
		public string url { get { return m_Url; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public float progress { get { return m_Done ? 1f : m_Progress; } }
		public float uploadProgress { get { return m_UploadProgress; } }
		/// <summary>
		/// Until the download finishes this stub reports 0, whereas Unity's bytesDownloaded counts
		/// bytes as they arrive.
		/// </summary>
		public int bytesDownloaded { get { return m_Done ? m_Bytes.Length : 0; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text { get { return m_Done ? DecodeText(m_Bytes) : string.Empty; } }
		public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }

		private static string DecodeText(byte[] b)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}

		public Texture2D texture
		{
			get
			{
				// Unity's texture property makes a new Texture2D on every access. This stub builds
				// one once and keeps it, so a read before the download ends caches an empty 2x2
				// texture that is never filled.
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					if (m_Done) m_Texture.LoadImage(m_Bytes);
				}
				return m_Texture;
			}
		}

		/// <summary>
		/// Unity returns a texture with no CPU-readable copy here, but this stub returns the same
		/// readable texture as the texture property.
		/// </summary>
		public Texture2D textureNonReadable { get { return texture; } }

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (tex != null && m_Done) tex.LoadImage(m_Bytes);
		}

		public void Dispose()
		{
			if (!m_Done) m_Cancel.Cancel();
		}

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			if (s.Length == 0) return string.Empty;
			return System.Web.HttpUtility.UrlEncode(s, e);
		}
		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			return System.Web.HttpUtility.UrlDecode(s, e);
		}
	}

	// Fields are sent form-urlencoded; once binary data is added the form is multipart/form-data.
	public class WWWForm
	{
		private readonly List<string> m_Names = new List<string>();
		private readonly List<byte[]> m_Values = new List<byte[]>();
		private readonly List<string> m_FileNames = new List<string>();
		private readonly List<string> m_Types = new List<string>();
		private readonly string m_Boundary = "UnityBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
		private bool m_Multipart;

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e)
		{
			m_Names.Add(fieldName);
			m_Values.Add(e.GetBytes(value ?? string.Empty));
			m_FileNames.Add(null);
			m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Multipart = true;
			m_Names.Add(fieldName);
			m_Values.Add(contents ?? new byte[0]);
			m_FileNames.Add(fileName ?? fieldName + ".dat");
			m_Types.Add(mimeType ?? "application/octet-stream");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!m_Multipart)
				{
					for (int i = 0; i < m_Names.Count; i++)
					{
						string pair = (i > 0 ? "&" : "") + WWW.EscapeURL(m_Names[i]) + "=" + System.Web.HttpUtility.UrlEncode(m_Values[i]);
						byte[] b = Encoding.ASCII.GetBytes(pair);
						ms.Write(b, 0, b.Length);
					}
					return ms.ToArray();
				}
				for (int i = 0; i < m_Names.Count; i++)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("--").Append(m_Boundary).Append("\r\n");
					sb.Append("Content-Disposition: form-data; name=\"").Append(m_Names[i]).Append('"');
					if (m_FileNames[i] != null) sb.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
					sb.Append("\r\nContent-Type: ").Append(m_Types[i]).Append("\r\n\r\n");
					byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
					ms.Write(head, 0, head.Length);
					ms.Write(m_Values[i], 0, m_Values[i].Length);
					ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] tail = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
				ms.Write(tail, 0, tail.Length);
				return ms.ToArray();
			}
		}
	}
}
