using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game the way the example host does, on the engine stand-in, frame by frame.
public static class TestGame
{
	public static void Reset()
	{
		Engine.Reset();
		Engine.realTime = false;
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "game-test-prefs.txt");
		File.Delete(PlayerPrefs.path);
		PlayerPrefs.Reload();
	}

	// The scene built by the example, its first frame run.
	public static GameEngine Start()
	{
		Reset();
		GameEngine engine = Program.BuildScene();
		Engine.Frame();
		return engine;
	}

	public static void Click(float x, float y) { Engine.Click(x, y); Engine.Frame(); }
	public static void Key(string name) { Engine.Key(name); Engine.Frame(); }

	// Clicks the control whose report line starts with this text.
	public static void ClickControl(string start)
	{
		string line = Engine.Screen().First(l => l.StartsWith(start));
		string[] at = line.Substring(line.IndexOf(" at ") + 4).Split(' ');
		string[] size = at[2].Split('x');
		Click(float.Parse(at[0]) + float.Parse(size[0]) / 2, float.Parse(at[1]) + float.Parse(size[1]) / 2);
	}

	public static bool Shows(string start) { return Engine.Screen().Any(l => l.StartsWith(start)); }

	// Hosts alone and begins the game: the star field is made and star 0 is this player's homeworld.
	public static GameEngine HostAndBegin()
	{
		GameEngine engine = Start();
		ClickControl("button \"Host\"");
		Engine.Frame();
		ClickControl("button \"BEGIN\"");
		Engine.Wait(2.5f);
		return engine;
	}
}
