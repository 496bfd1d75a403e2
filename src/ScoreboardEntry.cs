using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// One row of the scoreboard or of the post-game screen. The server sends the rows as a
/// ScorePayload (OnUpdateScoreboardData) and, after a match, a PostGamePayload
/// (OnReceivePostGameData); MenuManager hands each entry to a row.
/// </summary>
public class ScoreboardEntry : MonoBehaviour
{
	[ProtoContract(SkipConstructor = true)]
	public class ScoreEntryData
	{
		[ProtoMember(1)]
		public string name;
		[ProtoMember(2)]
		public int ping;
		[ProtoMember(3)]
		public int score;
		[ProtoMember(4)]
		public float raceTime;
		[ProtoMember(5)]
		public int team;
		[ProtoMember(6)]
		public bool isReady;

		public ScoreEntryData(string Name, int Ping, int Score, int Team)
		{
			name = Name;
			ping = Ping;
			score = Score;
			raceTime = 9999;
			team = Team;
		}

		// Challenge mode ranks by best race time instead of score
		public ScoreEntryData(string Name, int Ping, float RaceTime, int Team)
		{
			name = Name;
			ping = Ping;
			raceTime = RaceTime;
			team = Team;
		}
	}

	/// <summary>
	/// The senders fill a fixed array and leave the end null; only the filled entries travel, and
	/// the received array is never null.
	/// </summary>
	[ProtoContract]
	public class ScorePayload
	{
		public ScoreEntryData[] scoreEntries;

		[ProtoMember(1)]
		private ScoreEntryData[] packedEntries
		{
			get { return PackEntries(scoreEntries); }
			set { scoreEntries = value ?? new ScoreEntryData[0]; }
		}

		private ScorePayload()
		{
			scoreEntries = new ScoreEntryData[0];
		}

		public ScorePayload(ScoreEntryData[] ScoreEntries)
		{
			scoreEntries = ScoreEntries ?? new ScoreEntryData[0];
		}
	}

	[ProtoContract]
	public class PostGamePayload
	{
		public ScoreEntryData[] scoreEntries;

		[ProtoMember(1)]
		private ScoreEntryData[] packedEntries
		{
			get { return PackEntries(scoreEntries); }
			set { scoreEntries = value ?? new ScoreEntryData[0]; }
		}

		[ProtoMember(2)]
		public int winnerTeam;

		private PostGamePayload()
		{
			scoreEntries = new ScoreEntryData[0];
		}

		public PostGamePayload(ScoreEntryData[] ScoreEntries, int WinnerTeam)
		{
			scoreEntries = ScoreEntries ?? new ScoreEntryData[0];
			winnerTeam = WinnerTeam;
		}
	}

	static ScoreEntryData[] PackEntries(ScoreEntryData[] entries)
	{
		List<ScoreEntryData> packed = new List<ScoreEntryData>();
		if (entries != null)
		{
			for (int i = 0; i < entries.Length; i++)
			{
				if (entries[i] != null)
				{
					packed.Add(entries[i]);
				}
			}
		}
		return packed.ToArray();
	}

	public Text nameText;
	public Text pingText;
	public Text scoreText;
	public Color normalColor = Color.white;
	public Color localPlayerColor = new Color(0.63f, 0.82f, 1f);

	public void UpdateVisuals(ScoreEntryData data, bool showRaceTime = false)
	{
		gameObject.SetActive(true);

		SetText(nameText, data.name);
		SetText(pingText, data.ping.ToString());
		if (showRaceTime)
		{
			SetText(scoreText, PRIRITIX_Utilities.FormatTimerToMilliSeconds(data.raceTime));
		}
		else
		{
			SetText(scoreText, data.score.ToString());
		}

		if (nameText != null)
		{
			bool isLocal = CombatManager._localPlayerMgr != null && data.name == CombatManager._localPlayerMgr.pilotName;
			nameText.color = isLocal ? localPlayerColor : normalColor;
		}
	}

	public void HideVisuals()
	{
		SetText(nameText, string.Empty);
		SetText(pingText, string.Empty);
		SetText(scoreText, string.Empty);
		gameObject.SetActive(false);
	}

	void SetText(Text target, string value)
	{
		if (target != null)
		{
			target.text = value;
		}
	}
}
