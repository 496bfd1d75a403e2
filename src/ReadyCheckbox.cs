/*
 * SetStatus shows or hides only the checkmark, while ToggleActive also hides the background.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReadyCheckbox : MonoBehaviour {
	
	public Image checkmark;
	public Image background;

	public void SetStatus(bool isOn) {
		checkmark.enabled = isOn;
	}
	
	public void ToggleActive(bool shouldBeActive) {
		// Reactivating also turns the checkmark on, whatever SetStatus last set.
		checkmark.enabled = background.enabled = shouldBeActive;
	}
}
