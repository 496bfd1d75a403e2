// Replaces the Launchie updater library: version check, release notes, download and extract of a zip update from an HTTP patch host.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using UnityEngine;

namespace Launchie
{
	// Files on the patch host, under url:
	//   versions.txt        one version a line, oldest first
	//   <version>.zip       the files of that version, extracted over the install folder
	//   <version>_notes.txt its release notes (optional)
	public class Launchie
	{
		public delegate void DoneHandler();
		public delegate void ProgressHandler(double percent);
		public delegate void ErrorHandler(string message);

		// Where Extract writes; empty = the folder above Application.dataPath.
		public static string installPath = string.Empty;

		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		string url;
		string currentVersion;
		bool verbose;
		bool forceAdmin;
		string gameName;

		int status = -2;
		string availableVersion = string.Empty;
		double size;
		string releaseNotes = string.Empty;
		string archivePath;

		DoneHandler onDone;
		ProgressHandler onProgress;
		ErrorHandler onError;

		public Launchie(string url, string version, bool verbose, bool forceAdmin, string gameName)
		{
			this.url = (url ?? string.Empty).TrimEnd('/');
			this.currentVersion = (version ?? string.Empty).Trim();
			this.verbose = verbose;
			this.forceAdmin = forceAdmin; // no elevation off Windows: kept only
			this.gameName = string.IsNullOrEmpty(gameName) ? "game" : gameName;
		}

		public void setOnDone(DoneHandler d) { onDone = d; }
		public void setOnProgress(ProgressHandler p) { onProgress = p; }
		public void setOnError(ErrorHandler e) { onError = e; }

		public string getAvailableVersion() { return availableVersion; }
		public double getSize() { return size; }
		public string getReleaseNotes() { return releaseNotes; }
		public void setCurrentVersion(string v) { currentVersion = (v ?? string.Empty).Trim(); }

		// 1 = an update is available, 0 = up to date, -1 = error. Asks the host once.
		public int Check()
		{
			if (status == -2)
				ForceCheck();
			return status;
		}

		public int ForceCheck()
		{
			try
			{
				string[] lines = GetText(url + "/versions.txt").Split('\n');
				string last = null, next = null;
				bool seen = false;
				foreach (string raw in lines)
				{
					string v = raw.Trim();
					if (v.Length == 0) continue;
					if (seen && next == null) next = v;
					if (v == currentVersion) seen = true;
					last = v;
				}
				if (last == null)
					throw new Exception("the version list is empty");
				availableVersion = next ?? (seen ? currentVersion : last);
				if (availableVersion == currentVersion)
				{
					size = 0;
					status = 0;
				}
				else
				{
					size = GetSize(url + "/" + availableVersion + ".zip");
					status = 1;
				}
				Log("current " + currentVersion + ", available " + availableVersion + " (" + size + " bytes)");
			}
			catch (Exception e)
			{
				status = -1;
				Fail("version check failed: " + e.Message);
			}
			return status;
		}

		public void DownloadReleaseNotes()
		{
			try { releaseNotes = GetText(url + "/" + availableVersion + "_notes.txt"); }
			catch (Exception) { releaseNotes = string.Empty; }
			Done();
		}

		public void Download()
		{
			try
			{
				if (archivePath != null && File.Exists(archivePath))
					File.Delete(archivePath);
				archivePath = Path.Combine(Path.GetTempPath(), gameName + "_" + availableVersion + ".zip");
				using (HttpResponseMessage resp = http.GetAsync(Redirect(url + "/" + availableVersion + ".zip"), HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
				{
					resp.EnsureSuccessStatusCode();
					long total = resp.Content.Headers.ContentLength ?? (long)size;
					if (total > 0) size = total;
					using (Stream src = resp.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
					using (FileStream dst = File.Create(archivePath))
					{
						byte[] buf = new byte[81920];
						long got = 0;
						int n;
						while ((n = src.Read(buf, 0, buf.Length)) > 0)
						{
							dst.Write(buf, 0, n);
							got += n;
							Progress(total > 0 ? got * 100.0 / total : 0.0);
						}
					}
				}
				Progress(100.0);
				Log("downloaded " + availableVersion + " to " + archivePath);
			}
			catch (Exception e)
			{
				Fail("download failed: " + e.Message);
				return;
			}
			Done();
		}

		public void Extract()
		{
			try
			{
				string root = Path.GetFullPath(InstallFolder()) + Path.DirectorySeparatorChar;
				Directory.CreateDirectory(root);
				using (ZipArchive zip = ZipFile.OpenRead(archivePath))
				{
					int i = 0;
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						i++;
						string name = entry.FullName.Replace('\\', '/');
						string dest = Path.GetFullPath(Path.Combine(root, name));
						if (!dest.StartsWith(root, StringComparison.Ordinal))
							throw new IOException("entry outside the install folder: " + entry.FullName);
						if (name.EndsWith("/"))
							Directory.CreateDirectory(dest);
						else
						{
							Directory.CreateDirectory(Path.GetDirectoryName(dest));
							entry.ExtractToFile(dest, true);
						}
						Progress(i * 100.0 / Math.Max(1, zip.Entries.Count));
					}
				}
				Log("extracted " + availableVersion + " into " + root);
			}
			catch (Exception e)
			{
				Fail("extract failed: " + e.Message);
				return;
			}
			Done();
		}

		// Ends the update: the downloaded archive is removed.
		public void Finish()
		{
			try { if (archivePath != null && File.Exists(archivePath)) File.Delete(archivePath); }
			catch (Exception) { }
			Log("update finished at version " + currentVersion);
		}

		public static string InstallFolder()
		{
			if (!string.IsNullOrEmpty(installPath))
				return installPath;
			return Directory.GetParent(Application.dataPath).FullName;
		}

		// The same redirect as WWW: GAME_WWW_REDIRECT=<base> sends http(s)://host/path?q to <base>/host/path?q.
		// Without it only loopback addresses are contacted.
		public static string Redirect(string address)
		{
			Uri uri = new Uri(address);
			string redirect = Environment.GetEnvironmentVariable("GAME_WWW_REDIRECT");
			if (!string.IsNullOrEmpty(redirect))
			{
				if (redirect.TrimEnd('/').StartsWith(uri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
					return address;
				return redirect.TrimEnd('/') + "/" + uri.Host + uri.AbsolutePath + uri.Query;
			}
			if (!uri.IsLoopback)
				throw new Exception("no GAME_WWW_REDIRECT set, and " + uri.Host + " is not this machine");
			return address;
		}

		static string GetText(string address)
		{
			using (HttpResponseMessage resp = http.GetAsync(Redirect(address)).GetAwaiter().GetResult())
			{
				resp.EnsureSuccessStatusCode();
				return resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
			}
		}

		static double GetSize(string address)
		{
			using (HttpResponseMessage resp = http.GetAsync(Redirect(address), HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
			{
				resp.EnsureSuccessStatusCode();
				return resp.Content.Headers.ContentLength ?? 0;
			}
		}

		void Progress(double p) { if (onProgress != null) onProgress(p); }
		void Done() { if (onDone != null) onDone(); }

		void Fail(string message)
		{
			if (onError != null) onError(message);
			else Debug.LogError("Launchie: " + message);
		}

		void Log(string message)
		{
			if (verbose) Debug.Log("Launchie: " + message);
		}
	}
}
