/*
 * Submits and fetches challenge leaderboard scores through HTTP form posts. The static entry
 * points start coroutines on the instance set in Awake, so a LeaderboardManager must exist and
 * have woken before any call. Each response is newline-separated records whose fields are joined
 * by "::". LeaderboardEntry parses each record into an index, a username, a formatted score and
 * checkpoint times, and the results go to the caller's delegate. Every request turns spaces in the
 * leaderboard title into underscores.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class LeaderboardManager : MonoBehaviour {

    /// <summary>
    /// Null until Awake runs; if several managers exist, the last one to wake wins.
    /// </summary>
    public static LeaderboardManager instance = null;

    public class LeaderboardEntry
    {
        public int index = -1;
        public string username = string.Empty;
        public string scoreString = string.Empty;
        /// <summary>
        /// Left null by the parameterless and three-argument constructors; only the parsing
        /// constructor fills it.
        /// </summary>
        public float[] checkpointTimes;

        public LeaderboardEntry()
        {

        }

        /// <summary>
        /// Expects "index::username::time::checkpoints", for example "3::name::65.5::10.2,30.1".
        /// That gives index 3 and checkpoint times {10.2, 30.1}, and the time becomes a string
        /// through FormatTimerToMilliSeconds. Fewer than four fields or an unparsable number
        /// throws.
        /// </summary>
        public LeaderboardEntry( string phpText )
        {
            
            string[] phpParts = phpText.Split(new string[]{"::"},System.StringSplitOptions.None);
            // Invariant culture makes "65.5" parse the same on machines whose locale uses a comma
            // decimal.
            string newScoreString = PRIRITIX_Utilities.FormatTimerToMilliSeconds( float.Parse( phpParts[2], CultureInfo.InvariantCulture ) );
            string[] checkpointParts = phpParts[3].Split(new string[]{","},System.StringSplitOptions.None);

            

            // Only the first element is compared, so "none" gives an empty array and any other
            // text must be all numbers.
            if ( checkpointParts[0] == "none" )
                checkpointTimes = new float[0];
            else
            {
                checkpointTimes = new float[ checkpointParts.Length ];
                
                for ( int i = 0; i < checkpointParts.Length; i++ )
                {
                    checkpointTimes[i] = float.Parse(checkpointParts[i], CultureInfo.InvariantCulture);
                }
            }
            

            index = int.Parse( phpParts[0] );
            username = phpParts[1];
            scoreString = newScoreString;
        }

        public LeaderboardEntry( int Index, string Username, string  ScoreString )
        {
            index = Index;
            username = Username;
            scoreString = ScoreString;
        }
        
        
    }

	void Awake()
	{
	    instance = this;
	}

	// Use this for initialization
	public void Start () {
		
	}

	
	/// <summary>
	/// Builds one "index. username : score" line per entry into a local string.
	/// </summary>
	public void ReceiveScoreDummyMethod( LeaderboardEntry[] leaderboardEntries) {

        string outputText = "Received scores:\n";
        for ( int i = 0; i < leaderboardEntries.Length; i++ )
        {
            outputText += leaderboardEntries[i].index + ". " + leaderboardEntries[i].username + " : " + leaderboardEntries[i].scoreString + "\n";
        }
	}
	
	
	
	public static void SendScore( string leaderboardTitle, float challengeTimerTime, string checkpointTimes, PRIRITIX_Utilities.VoidDelegte methodToReceiveData = null ) {
		// Throws if no LeaderboardManager has run Awake, since instance is null then.
		instance.StartCoroutine( SendScoreRoutine( leaderboardTitle, challengeTimerTime, checkpointTimes, methodToReceiveData ) );
	}
	
	public static IEnumerator SendScoreRoutine(string leaderboardTitle, float challengeTimerTime, string checkpointTimes, PRIRITIX_Utilities.VoidDelegte confirmMethod = null) {
		
		// An accountId of -1 means not logged in. Nothing is sent and confirmMethod is never
		// called.
		if (Sys.accountId == -1)
		{
			Debug.Log( "Did not submit to leaderboards because we're not logged in." );
			yield break;
		}	
		
	    WWWForm form = new WWWForm();
	    form.AddField("challengetitle", leaderboardTitle.Replace(" ","_"));
	    form.AddField("userid", Sys.accountId.ToString());
        form.AddField("username", CombatManager._localPlayerMgr.displayName );
        form.AddField("kit", CombatManager._localPlayerMgr.loadoutMgr.GetCurrentLoadoutString() );
        // Invariant culture keeps a dot decimal in the submitted time whatever the player's
        // locale.
        form.AddField("challengetime", challengeTimerTime.ToString(CultureInfo.InvariantCulture) ); //old style time
        form.AddField("checkpoints", checkpointTimes );
        form.AddField("clientver", Sys.buildVersion.ToString());
	      
	    
	    WWW download = new WWW("http://leaderboards.game.example/submitscore.php", form);
		if(download == null) {yield break;}
		
	    // The coroutine waits for the request to finish. confirmMethod is then called without
	    // looking at the response.
	    yield return download;
		
		if ( confirmMethod != null )
			confirmMethod();
	}
	
	
	public delegate void ReceiveScoresDelegate(LeaderboardEntry[] leaderboardEntries);
	
	public static void ReadScores(string leaderboardTitle, int offset, int count, ReceiveScoresDelegate methodToReceiveData ) {
		instance.StartCoroutine( ReadScoresRoutine( leaderboardTitle,  offset,  count, methodToReceiveData) );
	}
	
	public static IEnumerator ReadScoresRoutine(string leaderboardTitle, int offset, int count, ReceiveScoresDelegate methodToReceiveData) {
		
	    WWWForm form = new WWWForm();
	    form.AddField("challengetitle", leaderboardTitle.Replace(" ","_"));
	    form.AddField("offset", offset.ToString());
	    form.AddField("count", count.ToString());
	    
	    WWW download = new WWW("http://leaderboards.game.example/getscores.php", form);
		if(download == null) {yield break;}
		
	    yield return download;
	    
	    // Splits on '\n' and drops the last element, which a trailing newline leaves empty. For
	    // example, "a\nb\n" gives ["a","b",""] and two entries, and an empty response gives no
	    // entries.
	    string[] textEntries = download.text.Split( new char[1] {"\n"[0]} );
	    
	    
	    LeaderboardEntry[] dataOutput = new LeaderboardEntry[textEntries.Length-1];
	    
	    for ( int i = 0; i < textEntries.Length-1; i++ )
	    {
	        dataOutput[i] = new LeaderboardEntry(textEntries[i]);
	    }
	      
	    methodToReceiveData(dataOutput);
	}
	
	
	//------SINGLE SCORE-------
	public delegate void ReceiveScoreDelegate(LeaderboardEntry leaderboardEntries);
	
	public static void ReadScore(string leaderboardTitle, int userId, ReceiveScoreDelegate methodToReceiveData, bool getNextBest = false ) {
		instance.StartCoroutine( ReadScoreRoutine( leaderboardTitle, userId, methodToReceiveData, getNextBest) );
	}
	
	public static IEnumerator ReadScoreRoutine(string leaderboardTitle, int userId, ReceiveScoreDelegate methodToReceiveData, bool getNextBest = false) {
		
	    WWWForm form = new WWWForm();
	    form.AddField("challengetitle", leaderboardTitle.Replace(" ","_"));
	    form.AddField("userid", userId.ToString() );
	    
	    if ( getNextBest )
	    	form.AddField("getnext", "1" );
	    else
	    	form.AddField("getnext", "0" );
	    
	    WWW download = new WWW("http://leaderboards.game.example/getscore.php", form);
		if(download == null) {yield break;}
		
	    yield return download;
	    
	    string[] textEntries = download.text.Split( new char[1] {"\n"[0]} );
	    
	    
	    LeaderboardEntry dataOutput = new LeaderboardEntry();
	    
	    // Every line is parsed, but only the last one is kept. If there are no lines, the default
	    // entry with index -1 and empty strings is delivered.
	    for ( int i = 0; i < textEntries.Length-1; i++ )
	    {
	        dataOutput = new LeaderboardEntry(textEntries[i]);
	    }
	      
	    methodToReceiveData(dataOutput);
	}

}
