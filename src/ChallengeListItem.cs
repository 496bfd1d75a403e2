using UnityEngine;
using UnityEngine.UI;

public class ChallengeListItem : ServerListItem {

	public class ChallengeInfo
	{
		public Challenge challenge;

		public ChallengeInfo(Challenge refChallenge)
		{
			challenge = refChallenge;
		}
	}

	public ChallengeInfo challengeInfo;

	MenuManager.MenuManagerSetChallengeCallback joinCallback;

	/// <summary>
	/// A null challenge shows "None" with an empty type line, and it is still stored, so the click
	/// callback can receive an item that has no challenge.
	/// </summary>
	public void SetData(ChallengeInfo newServerInfo, MenuManager.MenuManagerSetChallengeCallback menuMgrCallback)
	{
		if(newServerInfo != null)
		{
			//For tutorial challenges, prefix with label
			if(newServerInfo.challenge.challengeType == Challenge.ChallengeType.tutorial)
			{
				serverNameText.text = "Tutorial: " + newServerInfo.challenge.challengeName;
			}
			else
			{
				serverNameText.text = newServerInfo.challenge.challengeName;
			}
			playerCountText.text = newServerInfo.challenge.challengeType.ToString().ToUpper();
		}
		else
		{	//no challenge
			serverNameText.text = "None";
			playerCountText.text = string.Empty;
		}
		challengeInfo = newServerInfo;
		joinCallback = menuMgrCallback;
	}


	public override void OnClick()
	{
		// Throws if SetData has not given a callback yet.
		joinCallback(this);
	}


}
