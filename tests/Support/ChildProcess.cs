// Child processes for client/server tests: the built host and the stand-in servers program, started with
// `dotnet <dll>`, fed verbs on stdin, their stdout lines collected, killed (whole tree) on Dispose.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

public sealed class ChildProcess : IDisposable
{
	readonly Process process;
	readonly List<string> lines = new List<string>();
	int scanned;

	/// <summary>Base address of the stand-in servers (set by StartServers), e.g. http://127.0.0.1:5123</summary>
	public string BaseUrl;

	public ChildProcess(string dll, string workDir, IDictionary<string, string> env, params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(dll);
		foreach (string a in args) info.ArgumentList.Add(a);
		info.WorkingDirectory = workDir;
		info.UseShellExecute = false;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		if (env != null)
			foreach (KeyValuePair<string, string> kv in env) info.Environment[kv.Key] = kv.Value;
		process = new Process { StartInfo = info };
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
		process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add("stderr: " + e.Data); Monitor.PulseAll(lines); } };
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	/// <summary>The host (`--scene NAME` and the game's args go in args). Its folders: workDir/Data, workDir/Persistent.
	/// Every WWW address and the master server go to the given servers, or to a closed loopback port.</summary>
	public static ChildProcess StartHost(string workDir, ChildProcess servers, params string[] args)
	{
		Dictionary<string, string> env = new Dictionary<string, string>();
		env["GAME_DATA_PATH"] = Path.Combine(workDir, "Data");
		env["GAME_PERSISTENT_PATH"] = Path.Combine(workDir, "Persistent");
		env["GAME_WWW_REDIRECT"] = servers != null ? servers.BaseUrl : GameWorld.NoServer;
		return new ChildProcess(Built("Host"), workDir, env, args);
	}

	/// <summary>The stand-in servers on a free port, serving files from filesDir; waits for its start line.</summary>
	public static ChildProcess StartServers(string filesDir, string uploadsDir)
	{
		int port = FreeTcpPort();
		ChildProcess p = new ChildProcess(Built("Servers"), filesDir, null,
			"--port", port.ToString(), "--files", filesDir, "--uploads", uploadsDir);
		p.WaitFor(@"servers: listening on http://127\.0\.0\.1:" + port, 20);
		p.BaseUrl = "http://127.0.0.1:" + port;
		return p;
	}

	public static int FreeTcpPort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public static int FreeUdpPort()
	{
		using (UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)u.Client.LocalEndPoint).Port;
	}

	/// <summary>Path of a built program: beside the tests, in the artifacts layout (bin/NAME/config) or the project's bin.</summary>
	public static string Built(string name)
	{
		string here = AppContext.BaseDirectory.TrimEnd('/', '\\');
		string config = Path.GetFileName(here);
		List<string> tries = new List<string>();
		tries.Add(Path.Combine(here, name + ".dll"));
		tries.Add(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(here)), name, config, name + ".dll"));
		string root = here;
		while (root != null && !File.Exists(Path.Combine(root, "Game.sln"))) root = Path.GetDirectoryName(root);
		if (root != null)
		{
			string project = name == "Host" ? "host" : "stubs/Servers";
			string bin = Path.Combine(root, project, "bin");
			if (Directory.Exists(bin))
				tries.AddRange(Directory.GetFiles(bin, name + ".dll", SearchOption.AllDirectories));
		}
		foreach (string t in tries)
			if (File.Exists(t) && File.Exists(Path.ChangeExtension(t, ".runtimeconfig.json"))) return t;
		throw new FileNotFoundException(name + ".dll not built; looked in " + string.Join(", ", tries));
	}

	/// <summary>Sends one verb line to the program's standard input.</summary>
	public void Send(string line)
	{
		process.StandardInput.WriteLine(line);
		process.StandardInput.Flush();
	}

	/// <summary>Every line so far (stderr lines are prefixed "stderr: ").</summary>
	public string[] Lines { get { lock (lines) return lines.ToArray(); } }

	public string Output { get { return string.Join("\n", Lines); } }

	public bool HasExited { get { return process.HasExited; } }

	/// <summary>Waits for the next line (after the last one matched) that matches the pattern; fails with the output.</summary>
	public string WaitFor(string pattern, double seconds = 20)
	{
		Regex re = new Regex(pattern);
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		lock (lines)
		{
			while (true)
			{
				for (; scanned < lines.Count; scanned++)
					if (re.IsMatch(lines[scanned])) return lines[scanned++];
				TimeSpan left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero || (process.HasExited && scanned >= lines.Count)) break;
				Monitor.Wait(lines, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
			}
		}
		string tail = Output;
		if (tail.Length > 4000) tail = tail.Substring(tail.Length - 4000);
		throw new TimeoutException("no line matching /" + pattern + "/ within " + seconds + " s" + (process.HasExited ? " (exited)" : "") + ". Output:\n" + tail);
	}

	/// <summary>Waits for the program to end by itself (e.g. after `quit`); false if it does not within the time.</summary>
	public bool WaitForExit(double seconds = 10)
	{
		bool done = process.WaitForExit((int)(seconds * 1000));
		if (done) process.WaitForExit();
		return done;
	}

	public void Dispose()
	{
		try
		{
			if (!process.HasExited)
			{
				process.Kill(true);
				process.WaitForExit(5000);
			}
		}
		catch (InvalidOperationException) { }
		process.Dispose();
	}
}
