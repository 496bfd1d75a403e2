using UnityEngine;

using System.IO;

public class TextFileLineReader : MonoBehaviour
{
	public TextFileLineReader()
	{
	}

	/// <summary>
	/// Initializes the text file by name.
	/// </summary>
	/// <param name="path">Path.</param>
	public static void InitializeFile(string path, string[] initialLines)
	{
		// An existing file is never overwritten, so initialLines are written only when the file is
		// first created.
		if (!File.Exists(path)) //Checks if file doesn't exist
		{
			File.WriteAllLines(path, initialLines); //Creates a file
		}
	}

	/// <summary>
	/// Reads all line from a textfile
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="lineToCheck">Line to check.</param>
	public static bool IncludesLine(string path, string lineToCheck)
	{
		// The file must exist. Matching is whole-line and case-insensitive, without trimming, and
		// lines starting with // are skipped.
		string[] configLines = File.ReadAllLines (path); //Reads all lines from text file

		for(int i = 0; i < configLines.Length; i++)
		{
			//Excludes these character combos (lines won't be read)
			if (configLines[i].StartsWith ("//")) {
				continue;
			}

			if (configLines [i].ToLower() == lineToCheck.ToLower()) {
				return true;
			}
		}

		return false;
	}
}
