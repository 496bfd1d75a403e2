/*
 * Drives a floating tag over a damageable target, with name text, a health bar shaded from 0–100
 * values, and a timed message. Start hides the tag and gives the bar its own material copy, so
 * team recoloring doesn't tint other users of the source material. Visibility flips all elements
 * together via isCurrentlyVisible, while Update expires the message.
 */
using UnityEngine;

public class UINameTag : FieldIcon
{
	public Damageable targetDamageable;
	/// <summary>
	/// Null when the target is not a PlayerManager.
	/// </summary>
	public PlayerManager playerMgr { get { return targetDamageable as PlayerManager; } }

	public UnityEngine.UI.Text nameText;

	public UnityEngine.UI.Image healthBarImage;

	public UnityEngine.UI.RawImage background;

	public UnityEngine.UI.Image commIconImage;

	public UnityEngine.UI.Text commText;

	public float commTextDuration = 5f;

	private float commTextTimer;

	private bool healthBarEnabled = true;

	private Material healthBarMat;

	public HealthBarType healthBarType;

	public enum HealthBarType
	{
		player = 0,
		deployable = 1
	}

	public override void SetTeamColor()
	{
		// Copies lazily in case this runs before Start.
		if (healthBarMat == null)
		{
			healthBarMat = new Material(healthBarImage.material);
			healthBarImage.material = healthBarMat;
		}
		// Team match with the local player means friendly; deployables get the lowkey shade.
		if (base.team == CombatManager._localPlayerMgr.team)
		{
			if (healthBarType == HealthBarType.player)
			{
				healthBarMat.color = friendlyColor;
			}
			else
			{
				healthBarMat.color = friendlyLowkeyColor;
			}
		}
		else if (healthBarType == HealthBarType.player)
		{
			healthBarMat.color = enemyColor;
		}
		else
		{
			healthBarMat.color = enemyLowkeyColor;
		}
	}

	public void Start()
	{
		HideVisuals();
		healthBarMat = new Material(healthBarImage.material);
		healthBarImage.material = healthBarMat;
	}

	public void ShowCommText(string newText)
	{
		commText.text = newText;
		commTextTimer = commTextDuration;
		// While hidden, the message is only stored; ShowVisuals reveals it if the timer is still
		// running.
		if (isCurrentlyVisible)
		{
			commIconImage.enabled = (commText.enabled = true);
		}
	}

	private void HideCommText()
	{
		commText.enabled = (commIconImage.enabled = false);
	}

	private void Update()
	{
		if (commTextTimer > 0f)
		{
			commTextTimer -= Time.deltaTime;
			// Reset to zero so the outer check stops until the next message.
			if (commTextTimer < 0f)
			{
				HideCommText();
				commTextTimer = 0f;
			}
		}
	}

	public override void ShowVisuals()
	{
		if (!isCurrentlyVisible)
		{
			// Only read when showing, so ToggleHealthBar doesn't affect an already visible bar.
			if (healthBarEnabled)
			{
				healthBarImage.enabled = true;
			}
			bool visible = (isCurrentlyVisible = true);
			background.enabled = visible;
			nameText.enabled = visible;
			if (commTextTimer > 0f)
			{
				visible = (commIconImage.enabled = true);
				commText.enabled = visible;
			}
		}
	}

	public override void HideVisuals()
	{
		if (isCurrentlyVisible)
		{
			bool visible = (commIconImage.enabled = false);
			commText.enabled = visible;
			isCurrentlyVisible = visible;
			background.enabled = visible;
			nameText.enabled = visible;
			healthBarImage.enabled = visible;
		}
	}

	public void ToggleHealthBar(bool shouldShow)
	{
		healthBarEnabled = shouldShow;
	}

	public override void UpdateScreenPosition(Vector3 newWorldPos)
	{
		// Negative z parks the tag at hiddenPosition; otherwise x and y become its anchored
		// position.
		if (newWorldPos.z < 0f)
		{
			myRectTransform.anchoredPosition = hiddenPosition;
		}
		else
		{
			myRectTransform.anchoredPosition = new UnityEngine.Vector2(newWorldPos.x, newWorldPos.y);
		}
	}

	public void UpdateNametag(string newName)
	{
		nameText.text = newName;
	}

	public void UpdateHealthBar(float newHealth, float newSoftHealth = 0f)
	{
		// Percentages become fractions, so 75 sets _Progress to 0.75.
		newHealth /= 100f;
		newSoftHealth /= 100f;
		healthBarImage.material.SetFloat("_Progress", newHealth);
		healthBarImage.material.SetFloat("_SoftProgress", newSoftHealth);
	}
}
