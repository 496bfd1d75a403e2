/*
 * On Awake, adds the items array to this GameObject's StyledComboBox.
 */
using UnityEngine; 

public class ComboBoxManager : MonoBehaviour 
{
	public string[] items;
	private StyledComboBox comboBox;

	private void Awake() 
	{
		comboBox = gameObject.GetComponent<StyledComboBox>(); 
		comboBox.AddItems(items);
	}
}
