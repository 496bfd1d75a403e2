/*
 * Shows one challenge as a menu list row and hands itself to a menu callback when clicked. SetData
 * fills the name and type labels, or shows None for a null challenge, and must run before OnClick,
 * which calls the stored callback.
 */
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

	public void SetData(ChallengeInfo newChallengeInfo, MenuManager.MenuManagerSetChallengeCallback menuMgrCallback)
	{
		if(newChallengeInfo != null)
		{
			//For tutorial challenges, prefix with label
			if(newChallengeInfo.challenge.challengeType == Challenge.ChallengeType.tutorial)
			{
				serverNameText.text = "Tutorial: " + newChallengeInfo.challenge.challengeName;
			}
			else
			{
				serverNameText.text = newChallengeInfo.challenge.challengeName;
			}
			playerCountText.text = newChallengeInfo.challenge.challengeType.ToString().ToUpper();
		}
		else
		{	//no challenge
			serverNameText.text = "None";
			playerCountText.text = string.Empty;
		}
		challengeInfo = newChallengeInfo;
		joinCallback = menuMgrCallback;
	}


	public override void OnClick()
	{
		// Passes the row itself, so the callback reads challengeInfo from it, which is null when
		// the row shows None.
		joinCallback(this);
	}


}
