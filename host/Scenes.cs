// The host's scene builders: what each saved Unity scene would hold, built as GameObjects.
using System;
using UnityEngine;

public static partial class Scenes
{
	public const string Game = "_MultiplayerMap";

	/// <summary>Builds the named scene; Application.LoadLevel calls this after clearing the old one.</summary>
	public static void Build(string name)
	{
		switch (name)
		{
			case NetworkTest: BuildNetworkTest(); break;
			case NetworkTestPlayerScene: BuildNetworkTestPlayer(); break;
			case Launcher: BuildLauncher(); break;
			case Downloader: BuildDownloader(); break;
			case Updater: BuildUpdater(); break;
			case Game: BuildGame(); break;
			case Demo: BuildDemo(); break;
			default:
				Console.WriteLine("host: no scene " + name + ", running an empty scene");
				break;
		}
	}
}
