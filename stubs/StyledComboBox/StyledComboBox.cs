// Stands in for StyledComboBox (a uGUI combo-box kit): holds its items and selection. A MonoBehaviour here, since the kit's
// StyledItem base is the project's own file (src/) and the stand-ins cannot derive from it.
using System.Collections.Generic;

public class StyledComboBox : UnityEngine.MonoBehaviour
{
	public System.Action<int> OnSelectionChanged;

	public List<object> items = new List<object>();
	int selectedIndex = -1;

	public int SelectedIndex
	{
		get { return selectedIndex; }
		set
		{
			if (value < -1 || value >= items.Count || value == selectedIndex)
				return;
			selectedIndex = value;
			if (OnSelectionChanged != null)
				OnSelectionChanged(selectedIndex);
		}
	}

	public object SelectedItem
	{
		get { return selectedIndex >= 0 ? items[selectedIndex] : null; }
	}

	public void AddItems(params object[] list)
	{
		if (list == null)
			return;
		items.AddRange(list);
		if (selectedIndex < 0 && items.Count > 0)
			selectedIndex = 0;
	}
}
