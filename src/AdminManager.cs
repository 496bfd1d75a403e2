using UnityEngine;

/// <summary>
/// Decides who may run the server-admin console commands (m.start, m.end, m.challenge, m.log).
/// Admins are listed by pilot name, comma separated, under [Server] Admins in server.ini, and in
/// the inspector list. A test server lets anyone; its callers check that themselves.
/// </summary>
public class AdminManager : MonoBehaviour
{
	public string[] adminNames;

	void Start()
	{
		if (UDPManager.isServer == true && ConfigManager.ini != null)
		{
			// Written once so server owners find the key to fill in.
			ConfigManager.ini.Open(ConfigManager.configFilepath);
			ConfigManager.SetDefault("Server", "Admins", string.Empty);
			ConfigManager.ini.Close();
		}
	}

	public bool IsAdmin(string pilotName)
	{
		if (string.IsNullOrEmpty(pilotName))
		{
			return false;
		}

		string name = pilotName.Trim();

		if (adminNames != null)
		{
			for (int i = 0; i < adminNames.Length; i++)
			{
				if (string.Equals(adminNames[i].Trim(), name, System.StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
		}

		if (ConfigManager.ini == null)
		{
			return false;
		}

		// ReadString gives the text "null" for a missing key: that is nobody.
		string list = ConfigManager.ReadString("Server", "Admins");
		if (list == "null")
		{
			return false;
		}

		string[] configured = list.Split(',');
		for (int i = 0; i < configured.Length; i++)
		{
			if (configured[i].Trim() != string.Empty && string.Equals(configured[i].Trim(), name, System.StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
}
