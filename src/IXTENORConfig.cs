using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Settings are the static fields and properties of this class, found by reflection under the
/// exact, case-sensitive name given on a config line.
/// </summary>
public class IXTENORConfig
{
	public static bool TestBool;

	public static float TestFloat = 1.0f;

	public static string TestString = "TestString";

	public static KeyCode HelpKey = KeyCode.F1;

	protected static int mTestInt = -1;

	/// <summary>
	/// Assigning the current value returns early, so the log below fires only on a real change.
	/// Config lines reach this setter because properties are looked up before fields.
	/// </summary>
	public static int TestInt {
		get {
			return mTestInt;
		}
		set {
			if (value == mTestInt) {
				return;
			}
			mTestInt = value;
			Debug.Log("Someone changed test int to: " + mTestInt);
		}
	}

	//reads through a string, setting IXTENOR settings properties for each line
	public static void ProcessString(string str) {
		// Either line ending works; Trim below also drops any stray '\r'.
		string[] lines = str.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

		for (int i = 0; i < lines.Length; i++) {
			string line = lines[i].Trim();
			//skip empty lines or comments
			if (line.Length == 0 || (line.Length >= 2 && line[0] == '/' && line[1] == '/')) {
				continue;
			}
			//look for the = sign
			int equalPos = line.IndexOf('=');
			// Lines without '=' are skipped without an error.
			if (equalPos < 0) {
				continue;
			}
			//get the variable name
			string varname = line.Substring(0, equalPos);
			varname = varname.Trim();
			if (varname.Length <= 0) {
				// i is zero-based, so the first line of the text is reported as line 0.
				Debug.LogError("empty config variable name on line " + i);
			} else {
				//get the value
				string val = line.Substring(equalPos + 1);
				val = val.Trim();
				if (val.Length <= 0) {
					Debug.LogError("missing config data on line " + i);
				} else {
					//if quotes are present, remove them.
					if (val[0] == '\"') {
						int length;
						if (val[val.Length - 1] == '\"') {
							length = val.Length - 2;
						} else {
							length = val.Length - 1;
						}
						val = val.Substring(1, length);
					}
					// An unknown name makes SetFromString return false with no log, so a
					// misspelled setting is ignored.
					SetFromString(varname, val);
				}
			}
		}
	}

	//find an asset of name like myObject, which should be a text file containing configuration options
	//then parses that
	public static void ProcessAsset(string assetName) {
		// A missing asset leaves every setting unchanged.
		TextAsset ta = (TextAsset)Resources.Load(assetName, typeof(TextAsset));
		if (ta == null) {
			return;
		}
		ProcessString(ta.text);
	}
	public static void ProcessFile(string filename) {
		// A missing file is created empty, so the first run changes no settings.
		if (!System.IO.File.Exists(filename)) {
			System.IO.FileStream fs = System.IO.File.Create(filename);
			fs.Close();
		}
		System.IO.StreamReader sr = new System.IO.StreamReader(filename);
		ProcessString(sr.ReadToEnd());
	}

	protected static bool SetField<T>(string name, T val) {
		FieldInfo targetField = typeof(IXTENORConfig).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (targetField == null) {
			return false;
		}
		if (targetField.FieldType == typeof(T)) {
			targetField.SetValue(null, val);
			return true;
		}
		if (targetField.FieldType == typeof(float) && typeof(T) == typeof(int)) {
			targetField.SetValue(null, val);
			return true;
		}
		Debug.LogError("Config for '" + name + "' is the wrong type.");
		// A wrong type is logged, but true is still returned.
		return true;
	}

	//name: string name of the cfg variable
	//val: value to set
	//return: true if set; false if not
	public static bool Set<T>(string name, T val) {
		// Returns false only when no property or field has this name. An int is also accepted for
		// a float member.
		PropertyInfo targetProperty = typeof(IXTENORConfig).GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (targetProperty == null) {
			if (SetField(name, val)) {
				return true;
			} else {
				return false;
			}
		}
		if (targetProperty.PropertyType == typeof(T)) {
			targetProperty.SetValue(null, val, null);
			return true;
		}
		if (targetProperty.PropertyType == typeof(float) && typeof(T) == typeof(int)) {
			targetProperty.SetValue(null, val, null);
			return true;
		}
		//else, wrong type...
		Debug.LogError("Config for '" + name + "' is the wrong type.");
		return true;
	}

	//get a config value by string name
	//return object because no compile-time type information is available
	//return: value of config, or null if it could not be found
	public static object Get(string name) {
		PropertyInfo targetProperty = typeof(IXTENORConfig).GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (targetProperty != null) {
			return targetProperty.GetValue(null, null);
		}
		FieldInfo targetField = typeof(IXTENORConfig).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (targetField != null) {
			return targetField.GetValue(null);
		}
		return null;
	}

	//parse a string value name=valString
	//return: true if the value was parsed, false otherwise
	public static bool SetFromString(string name, string valString) {
		PropertyInfo targetProperty = typeof(IXTENORConfig).GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		FieldInfo targetField = null;
		//get the type of the target setting
		Type targetType = null;
		if (targetProperty != null) {
			targetType = targetProperty.PropertyType;
		} else {
			targetField = typeof(IXTENORConfig).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
			if (targetField != null) {
				targetType = targetField.FieldType;
			} else {
				return false;
			}
		}

		//parse string into object of the target type
		object targetValue = null;
		//bools require special parsing because they allow for 1 and 0
		if (targetType == typeof(bool)) {
			bool boolVal;
			bool success = ParseBool(valString, out boolVal);
			if (success) {
				targetValue = boolVal;
			}
		} else {	//if it is not a bool, use the system's type converter to parse it from the string
			try {
				// The invariant culture means "1.5" parses the same under any system locale. Enum
				// settings such as HelpKey take member names, e.g. F2.
				targetValue = System.ComponentModel.TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(valString);
			} catch {
				//we are deliberately ignoring everything. Get the nullness of the thing you are checking to be sure it succeded or not
			}
		}

		//if the value could not be parsed, log an error
		if (targetValue == null) {
			Debug.LogError("Could not parse '" + valString + "' as " + targetType);
			return false;
		}

		//set the variable
		//what we will do here is set the property or variable with reflection.
		//at this point, we know that the propertyvalue's type is exactly of type targetType
		if (targetProperty != null) {
			targetProperty.SetValue(null, targetValue, null);
		} else {
			targetField.SetValue(null, targetValue);
		}

		return true;
	}

	/// <summary>
	/// "true" and "false" are accepted in any case, and otherwise only the integers 0 and 1. "2" or
	/// "yes" fail and set val to defaultVal.
	/// </summary>
	public static bool ParseBool(string str, out bool val, bool defaultVal = false) {
		//parse first as a bool (this will parse it as True/False)
		bool success = Boolean.TryParse(str, out val);
		if (success) {
			return true;
		} else {	//if that didn't work, try to parse it as an int
			int intVal;
			success = Int32.TryParse(str, out intVal);
			if (success) {
				if (intVal == 0) {
					val = false;
					return true;
				}
				if (intVal == 1) {
					val = true;
					return true;
				}
			}
		}
		//could not parse
		val = defaultVal;
		return false;
	}
}
