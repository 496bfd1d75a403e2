// Stand-in for Unity's master server, in the HTTP format of the engine stand-in's MasterServer
// (stubs/UnityEngine/UI/Networking.cs): register, unregister, list; hosts kept in memory by guid.
using System;
using System.Collections.Generic;
using System.Text;

public static class MasterServerRoute
{
	static readonly Dictionary<string, string[]> s_Hosts = new Dictionary<string, string[]>();

	public static void Handle(ServersProgram.Request r)
	{
		string type = r.Field("gameType") ?? string.Empty, guid = r.Field("guid") ?? string.Empty;
		lock (s_Hosts)
		{
			if (r.Path == "/register")
			{
				if (type.Length == 0 || (r.Field("gameName") ?? "").Length == 0 || guid.Length == 0)
				{
					r.Log("register refused " + r.Fields("gameType", "gameName", "guid"));
					r.Reply(400, "text/plain", "ERROR gameType, gameName and guid are needed");
					return;
				}
				// gameType, gameName, comment, ip, port, connectedPlayers, playerLimit, useNat, passwordProtected, guid
				s_Hosts[guid] = new string[] { type, r.Field("gameName"), r.Field("comment") ?? "", r.Context.Request.RemoteEndPoint.Address.ToString(),
					r.Field("port") ?? "0", r.Field("players") ?? "0", r.Field("limit") ?? "0", r.Field("nat") ?? "0", r.Field("password") ?? "0", guid };
				r.Log("register " + r.Fields("gameType", "gameName", "comment", "port", "players", "limit", "guid") + " (" + s_Hosts.Count + " hosts)");
				r.Reply(200, "text/plain", "OK");
			}
			else if (r.Path == "/unregister")
			{
				string[] h;
				if (s_Hosts.TryGetValue(guid, out h) && h[0] == type) s_Hosts.Remove(guid);
				r.Log("unregister " + r.Fields("gameType", "guid") + " (" + s_Hosts.Count + " hosts)");
				r.Reply(200, "text/plain", "OK");
			}
			else if (r.Path == "/list")
			{
				StringBuilder sb = new StringBuilder();
				int n = 0;
				foreach (string[] h in s_Hosts.Values)
				{
					if (h[0] != type) continue;
					for (int i = 0; i < h.Length; i++) sb.Append(i > 0 ? "\t" : "").Append(Uri.EscapeDataString(h[i]));
					sb.Append('\n');
					n++;
				}
				r.Log("list " + r.Fields("gameType") + " -> " + n + " hosts");
				r.Reply(200, "text/plain", sb.ToString());
			}
			else
			{
				r.Log("not found");
				r.Reply(404, "text/plain", "Not found");
			}
		}
	}
}
