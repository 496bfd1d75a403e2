/*
 * On Start, adds eleven fixed strings to the assigned comboBox in one AddItems call.
 */
using UnityEngine; 
using UnityEngine.UI; 

public class TestStyledComboBox : MonoBehaviour  
{
	public StyledComboBox comboBox; 
	
	void Start()
	{
		comboBox.AddItems 
		(
			"Test1", 
			"Test2", 
			"Test3",
			"Unity", 
			"Needs", 
			"A",
			"Better",
			"Encapsulation", 
			"System", 
			"Than", 
			"Prefabs"
		); 
	}
}
