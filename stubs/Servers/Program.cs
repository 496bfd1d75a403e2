// Stand-in web services and master server (the game's servers are not rebuilt): one HTTP listener
// on 127.0.0.1, dispatching on the original host named in the first path segment
// (the WWW redirect sends http(s)://<host>/<path>?<query> to http://127.0.0.1:<port>/<host>/<path>?<query>).
// Usage: Servers --port 8085 --files <folder> [--uploads <folder>]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public static class ServersProgram
{
	public static string FilesRoot;
	public static string UploadsRoot;

	public static int Main(string[] args)
	{
		int port = 8085;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[++i]);
			else if (args[i] == "--files") FilesRoot = Path.GetFullPath(args[++i]);
			else if (args[i] == "--uploads") UploadsRoot = Path.GetFullPath(args[++i]);
		}
		if (UploadsRoot == null) UploadsRoot = Path.Combine(Path.GetTempPath(), "servers-uploads-" + port);
		Directory.CreateDirectory(UploadsRoot);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		try { listener.Start(); }
		catch (Exception e)
		{
			Console.Error.WriteLine("servers: cannot listen on port " + port + ": " + e.Message);
			return 1;
		}
		Console.WriteLine("servers: listening on http://127.0.0.1:" + port + " (files: " + (FilesRoot ?? "none") + ", uploads: " + UploadsRoot + ")");
		while (true)
		{
			HttpListenerContext ctx = listener.GetContext();
			Task.Run(() => Handle(ctx));
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		Request r = new Request(ctx);
		try
		{
			switch (r.Host)
			{
				case "accounts.game.example":
				case "account.example":
				case "account.gameaccounts.example":
				case "checkip.dyndns.org":
				case "studio.example":
				case "bugreports.example":
				case "lanvalix.com":
					WebRoutes.Handle(r);
					break;
				case "leaderboards.game.example":
					Leaderboards.Handle(r);
					break;
				case "masterserver":
					MasterServerRoute.Handle(r);
					break;
				default:
					ServeFile(r);
					break;
			}
		}
		catch (Exception e)
		{
			r.Log("error " + e.Message);
			try { r.Reply(500, "text/plain", "Internal error: " + e.Message); } catch { }
		}
	}

	// Patch, news and other hosts: <files>/<original host>/<path>.
	static void ServeFile(Request r)
	{
		string path = null;
		if (FilesRoot != null && r.Host.Length > 0 && r.Host != "." && r.Host != "..")
		{
			string full = Path.GetFullPath(Path.Combine(FilesRoot, r.Host, r.Path.TrimStart('/')));
			if (full.StartsWith(FilesRoot + Path.DirectorySeparatorChar) && File.Exists(full)) path = full;
		}
		if (path == null)
		{
			r.Log("not found");
			r.Reply(404, "text/plain", "Not found");
			return;
		}
		byte[] data = File.ReadAllBytes(path);
		r.Log("file " + data.Length + " bytes");
		r.Reply(200, "application/octet-stream", data);
	}

	public class Request
	{
		public readonly HttpListenerContext Context;
		public readonly string Host;     // original host, lower case
		public readonly string Path;     // the rest of the path, starting with '/'
		public readonly NameValueCollection Query;
		public readonly byte[] Body;
		public NameValueCollection Form = new NameValueCollection();
		public readonly Dictionary<string, KeyValuePair<string, byte[]>> Files = new Dictionary<string, KeyValuePair<string, byte[]>>();

		public Request(HttpListenerContext ctx)
		{
			Context = ctx;
			string p = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
			int slash = p.IndexOf('/');
			Host = (slash < 0 ? p : p.Substring(0, slash)).ToLowerInvariant();
			Path = slash < 0 ? "/" : p.Substring(slash);
			Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query, Encoding.UTF8);
			MemoryStream ms = new MemoryStream();
			ctx.Request.InputStream.CopyTo(ms);
			Body = ms.ToArray();
			string type = ctx.Request.ContentType ?? string.Empty;
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) ParseMultipart(type);
			else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) && Body.Length > 0 && Body[0] != (byte)'{')
				Form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body), Encoding.UTF8);
		}

		void ParseMultipart(string type)
		{
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0) return;
			string boundary = type.Substring(b + 9).Trim().Trim('"');
			byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
			int pos = IndexOf(Body, marker, 0);
			while (pos >= 0)
			{
				int start = pos + marker.Length;
				if (start + 2 > Body.Length || (Body[start] == '-' && Body[start + 1] == '-')) break;
				int headEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				int next = IndexOf(Body, marker, start);
				if (headEnd < 0 || next < 0) break;
				string head = Encoding.UTF8.GetString(Body, start, headEnd - start);
				int dataStart = headEnd + 4, dataEnd = next - 2;
				byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
				Array.Copy(Body, dataStart, data, 0, data.Length);
				string name = HeadValue(head, "name"), fileName = HeadValue(head, "filename");
				if (name != null)
				{
					if (fileName != null) Files[name] = new KeyValuePair<string, byte[]>(fileName, data);
					else Form[name] = Encoding.UTF8.GetString(data);
				}
				pos = next;
			}
		}

		static string HeadValue(string head, string key)
		{
			int i = head.IndexOf("; " + key + "=\"", StringComparison.OrdinalIgnoreCase);
			if (i < 0) return null;
			i += key.Length + 4;
			int end = head.IndexOf('"', i);
			return end < 0 ? null : head.Substring(i, end - i);
		}

		static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}

		// A field from the form or, failing that, the query.
		public string Field(string name) { return Form[name] ?? Query[name]; }

		// One line per request: method, original host and path, then what the route made of it.
		public void Log(string what)
		{
			Console.WriteLine("servers: " + Context.Request.HttpMethod + " " + Host + Path + " -> " + what);
		}

		// "name=value" pairs of the given fields, each on one line and cut to 300 characters.
		public string Fields(params string[] names)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string n in names)
			{
				string v = Field(n) ?? string.Empty;
				if (v.Length > 300) v = v.Substring(0, 300) + "...(" + v.Length + " chars)";
				sb.Append(sb.Length > 0 ? " " : "").Append(n).Append("=\"").Append(v.Replace("\r", "").Replace("\n", "\\n")).Append('"');
			}
			return sb.ToString();
		}

		public void Reply(int status, string contentType, string text) { Reply(status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text)); }

		public void Reply(int status, string contentType, byte[] data)
		{
			HttpListenerResponse resp = Context.Response;
			resp.StatusCode = status;
			resp.ContentType = contentType;
			resp.ContentLength64 = data.Length;
			if (Context.Request.HttpMethod != "HEAD") resp.OutputStream.Write(data, 0, data.Length);
			resp.Close();
		}
	}
}
