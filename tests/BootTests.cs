// Boot and role: the game scene started as server, test client and client; Sys's choice of build type
// (BuildType resource, then arguments) and the config file each role writes with its defaults.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class BootTests
{
	static string Ini(string folder, string file) { return File.ReadAllText(Path.Combine(folder, "cfg", file)); }

	static string[] Exceptions(ChildProcess host) { return host.Lines.Where(l => l.StartsWith("[Exception]")).ToArray(); }

	[Fact]
	public void ServerArgument_StartsTestServer_WritesServerIni()
	{
		string dir = TempFolder.Create("boot-server");
		int port = ChildProcess.FreeUdpPort();
		using (ChildProcess host = ChildProcess.StartHost(dir, null, "server", "-CustomArgs:ip=127.0.0.1;port=" + port))
		{
			host.WaitFor(@"Version: 1\.0\.0\.0");
			host.WaitFor("Starting server at 127.0.0.1:" + port);
			host.WaitFor("Server networktime initialized");
			// Up to here: every Awake and Start (the master-server registration after it is the dedicated server test's).
			Assert.Empty(host.Lines.TakeWhile(l => l != "Server networktime initialized").Where(l => l.StartsWith("[Exception]")));
			host.Send("quit");
			Assert.True(host.WaitForExit(20));
		}
		string ini = Ini(dir, "server.ini");
		Assert.Contains("Port = 65432", ini);
		Assert.Contains("MinimumPlayersToAutoStart = 10", ini);
		Assert.False(File.Exists(Path.Combine(dir, "cfg", "config.ini")));
		TempFolder.Delete(dir);
	}

	[Fact]
	public void ClientArgument_StartsTestClient_WritesConfigIni()
	{
		string dir = TempFolder.Create("boot-client");
		using (ChildProcess host = ChildProcess.StartHost(dir, null, "client"))
		{
			host.WaitFor("playerName: TestClient ");
			host.WaitFor("Connecting to server at 127.0.0.1", 30);
			host.Send("wait 1");
			host.Send("quit");
			Assert.True(host.WaitForExit(20));
			Assert.Empty(Exceptions(host));
		}
		string ini = Ini(dir, "config.ini");
		Assert.Contains("ResolutionX = 1024", ini);
		Assert.Contains("ShowFPS = 1", ini);
		TempFolder.Delete(dir);
	}

	// The host with the BuildType resource set to buildType (the built game's "Client" when null).
	static ChildProcess Start(string dir, string buildType, params string[] args)
	{
		Dictionary<string, string> env = new Dictionary<string, string>
		{
			{ "GAME_DATA_PATH", Path.Combine(dir, "Data") }, { "GAME_PERSISTENT_PATH", Path.Combine(dir, "Persistent") },
			{ "GAME_WWW_REDIRECT", GameWorld.NoServer }, { "GAME_BUILD_TYPE", buildType },
		};
		return new ChildProcess(ChildProcess.Built("Host"), dir, env, args);
	}

	[Fact]
	public void BuildTypeResource_IsOverriddenByArgument()
	{
		string dir = TempFolder.Create("boot-precedence");
		using (ChildProcess host = Start(dir, "Server", "client"))
		{
			host.WaitFor("playerName: TestClient ");
			host.Send("quit");
			Assert.True(host.WaitForExit(20));
		}
		Assert.Contains("ResolutionX = 1024", Ini(dir, "config.ini"));
		Assert.False(File.Exists(Path.Combine(dir, "cfg", "server.ini")));
		TempFolder.Delete(dir);
	}

	// No role argument: the BuildType resource decides, a client when its text is unknown.
	[Theory]
	[InlineData(null, "config.ini", "ResolutionX = 1280")]
	[InlineData("TestClient", "config.ini", "ResolutionX = 1024")]
	[InlineData("Server", "server.ini", "Port = 65432")]
	[InlineData("Nonsense", "config.ini", "ResolutionX = 1280")]
	public void NoArgument_BuildTypeResourceDecides(string buildType, string file, string line)
	{
		string dir = TempFolder.Create("boot-resource");
		using (ChildProcess host = Start(dir, buildType, "-CustomArgs:port=" + ChildProcess.FreeUdpPort()))
		{
			host.WaitFor("total challenge count 2");
			host.Send("quit");
			Assert.True(host.WaitForExit(20));
			Assert.Empty(Exceptions(host));
		}
		Assert.Contains(line, Ini(dir, file));
		Assert.Single(Directory.GetFiles(Path.Combine(dir, "cfg")));
		TempFolder.Delete(dir);
	}
}
