/*
 * Runs a two-keystroke quick voice menu. Setting inputOpenVGS makes Update call OpenVGS, which
 * opens only when the menu is idle, chat is inactive and a HUD, loadout or post-game panel is
 * showing. Update then appends typed characters, keeping at most two. The first character picks a
 * category and lists its commands. The first two together pick an InputEntry, whose id indexes
 * vgsOutputEntries for the text to send as a communication RPC. CloseVGS clears the HUD text and
 * restores the saved input state one frame later, moving Status from idle through
 * listeningForCategory, listenForCommand and disabling back to idle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class VGS : MonoBehaviour {

	public VGS.Status currentStatus;

	public bool inputOpenVGS;
	
	public HUDManager hudMgr;

	public InputManager inputMgr;

	public VGS.InputEntry[] vgsInputEntries;
	
	public VGS.OutputEntry[] vgsOutputEntries;
	
	public VGS.CategoryEntry[] vgsCategoryEntries;
	
	/// <summary>
	/// Set by OpenCategory; ShowCommandList reads its key and title, so it must be set before the
	/// list is shown.
	/// </summary>
	private VGS.CategoryEntry currentCategoryEntry;

	private InputManager.InputState lastInputState;

	/// <summary>
	/// Holds at most two characters: the category letter, then the command letter.
	/// </summary>
	private string currentInputString = string.Empty;

	/// <summary>
	/// The inputString seen on the previous listening frame, used to ignore a repeat of the same
	/// string.
	/// </summary>
	private string lastKey = string.Empty;
	
	// Use this for initialization
	private void Start () 
	{
		this.Initialize();
	}
	
	private void Initialize()
	{
		// Replaces any inspector-set category and input arrays with fixed tables. vgsOutputEntries
		// is not rebuilt here, so its inspector contents supply the text for every id.
		this.vgsCategoryEntries = new VGS.CategoryEntry[7];
		this.vgsInputEntries = new VGS.InputEntry[32];
		this.vgsCategoryEntries[0] = new VGS.CategoryEntry("a", "Attack");
		this.vgsCategoryEntries[1] = new VGS.CategoryEntry("d", "Defend");
		this.vgsCategoryEntries[2] = new VGS.CategoryEntry("s", "Self");
		this.vgsCategoryEntries[3] = new VGS.CategoryEntry("w", "Warn");
		this.vgsCategoryEntries[4] = new VGS.CategoryEntry("r", "Request");
		this.vgsCategoryEntries[5] = new VGS.CategoryEntry("v", "Response");
		this.vgsCategoryEntries[6] = new VGS.CategoryEntry("g", "Global");
		// Each key is a category letter followed by a command letter, and id indexes
		// vgsOutputEntries. Array slot and id need not match, and keys can share an id: slot 30
		// holds ga with id 22, the same id as va.
		this.vgsInputEntries[0] = new VGS.InputEntry(0, "af");
		this.vgsInputEntries[1] = new VGS.InputEntry(1, "ab");
		this.vgsInputEntries[2] = new VGS.InputEntry(2, "ac");
		this.vgsInputEntries[3] = new VGS.InputEntry(3, "df");
		this.vgsInputEntries[4] = new VGS.InputEntry(4, "db");
		this.vgsInputEntries[5] = new VGS.InputEntry(5, "dc");
		this.vgsInputEntries[6] = new VGS.InputEntry(6, "sa");
		this.vgsInputEntries[7] = new VGS.InputEntry(7, "sd");
		this.vgsInputEntries[8] = new VGS.InputEntry(8, "sf");
		this.vgsInputEntries[9] = new VGS.InputEntry(9, "ss");
		this.vgsInputEntries[10] = new VGS.InputEntry(10, "sh");
		this.vgsInputEntries[14] = new VGS.InputEntry(14, "wf");
		this.vgsInputEntries[15] = new VGS.InputEntry(15, "we");
		this.vgsInputEntries[16] = new VGS.InputEntry(16, "ws");
		this.vgsInputEntries[18] = new VGS.InputEntry(18, "rs");
		this.vgsInputEntries[19] = new VGS.InputEntry(19, "vg");
		this.vgsInputEntries[20] = new VGS.InputEntry(20, "vd");
		this.vgsInputEntries[21] = new VGS.InputEntry(21, "vs");
		this.vgsInputEntries[22] = new VGS.InputEntry(22, "va");
		this.vgsInputEntries[24] = new VGS.InputEntry(24, "vt");
		this.vgsInputEntries[26] = new VGS.InputEntry(26, "gs");
		this.vgsInputEntries[27] = new VGS.InputEntry(27, "gg");
		this.vgsInputEntries[28] = new VGS.InputEntry(28, "gh");
		this.vgsInputEntries[29] = new VGS.InputEntry(29, "gb");
		this.vgsInputEntries[30] = new VGS.InputEntry(22, "ga");
		this.vgsInputEntries[23] = new VGS.InputEntry(24, "gt");
		this.vgsInputEntries[25] = new VGS.InputEntry(30, "gw");
		this.vgsInputEntries[11] = new VGS.InputEntry(11, "gy");
		this.vgsInputEntries[12] = new VGS.InputEntry(12, "gn");
		this.vgsInputEntries[13] = new VGS.InputEntry(11, "vy");
		this.vgsInputEntries[17] = new VGS.InputEntry(12, "vn");
		this.vgsInputEntries[31] = new VGS.InputEntry(31, "gr");

		this.SaveFile();
	}

	private void SaveFile()
	{

	}

	private void LoadFile()
	{

	}

	private void OpenCategory(int categoryIndex)
	{
		this.currentStatus = VGS.Status.listenForCommand;
        this.currentCategoryEntry = this.vgsCategoryEntries[categoryIndex];
	}

    private void CheckForCategory()
	{
		// The first typed character is compared case-insensitively with each category key's first
		// character, and the first match opens that category. An unmatched letter leaves the
		// status unchanged. The next key then makes two characters, so CheckForCommand finds no
		// entry and closes the menu.
		char[] typedChars = this.currentInputString.ToLower().ToCharArray();
		for (int i = 0; i < this.vgsCategoryEntries.Length; i++)
		{
            if (typedChars[0] == this.vgsCategoryEntries[i].key.ToLower().ToCharArray()[0])
			{
				this.OpenCategory(i);
				this.ShowCommandList();
				break;
			}
		}

		// When two characters arrive together, for example af in one frame, the command is
		// resolved at once without waiting for another key.
		if (typedChars.Length > 1)
		{
			this.CheckForCommand();
		}
	}

	private void CheckForCommand()
	{
		// Requires at least two typed characters, which both callers ensure. Every entry with a
		// matching key, ignoring case, is executed. The menu then closes whether or not any entry
		// matched.
		string commandKey = this.currentInputString.Substring(0, 2).ToLower();
		for (int i = 0; i < this.vgsInputEntries.Length; i++)
		{
			if (commandKey == this.vgsInputEntries[i].keyString.ToLower())
			{
                this.ExecuteCommand(this.vgsOutputEntries[this.vgsInputEntries[i].id]);
			}
		}

        this.CloseVGS();
	}

	private void ExecuteCommand(VGS.OutputEntry outputToExecute)
	{
        MenuManager.CommunicationEntry communication = new MenuManager.CommunicationEntry();
        // A first letter g in either case marks the message global; every other category sends a
        // non-global message.
        if (this.currentInputString.Substring(0, 1).ToUpper() == "G")
        {
            communication.isGlobal = true;
        }
        else
        {
            communication.isGlobal = false;
        }
        communication.message = outputToExecute.textOutput;
        // The command tag is V plus the typed keys in upper case, so typing ws gives VWS.
        communication.messageCommand = "V" + this.currentInputString.ToUpper();
        communication.senderName = CombatManager._localPlayerMgr.pilotName;
        communication.senderTeam = CombatManager._localPlayerMgr.playerTeam;

        // Queues the serialized entry as an OnClientCommunicationEvent RPC on syncer id 0, with
        // the sender's name and team read from the local player.
        NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnClientCommunicationEvent", NetworkSerializer.sClass(communication, typeof(MenuManager.CommunicationEntry)));
	}

    public void OpenVGS()
	{
		// When any condition fails, inputOpenVGS stays true, so Update retries the open on every
		// frame until it succeeds.
		if (this.currentStatus == VGS.Status.idle && this.inputMgr.menuMgr.currentChatInputState == MenuManager.ChatInputState.inactive && (this.inputMgr.menuMgr.currentPanel == this.inputMgr.menuMgr.UIHeadsUpDisplayPanel || this.inputMgr.menuMgr.currentPanel == this.inputMgr.menuMgr.UILoadoutPanel || this.inputMgr.menuMgr.currentPanel == this.inputMgr.menuMgr.UIPostGamePanel))
		{
            // Saved here so DelayedInputEnable can restore it after the menu closes.
            this.lastInputState = this.inputMgr.currentInputState;
			this.currentStatus = VGS.Status.listeningForCategory;
			this.currentInputString = string.Empty;
            this.ShowCategoryList();
            // Keeps the keyboard disabled while the menu reads keys; the state is restored one
            // frame after CloseVGS.
            this.inputMgr.currentInputState = InputManager.InputState.keyboardDisabled;
			this.inputOpenVGS = false;
        }
	}

    private void ShowCategoryList()
    {
        string text = "Quick Voice System:";
        for (int i = 0; i < this.vgsCategoryEntries.Length; i++)
        {
            // Each line shows the upper-cased key and the title, for example A : Attack.
            text = text + "\n" + this.vgsCategoryEntries[i].key.ToUpper() + " : " + this.vgsCategoryEntries[i].title;
        }
        this.hudMgr.UpdateVGSText(text);
    }

	private void ShowCommandList()
	{
		string text = this.currentCategoryEntry.title + ":";
        for (int i = 0; i < this.vgsInputEntries.Length; i++)
        {
            char[] keyChars = this.vgsInputEntries[i].keyString.ToCharArray();
            // Picks entries whose first key letter equals the current category key. The match is
            // case-sensitive here, unlike CheckForCategory, so the keys must keep the lowercase
            // form used in Initialize.
            if (keyChars[0] == this.currentCategoryEntry.key.ToCharArray()[0])
            {
                string commandLetter = keyChars[1].ToString().ToUpper();
                text = string.Concat(new object[]
                {
                    text,
                    "\n",
                    commandLetter,
                    " : ",
                    this.vgsOutputEntries[this.vgsInputEntries[i].id].textOutput
                });
            }
        }
		this.hudMgr.UpdateVGSText(text);
    }

    public void CloseVGS()
	{
        // The disabling status makes Update ignore keys and stops OpenVGS from reopening until the
        // coroutine finishes.
        this.currentStatus = VGS.Status.disabling;
        this.currentInputString = string.Empty;
        this.hudMgr.UpdateVGSText(string.Empty);
        base.StartCoroutine(this.DelayedInputEnable());
	}

    private IEnumerator DelayedInputEnable()
    {
        // Waits one frame before restoring the saved input state and returning to idle.
        yield return null;
        this.inputMgr.currentInputState = this.lastInputState;
        this.currentStatus = VGS.Status.idle;
    }

	// Update is called once per frame
	private void Update()
	{
        if (this.currentStatus == VGS.Status.listeningForCategory || this.currentStatus == VGS.Status.listenForCommand)
        {
            // Input.inputString holds the characters typed this frame. Because lastKey is updated
            // even on empty frames, pressing the same letter again after a gap still counts.
            if (Input.inputString != this.lastKey)
            {
                if (Input.inputString != string.Empty)
                {
                    this.currentInputString += Input.inputString;
                    // Keeps only the first two characters; for example, af followed by x stays af.
                    if (this.currentInputString.Length > 2)
                    {
                        this.currentInputString = this.currentInputString.Substring(0, 2);
                    }
                    if (this.currentStatus == VGS.Status.listeningForCategory)
                    {
                        this.CheckForCategory();
                    }
                    else
                    {
                        if (this.currentStatus == VGS.Status.listenForCommand)
                        {
                            this.CheckForCommand();
                        }
                    }
                }
                this.lastKey = Input.inputString;
            }
		}

        if (this.inputOpenVGS)
        {
            this.OpenVGS();
        }
	}

	/// <summary>
	/// idle means closed, the two listening states wait for the first and second key, and disabling
	/// means closed with the input restore still pending.
	/// </summary>
	public enum Status
	{
		idle,
		listeningForCategory,
		listenForCommand,
		disabling
    }

	[Serializable]
	public class OutputEntry
	{
		/// <summary>
		/// Sent as the message and listed in the command menu; selected by InputEntry.id.
		/// </summary>
		public string textOutput;

		public AudioClip audioClip;
	}

	[Serializable]
    public class CategoryEntry
	{
		public string key;

		public string title;

        public CategoryEntry(string Key, string Title)
		{
			this.key = Key;
			this.title = Title;
		}
	}

	[Serializable]
	public class InputEntry
	{
		public int id;

		public string keyString;

		public InputEntry(int Id, string KeyString)
		{
			this.id = Id;
			this.keyString = KeyString;
		}
	}
}
