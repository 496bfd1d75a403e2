using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One row of the rebinding menu. After Set is pressed, the next key, mouse button or wheel move
/// becomes the bind.
/// </summary>
public class ControlSettingsEntry : MonoBehaviour {

	public Text controlTitleText;//set in editor
	public Text bindDisplayText;//set in editor
	public Button setButton;//set in editor
	private bool isSettingBind = false;
	public string controlTitle = "null";
	public string controlId = "null";
	public string controlKey = string.Empty;

	public void SetData(string newControlTitle, string newControlId, string newControlKey)
	{
		controlTitle = newControlTitle;
		controlId = newControlId;
		controlKey = newControlKey;

		controlTitleText.text = controlTitle;
		bindDisplayText.text = newControlKey;
	}

	public void OnSetButton()
	{
		// ignoringInput is static, so while any entry waits for mouse-up, every entry ignores Set.
		if (ignoringInput)
		{
			return;
		}
		bindDisplayText.text = "Press any key or button";
		isSettingBind = true;
		setButton.interactable = false;
		// Skips capture until button 0 is released, so the click on Set itself isn't bound as
		// Mouse0.
		ignoringInput = true;
	}

	private void OnSetNewBind(string newKey)
	{

		// Escape clears the bind to "None" instead of binding Escape.
		if (newKey == "Escape")
		{
			newKey = "None";
		}

		if (newKey.Length == 1)
		{
			newKey = newKey.ToUpper();
		}

		bindDisplayText.text = controlKey = newKey;
		setButton.interactable = true;
		isSettingBind = false;
		// Mouse0 was bound by a press, so its release is swallowed before Set can fire again.
		if (newKey == "Mouse0")
		{
			ignoringInput = true;
		}
		else
		{
			ignoringInput = false;
		}

		GameObject.Find("_Manager").SendMessage("UpdateInputs");
		// Only entries given a title by SetData are persisted, under "Bind_" + controlId.
		if (controlTitle != "null")
		{
			PlayerPrefs.SetString("Bind_" + controlId, newKey);
		}
	}

	KeyCode[] specialKeycodes = // Keycodes that don't show up when the GUI callback is called
	{
		KeyCode.LeftAlt,
		KeyCode.LeftShift,
		KeyCode.LeftControl,
		KeyCode.LeftApple,
		KeyCode.LeftCommand,
		KeyCode.LeftWindows,
		KeyCode.RightAlt,
		KeyCode.RightShift,
		KeyCode.RightControl,
		KeyCode.RightApple,
		KeyCode.RightCommand,
		KeyCode.RightWindows,
		KeyCode.CapsLock
	};

	string lastKey = string.Empty;

	//This prevents a bug where pressing mouse button to exit config menu also rebinds mousedown button
	private static bool ignoringInput = false;//telling us whether or not we need to ignore next mouse up to prevent immediate closure of rebind menu

	void Update()
	{		
		if (ignoringInput)
		{
			if (Input.GetMouseButtonUp(0))
			{				
				ignoringInput = false;
			}
		}
		else if (isSettingBind)
		{
            // Order is modifiers, then wheel, then mouse buttons 0 to 6. The first match wins and
            // ends the frame.
            for (int i = 0; i < specialKeycodes.Length; i++)
            {
                if (Input.GetKeyDown(specialKeycodes[i]))
                {
                    OnSetNewBind(specialKeycodes[i].ToString());
                    return;
                }
            }

            if (Input.GetAxis("Mouse ScrollWheel") > 0.0f) // Scroll Up
            {
                OnSetNewBind("Mouse Wheel Up");
                return;
            }
            if (Input.GetAxis("Mouse ScrollWheel") < 0.0f) // Scroll Down
            {
                OnSetNewBind("Mouse Wheel Down");
                return;
            }
            for (int i = 0; i < 7; i++)
            {
                if (Input.GetMouseButtonDown(i))
                {
                    OnSetNewBind("Mouse" + i.ToString());
                    return;
                }
            }
		}
	}

	void OnGUI()
	{
		// This get's the key pressed in the next GUI loop
		if (isSettingBind)
		{
			// OnGUI can run several times a frame. OnSetNewBind clears isSettingBind, so only the
			// first key event is taken.
			Event e = Event.current;
			if (e.isKey)
			{
				OnSetNewBind(e.keyCode.ToString());
			}
		}
	}
}
