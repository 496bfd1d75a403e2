// ConfigManager over the INIParser replacement (defaults written, then read back), and AdminManager.IsAdmin.
using System.IO;
using UnityEngine;
using Xunit;

public class ConfigTests
{
	[Fact]
	public void ServerDefaults_AreWrittenAndReadBack()
	{
		using (GameWorld w = new GameWorld())
		{
			// The test server build type makes Initialize create and read cfg/server.ini.
			Sys.buildType = Sys.BuildType.testServer;
			ConfigManager.Initialize();
			Assert.True(File.Exists(w.File("cfg/server.ini")));
			Assert.Equal(65432, ConfigManager.ReadInt("Server", "Port"));
			Assert.Equal("0.0.0.0", ConfigManager.ReadString("Server", "IP"));
			Assert.False(ConfigManager.ReadBool("Server", "LAN"));
			Assert.True(ConfigManager.ReadBool("Server", "AutoTeamBalance"));
			// A key that was never written reads back as the four-letter text null.
			Assert.Equal("null", ConfigManager.ReadString("Server", "Missing"));

			ConfigManager.WriteInt("Server", "Port", 7777);
			ConfigManager.WriteBool("Server", "LAN", true);
			// Initialize runs again after the writes, and the new port and LAN values must survive
			// it, so it does not put defaults back over keys already in the file.
			ConfigManager.Initialize();
			Assert.Equal(7777, ConfigManager.ReadInt("Server", "Port"));
			Assert.True(ConfigManager.ReadBool("Server", "LAN"));
		}
	}

	[Fact]
	public void TestClientDefaults_HoldFloatsAndBools()
	{
		using (GameWorld w = new GameWorld())
		{
			// The test client build type uses cfg/config.ini and its own defaults.
			Sys.buildType = Sys.BuildType.testClient;
			ConfigManager.Initialize();
			Assert.True(File.Exists(w.File("cfg/config.ini")));
			Assert.Equal(0.1f, ConfigManager.ReadFloat("Audio", "Volume"));
			Assert.Equal(1024, ConfigManager.ReadInt("Graphics", "ResolutionX"));
			Assert.True(ConfigManager.ReadBool("Graphics", "Vsync"));
			ConfigManager.WriteFloat("Controls", "MouseSensitivity", 0.75f);
			Assert.Equal(0.75f, ConfigManager.ReadFloat("Controls", "MouseSensitivity"));
		}
	}

	[Fact]
	public void IsAdmin_ByInspectorListOrServerIni()
	{
		using (GameWorld w = new GameWorld())
		{
			Sys.buildType = Sys.BuildType.server;
			UDPManager.isServer = true;
			ConfigManager.Initialize();
			AdminManager admins = GameWorld.Add<AdminManager>();
			// The inspector name has spaces and a capital, and the later IsAdmin("root") shows
			// that names are trimmed and compared without case.
			admins.adminNames = new[] { " Root " };
			// One frame lets the component start before the checks.
			w.Frames(1);
			Assert.Equal("", ConfigManager.ReadString("Server", "Admins"));
			Assert.False(admins.IsAdmin("Ann"));

			// The ini list is written after the component has started, and IsAdmin is still
			// expected to see it, so the list must be read at check time. Its entries are trimmed
			// and matched without case like the inspector names.
			ConfigManager.WriteString("Server", "Admins", "Ann, Bob");
			Assert.True(admins.IsAdmin("root"));
			Assert.True(admins.IsAdmin(" ann "));
			Assert.True(admins.IsAdmin("BOB"));
			Assert.False(admins.IsAdmin("Carl"));
			// Empty and null names are refused rather than matched or thrown on.
			Assert.False(admins.IsAdmin(""));
			Assert.False(admins.IsAdmin(null));
		}
	}
}
