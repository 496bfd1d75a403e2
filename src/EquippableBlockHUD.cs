using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A loadout tile of the HUD (slots 1-4 and the flag). The selected one is shown full size and
/// bright; SetActive marks the selection and does not hide the tile.
/// </summary>
public class EquippableBlockHUD : MonoBehaviour
{
	public Text titleText;
	public Image thumbnailImage;
	public Image backgroundImage;

	public Color weaponColor = new Color(1f, 0.55f, 0.2f);
	public Color equipmentColor = new Color(0.3f, 0.7f, 1f);
	public float inactiveAlpha = 0.4f;
	public float inactiveScale = 0.85f;

	private Color baseColor = Color.white;
	private bool isSelected;

	public void SetVisuals(string newTitle, Sprite newThumbnail, bool isWeapon)
	{
		if (titleText != null)
		{
			titleText.text = newTitle;
		}
		if (thumbnailImage != null)
		{
			thumbnailImage.sprite = newThumbnail;
		}
		baseColor = isWeapon ? weaponColor : equipmentColor;
		SetActive(isSelected);
	}

	public void SetActive(bool isActive)
	{
		isSelected = isActive;
		float alpha = isActive ? 1f : inactiveAlpha;

		if (backgroundImage != null)
		{
			backgroundImage.color = new Color(baseColor.r, baseColor.g, baseColor.b, alpha);
		}
		if (thumbnailImage != null)
		{
			Color c = thumbnailImage.color;
			c.a = alpha;
			thumbnailImage.color = c;
		}
		if (titleText != null)
		{
			Color c = titleText.color;
			c.a = alpha;
			titleText.color = c;
		}

		transform.localScale = Vector3.one * (isActive ? 1f : inactiveScale);
	}
}
