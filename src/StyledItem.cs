/*
 * Base item component whose virtual methods do nothing and return null; subclasses override them
 * to fill and expose their UI parts.
 */
using UnityEngine; 
using UnityEngine.UI; 

public class StyledItem : MonoBehaviour  
{

	public virtual void Populate(System.Object o) 
	{
		return;
	}

	public virtual Selectable GetSelectable()
	{
		return null; 
	}

	public virtual Button GetButton() 
	{
		return null;
	}

	public virtual Text GetText() 
	{
		return null;
	}

	public virtual RawImage GetRawImage()
	{
		return null; 
	}

	public virtual Image GetImage()
	{
		return null;
	}
}
