/*
 * Logs the IXTENORConfig test values after each configuration source is applied in turn: the
 * GameConfig asset, a GameConfig.txt file under persistentDataPath, and a literal key=value
 * string. Comparing one logged block with the next shows what each step changed.
 */
using UnityEngine;

public class Test : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		Debug.LogWarning(" --- Before loading any files --- ");
		LogConfigs();

		//Initialize the Game Config
        IXTENORConfig.ProcessAsset("GameConfig");
		Debug.LogWarning(" --- After loading GameConfig --- ");
		LogConfigs();

		//Initialize the User Config
		string path = Application.persistentDataPath + "/" + "GameConfig.txt";
		Debug.LogWarning("UserConfig file is located here: " + path);
		IXTENORConfig.ProcessFile(path);
		Debug.LogWarning(" --- After loading UserConfig --- ");
		LogConfigs();

		//Simple usage
		IXTENORConfig.ProcessString("TestInt=4321");
		Debug.LogWarning(" --- After simple ProcessString --- ");
		LogConfigs();
	}

	protected void LogConfigs()
	{
		Debug.Log("TestBool: " + IXTENORConfig.TestBool);
		Debug.Log("TestString: " + IXTENORConfig.TestString);
		Debug.Log("TestFloat: " + IXTENORConfig.TestFloat);
		Debug.Log("TestInt: " + IXTENORConfig.TestInt);
		Debug.Log("HelpKey: " + IXTENORConfig.HelpKey);
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
