// Replaces the MG patcher kit's MGUpdater: a patch file is a zip archive, extracted over the target folder (System.IO.Compression).
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class MGUpdater : MonoBehaviour
{
	// Files written by the last StartPatch.
	public int lastFileCount;

	// Extracts every entry of the archive into dir, replacing files that exist. Throws on a missing
	// or broken archive, or an entry that would land outside dir; the callers catch and report.
	public void StartPatch(string dir, string patchFile)
	{
		lastFileCount = ExtractPatch(dir, patchFile);
		Debug.Log("MGUpdater: " + lastFileCount + " files from " + patchFile + " into " + dir);
	}

	public static int ExtractPatch(string dir, string patchFile)
	{
		string archive = File.Exists(patchFile) ? patchFile : NormalizePath(patchFile);
		string root = Path.GetFullPath(NormalizePath(dir));
		if (!root.EndsWith("/") && !root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			root += Path.DirectorySeparatorChar;

		int count = 0;
		using (ZipArchive zip = ZipFile.OpenRead(archive))
		{
			Directory.CreateDirectory(root);
			foreach (ZipArchiveEntry entry in zip.Entries)
			{
				string name = entry.FullName.Replace('\\', '/');
				string dest = Path.GetFullPath(Path.Combine(root, name));
				if (!dest.StartsWith(root, StringComparison.Ordinal) && dest + Path.DirectorySeparatorChar != root)
					throw new IOException("patch entry outside the folder: " + entry.FullName);
				if (name.EndsWith("/"))
				{
					Directory.CreateDirectory(dest);
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(dest));
				entry.ExtractToFile(dest, true);
				count++;
			}
		}
		return count;
	}

	// The callers build Windows paths ('\' separators, a leading "\" before an absolute path);
	// off Windows these become '/' paths.
	public static string NormalizePath(string p)
	{
		if (string.IsNullOrEmpty(p) || Path.DirectorySeparatorChar == '\\')
			return p;
		p = p.Replace('\\', '/');
		while (p.StartsWith("//"))
			p = p.Substring(1);
		return p;
	}
}
