// Replaces the Launchie library's LaunchieGUI base: window size and the state, progress and text of its LaunchieLogic.
using UnityEngine;

public class LaunchieGUI : MonoBehaviour
{
	public LaunchieLogic llogic;
	public int width = 400;
	public int height = 200;

	protected int _guistate { get { return llogic != null ? llogic._guistate : -1; } }
	protected double _progress { get { return llogic != null ? llogic._progress : 0.0; } }
	protected string _text { get { return llogic != null ? llogic._text : string.Empty; } }
}
