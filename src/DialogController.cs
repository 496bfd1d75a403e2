/*
 * Shows a two-button modal and forwards the choice by message name to the object named _Manager.
 * SetDialog fills the texts, remembers which method each button should call, shows the hub and
 * sends DisableInput. A click hides the dialog, which sends EnableInput, and only then sends the
 * stored method name, so the chosen handler runs with input already enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogController : MonoBehaviour
{

	public Text titleText;
	public Text bodyText;
	public Text buttonLeftText;
	public Text buttonRightText;
	public GameObject hub;

	private string currentButtonRightMethodName;
	private string currentButtonLeftMethodName;

	public void SetDialog(string title, string body, string buttonLeftLabel, string buttonLeftMethodName, string buttonRightLabel, string buttonRightMethodName)
	{
		titleText.text = title;
		bodyText.text = body;
		buttonLeftText.text = buttonLeftLabel;
		buttonRightText.text = buttonRightLabel;

		currentButtonLeftMethodName = buttonLeftMethodName;
		currentButtonRightMethodName = buttonRightMethodName;

		hub.SetActive(true);
		GameObject.Find("_Manager").SendMessage("DisableInput");
	}

	public void OnButtonRightClicked()
	{
		Hide();
		GameObject.Find("_Manager").SendMessage(currentButtonRightMethodName);
	}

	public void OnButtonLeftClicked()
	{
		Hide();
		GameObject.Find("_Manager").SendMessage(currentButtonLeftMethodName);
	}

	public void Hide() 
	{
		hub.SetActive(false);
		GameObject.Find("_Manager").SendMessage("EnableInput");
	}

	void Start () {
		Hide();
	}
}
