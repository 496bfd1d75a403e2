// Stand-in for the game's leaderboard service: best time per user and challenge, kept in memory.
// Answers are lines "rank::username::time::checkpoints\n" (checkpoints comma-joined, "none" when there
// are none), as LeaderboardManager parses them; lower times rank first, rank starts at 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static class Leaderboards
{
	class Score
	{
		public string userId, username, time, checkpoints;
		public double seconds;
	}

	static readonly Dictionary<string, List<Score>> s_Boards = new Dictionary<string, List<Score>>();

	public static void Handle(ServersProgram.Request r)
	{
		string board = r.Field("challengetitle") ?? string.Empty;
		lock (s_Boards)
		{
			List<Score> list;
			if (!s_Boards.TryGetValue(board, out list)) s_Boards[board] = list = new List<Score>();
			if (r.Path == "/submitscore.php") Submit(r, list);
			else if (r.Path == "/getscores.php")
			{
				int offset, count;
				int.TryParse(r.Field("offset"), out offset);
				if (!int.TryParse(r.Field("count"), out count)) count = 10;
				StringBuilder sb = new StringBuilder();
				for (int i = Math.Max(0, offset); i < list.Count && i < offset + count; i++) sb.Append(Line(list, i));
				r.Log("scores " + r.Fields("challengetitle", "offset", "count") + " -> " + Math.Max(0, Math.Min(count, list.Count - offset)) + " lines");
				r.Reply(200, "text/plain", sb.ToString());
			}
			else if (r.Path == "/getscore.php")
			{
				// getnext=0: the user's best; getnext=1: the entry ranked just above it (the last entry if the
				// user has none); nothing when there is no such entry.
				int mine = list.FindIndex(s => s.userId == r.Field("userid"));
				int at = r.Field("getnext") == "1" ? (mine < 0 ? list.Count - 1 : mine - 1) : mine;
				string text = at >= 0 ? Line(list, at) : string.Empty;
				r.Log("score " + r.Fields("challengetitle", "userid", "getnext") + " -> \"" + text.TrimEnd('\n') + "\"");
				r.Reply(200, "text/plain", text);
			}
			else
			{
				r.Log("not found");
				r.Reply(404, "text/plain", "Not found");
			}
		}
	}

	static void Submit(ServersProgram.Request r, List<Score> list)
	{
		Score s = new Score();
		s.userId = r.Field("userid") ?? string.Empty;
		s.username = (r.Field("username") ?? string.Empty).Replace("::", ":").Replace("\n", " ");
		s.time = (r.Field("challengetime") ?? string.Empty).Trim();
		s.checkpoints = (r.Field("checkpoints") ?? string.Empty).Trim();
		if (s.checkpoints.Length == 0) s.checkpoints = "none";
		if (!double.TryParse(s.time, NumberStyles.Float, CultureInfo.InvariantCulture, out s.seconds) || s.userId.Length == 0)
		{
			r.Log("submit refused " + r.Fields("challengetitle", "userid", "challengetime"));
			r.Reply(400, "text/plain", "Error: bad score");
			return;
		}
		int old = list.FindIndex(x => x.userId == s.userId);
		bool better = old < 0 || s.seconds < list[old].seconds;
		if (better)
		{
			if (old >= 0) list.RemoveAt(old);
			int at = list.FindIndex(x => x.seconds > s.seconds);
			list.Insert(at < 0 ? list.Count : at, s);
		}
		r.Log("submit " + r.Fields("challengetitle", "userid", "username", "kit", "challengetime", "checkpoints", "clientver") + (better ? " kept" : " not a best"));
		r.Reply(200, "text/plain", better ? "New best" : "OK");
	}

	static string Line(List<Score> list, int i)
	{
		Score s = list[i];
		return (i + 1) + "::" + s.username + "::" + s.time + "::" + s.checkpoints + "\n";
	}
}
