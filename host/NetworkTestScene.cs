// The network test scene: NetworkTesting's UDP echo panel, with the Sys object that starts the log and the
// config files, as the saved test scene would hold them. Its buttons are host verbs:
// `click NetworkTesting OnStartServerButton | OnJoinAsClientButton | OnSendDataButton | OnDisconnectButton`.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public const string NetworkTest = "NetworkTest";

	static void BuildNetworkTest()
	{
		Resources.Register("MGPatcher", ScriptableObject.CreateInstance<MGPatcherDatabase>());
		Resources.Register("BuildType", new TextAsset("Client"));

		// Outside the editor NetworkTesting's server takes its address from the config (cfg/server.ini: run with
		// `server`); the client joins the text field's address on its fixed port 20000.
		SceneTools.Obj("_Manager", null, typeof(Sys), typeof(LogManager));

		GameObject panel = SceneTools.Obj("NetworkTesting", null, typeof(NetworkTesting));
		NetworkTesting testing = panel.GetComponent<NetworkTesting>();
		testing.ipTextField = SceneTools.Obj("IPField", panel.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
		testing.ipTextField.text = "127.0.0.1";
		testing.dataText = SceneTools.Obj("DataText", panel.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		testing.logText = SceneTools.Obj("LogText", panel.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
	}

	public const string NetworkTestPlayerScene = "NetworkTestPlayer";

	// The game scene whose local "Player" also carries NetworkTestPlayer (WASD moves it when this peer owns it).
	// MenuManager.SpawnPlayer gives it its network identity; NetworkTrafficManager carries its position to the others,
	// where the player prefab's TimestepSmoother takes UpdateNetworkPosition.
	static void BuildNetworkTestPlayer()
	{
		BuildGame();
		GameObject.Find("Player").AddComponent<NetworkTestPlayer>();
	}
}
