/*
 * Inspector references to the menu item, item root and panel.
 */
using UnityEngine; 

public class StyledComboBoxPrefab : MonoBehaviour 
{
	public RectTransform menuItem;
	public RectTransform itemRoot;
	public CanvasGroup itemPanel;
}
