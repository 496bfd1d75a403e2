/*
 * When Tab is pressed, moves UI selection to the selectable that navigation finds below the
 * current one, clicking input fields first so they start editing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabNavigation : MonoBehaviour {

    EventSystem system;
	
	private void Start()
	{
        system = EventSystem.current;
	}
	
	public void Update() 
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
            // With nothing selected there is no start point to navigate from.
            if (system.currentSelectedGameObject == null)
                return;

            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

			if(next != null)
            {

                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
		}
	}
}
