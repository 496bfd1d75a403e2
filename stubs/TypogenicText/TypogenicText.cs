// Stands in for TypogenicText (a signed-distance-field text component): holds its text and colour, renders nothing.
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
	public string Text = string.Empty;
	public float Size = 16f;
	public Color ColorTopLeft = Color.white;
}
