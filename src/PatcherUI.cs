using UnityEngine;
using UnityEngine.UI;
using Launchie;


	/// <summary>
	/// Patcher user interface.
	/// </summary>
public class PatcherUI : MonoBehaviour {

	/// <summary>
	/// Both Unity callbacks are empty, so attaching this component changes no behaviour.
	/// </summary>
	void Start () {
	
	}
	
	void Update () {
	
	}
}
