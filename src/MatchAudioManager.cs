using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The match announcer. Notices (flag taken, dropped, returned, captured, firewalls broken,
/// victory, defeat) are queued and played one after another on this object's AudioSource, so
/// events that happen together are not spoken over each other.
/// </summary>
public class MatchAudioManager : MonoBehaviour
{
	public AudioSource noticeAudioSource;
	// Notices still waiting beyond this are dropped, oldest first
	public int maxQueuedNotices = 4;

	public AudioClip yourTeamTookFlagNoticeSfx;
	public AudioClip enemyTeamTookFlagNoticeSfx;
	public AudioClip yourTeamDroppedFlagNoticeSfx;
	public AudioClip enemyTeamDroppedFlagNoticeSfx;
	public AudioClip yourTeamReturnedFlagNoticeSfx;
	public AudioClip enemyTeamReturnedFlagNoticeSfx;
	public AudioClip yourTeamCapturedFlagNoticeSfx;
	public AudioClip enemyTeamCapturedFlagNoticeSfx;
	public AudioClip yourTeamBrokeFirstFirewallNoticeSfx;
	public AudioClip enemyTeamBrokeFirstFirewallNoticeSfx;
	public AudioClip yourTeamBrokeSecondFirewallNoticeSfx;
	public AudioClip enemyTeamBrokeSecondFirewallNoticeSfx;
	public AudioClip victoryNoticeSfx;
	public AudioClip defeatNoticeSfx;

	private Queue<AudioClip> noticeQueue = new Queue<AudioClip>();

	public void QueueNoticeSound(AudioClip notice)
	{
		// The server has no one to speak to.
		if (notice == null || UDPManager.isServer == true)
		{
			return;
		}

		// The same notice twice in a row says nothing new.
		if (noticeQueue.Count > 0 && noticeQueue.ToArray()[noticeQueue.Count - 1] == notice)
		{
			return;
		}

		noticeQueue.Enqueue(notice);
		while (noticeQueue.Count > maxQueuedNotices)
		{
			noticeQueue.Dequeue();
		}
	}

	void Update()
	{
		if (noticeQueue.Count == 0)
		{
			return;
		}

		if (noticeAudioSource == null)
		{
			noticeAudioSource = GetComponent<AudioSource>();
			if (noticeAudioSource == null)
			{
				return;
			}
		}

		if (!noticeAudioSource.isPlaying)
		{
			noticeAudioSource.clip = noticeQueue.Dequeue();
			noticeAudioSource.Play();
		}
	}
}
