using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A weapon or equipment tile of the loadout menu: the current four slots and the choices of the
/// selection grid. Weapons and equipment get different colours; a slot changed during a match
/// shows its notice (the change applies at the next respawn).
/// </summary>
public class EquippableBlock : MonoBehaviour
{
	public Text nameText;
	public Image thumbnailImage;
	public Image backgroundImage;
	public Text noticeText;

	public Color weaponColor = new Color(1f, 0.55f, 0.2f);
	public Color equipmentColor = new Color(0.3f, 0.7f, 1f);
	// Alpha of a tile that cannot be picked (the item already in the other slot)
	public float unselectableAlpha = 0.3f;

	public void SetLocalPosition(float x, float y)
	{
		transform.localPosition = new Vector3(x, y, 0f);
	}

	public void SetVisuals(string newName, Sprite newThumbnail, bool isWeapon, bool hasChanged)
	{
		if (nameText != null)
		{
			nameText.text = newName;
		}
		if (thumbnailImage != null)
		{
			thumbnailImage.sprite = newThumbnail;
		}
		if (backgroundImage != null)
		{
			backgroundImage.color = isWeapon ? weaponColor : equipmentColor;
		}
		if (noticeText != null)
		{
			noticeText.gameObject.SetActive(hasChanged);
		}
	}

	public void SetSelectable(bool isSelectable)
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.interactable = isSelectable;
		}

		if (thumbnailImage != null)
		{
			Color c = thumbnailImage.color;
			c.a = isSelectable ? 1f : unselectableAlpha;
			thumbnailImage.color = c;
		}
	}
}
