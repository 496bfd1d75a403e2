// Helpers in the build (console command registry, layers, files, line reader, coroutine runners).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class HelpersTests
{
	/// <summary>
	/// Registering a name that already exists replaces its handler, so the second "echo" gives
	/// "replaced 1" for the single argument "x". Lookup is case-sensitive, so "Echo" finds nothing.
	/// An unknown name gets the fixed "Command not found" answer instead of an exception.
	/// </summary>
	[Fact]
	public void ConsoleCommands_RegisterReplaceAndUnknown()
	{
		using (new GameWorld())
		{
			ConsoleCommandsRepository repo = ConsoleCommandsRepository.Instance;
			repo.RegisterCommand("echo", args => string.Join(" ", args));
			Assert.Equal("a b", repo.ExecuteCommand("echo", new[] { "a", "b" }));
			repo.RegisterCommand("echo", args => "replaced " + args.Length);
			Assert.Equal("replaced 1", repo.ExecuteCommand("echo", new[] { "x" }));
			Assert.Equal("Command not found", repo.ExecuteCommand("Echo", new string[0]));
			Assert.Equal("Command not found", repo.ExecuteCommand("nope", new string[0]));
		}
	}

	[Fact]
	public void SetLayer_ReachesTheWholeSubtree()
	{
		using (new GameWorld())
		{
			GameObject root = new GameObject("root");
			GameObject child = new GameObject("child");
			GameObject grandChild = new GameObject("grandChild");
			child.transform.parent = root.transform;
			grandChild.transform.parent = child.transform;
			GameObject outside = new GameObject("outside");
			// Only the transform it is called on and everything below it change; the parent and an
			// unrelated object keep the default layer 0.
			child.transform.SetLayer(9);
			Assert.Equal(0, root.layer);
			Assert.Equal(9, child.layer);
			Assert.Equal(9, grandChild.layer);
			Assert.Equal(0, outside.layer);
		}
	}

	[Fact]
	public void FileManager_SavesIntoNewFoldersAndGivesWrittenBytes()
	{
		using (GameWorld w = new GameWorld())
		{
			string path = w.File("logs/a/b/report.txt");
			// The folders logs/a/b do not exist yet, so SaveTextFile has to create them; it hands
			// back the path it wrote to.
			Assert.Equal(path, FileManager.SaveTextFile(path, "héllo"));
			Assert.Equal("héllo", File.ReadAllText(path));
			// The bytes are UTF-8, so "héllo" gives six bytes, the é taking two.
			Assert.Equal(Encoding.UTF8.GetBytes("héllo"), FileManager.GetTextFileBytes("héllo"));
			// Directory.GetFiles throws when the folder is absent, so this also requires the
			// world's tmp folder to exist and to be empty after the save.
			Assert.Empty(Directory.GetFiles(w.File("tmp")));
		}
	}

	[Fact]
	public void TextFileLineReader_NeverOverwritesAndSkipsComments()
	{
		using (GameWorld w = new GameWorld())
		{
			string path = w.File("list.txt");
			TextFileLineReader.InitializeFile(path, new[] { "// header", "Alpha" });
			// The file already exists, so this second call leaves it as it is and "Beta" is never
			// written.
			TextFileLineReader.InitializeFile(path, new[] { "Beta" });
			// Matching ignores case. A line starting with "//" is a comment and never matches,
			// even when asked for by its exact text.
			Assert.True(TextFileLineReader.IncludesLine(path, "alpha"));
			Assert.False(TextFileLineReader.IncludesLine(path, "Beta"));
			Assert.False(TextFileLineReader.IncludesLine(path, "// header"));
		}
	}

	/// <summary>
	/// Logs "stepN" and yields once per frame for the given count, then waits 0.1 s of game time
	/// before logging "end"; with frames = 2 the log reads step0, step1, end.
	/// </summary>
	static IEnumerator Steps(List<string> log, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			log.Add("step" + i);
			yield return null;
		}
		yield return new WaitForSeconds(0.1f);
		log.Add("end");
	}

	[Fact]
	public void Coroutiner_RunsOnTheLoopAndDestroysItsObject()
	{
		using (GameWorld w = new GameWorld())
		{
			List<string> log = new List<string>();
			Coroutiner.StartCoroutine(Steps(log, 2));
			Assert.NotNull(GameObject.Find("Coroutiner"));
			Assert.True(w.RunUntil(() => log.Contains("end"), 50));
			// One more frame runs before checking that the Coroutiner object is gone once its
			// routine has ended.
			w.Frames(1);
			Assert.Null(GameObject.Find("Coroutiner"));
			Assert.Equal(new[] { "step0", "step1", "end" }, log);
		}
	}

	[Fact]
	public void StaticCoroutine_CallsOnCompleteAfterTheRoutine()
	{
		using (GameWorld w = new GameWorld())
		{
			// A StaticCoroutine component is put in the scene before the static DoCoroutine call
			// runs the routine.
			GameWorld.Add<StaticCoroutine>();
			List<string> log = new List<string>();
			StaticCoroutine.DoCoroutine(Steps(log, 1), () => log.Add("complete"));
			// Two frames cover step0 and the start of the 0.1 s wait, so the routine has not ended
			// and onComplete must not have run yet.
			w.Frames(2);
			Assert.DoesNotContain("complete", log);
			Assert.True(w.RunUntil(() => log.Contains("complete"), 50));
			Assert.Equal(new[] { "step0", "end", "complete" }, log);
		}
	}
}
