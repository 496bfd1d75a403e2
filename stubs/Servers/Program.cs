// Stand-in web services and master server (the game's servers are not rebuilt): one HTTP listener
// on 127.0.0.1, dispatching on the original host named in the first path segment.
using System;

public static class ServersProgram
{
	public static int Main(string[] args)
	{
		Console.WriteLine("servers: not yet serving");
		return 0;
	}
}
