using UnityEngine;
using UnityEngine.UI;
using System;

public class CopyrightText : MonoBehaviour 
{

	public Text copyrightLabel; //Set in editor
	public string firstYear = "2016"; //Set in editor

	private void Start()
	{
		string years = firstYear;
		// Shows a single year while the current year equals firstYear, otherwise a range. The
		// comparison is on strings, so firstYear must be plain digits.
		if (DateTime.Now.Year.ToString() != firstYear)
		{
			years += "–" + DateTime.Now.Year.ToString();
		}
		string copyright = "© " + years + " Sample Studio";
		copyrightLabel.text = copyright;
	}

}
