// Stand-in for the IRC chat service component on _Manager that the console's `irc` command sends SendIrcMessage to
// (an outside IRC server cannot be reached from here): it prints the line it would have sent.
using UnityEngine;

public class IrcChat : MonoBehaviour
{
	public void SendIrcMessage(string message)
	{
		Debug.Log("IRC: " + message);
	}
}
