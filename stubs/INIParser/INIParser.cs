// Replaces the INIParser asset (INI files read and written): hands the parsing on to the ini-parser-netstandard package.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

public class INIParser
{
	FileIniDataParser parser;
	IniData data;
	string path;

	public INIParser()
	{
		parser = new FileIniDataParser();
		var cfg = parser.Parser.Configuration;
		cfg.AllowDuplicateKeys = true;
		cfg.OverrideDuplicateKeys = true;
		cfg.AllowDuplicateSections = true;
		cfg.AllowKeysWithoutSection = true;
		cfg.SkipInvalidLines = true;
		cfg.ThrowExceptionsOnError = false;
	}

	// Loads the file (a missing file gives an empty set); the file is created by Close.
	public void Open(string filePath)
	{
		path = filePath;
		data = null;
		if (File.Exists(filePath))
		{
			try { data = parser.ReadFile(filePath, Encoding.UTF8); }
			catch (Exception e) { Console.Error.WriteLine("INIParser: cannot read " + filePath + ": " + e.Message); }
		}
		if (data == null)
			data = new IniData();
	}

	// Writes the values back to the opened file and forgets them.
	public void Close()
	{
		if (path == null || data == null)
			return;
		string dir = Path.GetDirectoryName(Path.GetFullPath(path));
		if (!string.IsNullOrEmpty(dir))
			Directory.CreateDirectory(dir);
		parser.WriteFile(path, data, new UTF8Encoding(false));
		path = null;
		data = null;
	}

	public bool IsSectionExists(string section)
	{
		return data != null && data.Sections.ContainsSection(section);
	}

	public bool IsKeyExists(string section, string key)
	{
		return IsSectionExists(section) && data[section].ContainsKey(key);
	}

	string Raw(string section, string key)
	{
		return IsKeyExists(section, key) ? data[section][key] : null;
	}

	public string ReadValue(string section, string key, string defaultValue)
	{
		string v = Raw(section, key);
		return v ?? defaultValue;
	}

	public int ReadValue(string section, string key, int defaultValue)
	{
		int r;
		string v = Raw(section, key);
		return v != null && int.TryParse(v.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
	}

	public float ReadValue(string section, string key, float defaultValue)
	{
		float r;
		string v = Raw(section, key);
		return v != null && float.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
	}

	public void WriteValue(string section, string key, string value)
	{
		if (data == null)
			data = new IniData();
		if (!data.Sections.ContainsSection(section))
			data.Sections.AddSection(section);
		data[section][key] = value ?? string.Empty;
	}

	public void WriteValue(string section, string key, int value) { WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture)); }
	public void WriteValue(string section, string key, float value) { WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture)); }
	public void WriteValue(string section, string key, bool value) { WriteValue(section, key, value ? "1" : "0"); }
}
