// The network test scene's UDP echo panel (NetworkTesting over UdpKit), server and client as two host processes.
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class NetworkTestSceneTests
{
	[Fact]
	public void EchoTest_ClientNumberIsEchoedBackAndDisconnectReachesServer()
	{
		string root = TempFolder.Create("nettest");
		try
		{
			// Outside the editor the server binds the config's address; the client always joins port 20000.
			string serverDir = Path.Combine(root, "server"), clientDir = Path.Combine(root, "client");
			Directory.CreateDirectory(Path.Combine(serverDir, "cfg"));
			Directory.CreateDirectory(clientDir);
			// The server reads cfg/server.ini from its own working folder, so the file has to
			// exist under serverDir before that process starts.
			File.WriteAllText(Path.Combine(serverDir, "cfg", "server.ini"), "[Server]\nIP = 127.0.0.1\nPort = 20000\n");

			using (ChildProcess server = ChildProcess.StartHost(serverDir, null, "--scene", "NetworkTest", "server"))
			using (ChildProcess client = ChildProcess.StartHost(clientDir, null, "--scene", "NetworkTest"))
			{
				// The server has to be listening before the client joins, so each click waits for
				// the server's log lines before the next step.
				server.Send("click NetworkTesting OnStartServerButton");
				server.WaitFor("^Starting server at 127.0.0.1:20000$");
				server.WaitFor("^socket started$");

				client.Send("click NetworkTesting OnJoinAsClientButton");
				client.WaitFor("^socket started$");
				client.WaitFor("^Connected to server$");
				server.WaitFor("^Client connect from 127.0.0.1:");

				client.Send("click NetworkTesting OnSendDataButton");
				// The server's first newData line carries the number the client sent; its digits
				// are kept as text so the same string can be matched in the client's echo.
				string sent = Regex.Match(server.WaitFor(@"^newData: \d+$"), @"\d+").Value;
				int value = int.Parse(sent);
				// The number the client sends must fall between 1 and 2047.
				Assert.InRange(value, 1, 2047);
				client.WaitFor("^newData: " + sent + "$");

				client.Send("click NetworkTesting OnDisconnectButton");
				client.WaitFor("^Dsiconnected$");
				// The disconnect must also be reported by the server, not only by the client's
				// socket.
				server.WaitFor("^Client disconnected 127.0.0.1:");
			}
		}
		finally
		{
			TempFolder.Delete(root);
		}
	}
}
