using UnityEngine;

using System.IO;

public class FileManager : MonoBehaviour {
	

	/// <summary>
	/// Saves the text file at the given path.
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="text">Text.</param>
	public static string SaveTextFile(string path, string text)
	{
		// WriteAllText does not create folders, so the parent directory is made first.
		ConfirmDirectory(path);
		File.WriteAllText(path,text);
		return path;
	}

	public static byte[] GetTextFileBytes(string text)
	{
		// Text goes through a temporary file so the bytes match what WriteAllText writes. The file
		// is deleted afterwards.
		string path = Application.dataPath + "/../tmp/" + UnityEngine.Random.Range(10000,99999);
		ConfirmDirectory(path);
		File.WriteAllText(path,text);
		byte[] returnBytes = File.ReadAllBytes(path);
		File.Delete(path);

		return returnBytes;
	}

	/// <summary>
	/// Ensures the directory to the given path.
	/// </summary>
	/// <param name="path">Path.</param>
	public static void ConfirmDirectory(string path)
	{
		if (!Directory.Exists(Path.GetDirectoryName(path)))
			Directory.CreateDirectory(Path.GetDirectoryName(path));
	}
}
