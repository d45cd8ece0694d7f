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

	// A click: the button goes down in one frame and comes up in the next.
	public static void Click(float x, float y) { Engine.Click(x, y); Engine.Frame(); Engine.Frame(); }
	public static void Key(string name) { Engine.Key(name); Engine.Frame(); }

	// The first line of the last frame's report that starts with the first text and holds the rest.
	public static string Find(params string[] parts)
	{
		return Engine.Screen().FirstOrDefault(l => l.StartsWith(parts[0]) && parts.All(p => l.Contains(p)));
	}

	public static bool Shows(params string[] parts) { return Find(parts) != null; }

	// Clicks the middle of the control that Find gives.
	public static void ClickControl(params string[] parts)
	{
		string line = Find(parts);
		Assert.True(line != null, "not on screen: " + string.Join(" ", parts));
		ClickMiddle(line);
	}

	public static void ClickMiddle(string line)
	{
		float[] r = Bounds(line);
		Click(r[0] + r[2] / 2, r[1] + r[3] / 2);
	}

	// A report line's rect: x, y, width, height.
	public static float[] Bounds(string line)
	{
		string[] at = line.Substring(line.IndexOf(" at ") + 4).Split(' '), size = at[2].Split('x');
		return new[] { float.Parse(at[0]), float.Parse(at[1]), float.Parse(size[0]), float.Parse(size[1]) };
	}

	// Clicks star i where the main camera shows it.
	public static void ClickStar(GameEngine engine, int i)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(engine.stars.GetStarAtIndex(i).transform.position);
		Click(point.x, UnityEngine.Screen.height - point.y);
	}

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
