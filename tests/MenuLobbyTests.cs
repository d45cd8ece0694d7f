using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using HelperClasses;
using UnityEngine;
using Xunit;

// Menu, network, lobby and chat, played through the GUI as the example host runs the
// game. A second peer is the built example in its own process, joining 127.0.0.1:25000.
public class MenuLobbyTests : IDisposable
{
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;

	public MenuLobbyTests() { Console.SetOut(TextWriter.Synchronized(log)); }

	public void Dispose()
	{
		Console.SetOut(console);
		Engine.Reset();
	}

	bool Logged(string text) { return log.ToString().Contains(text); }

	// Frames go on at about real time until done() holds, at most that many seconds.
	static void Until(Func<bool> done, string what, double seconds = 20)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
			Engine.Frame();
			Thread.Sleep(33);
		}
	}

	static void TypeText(string text) { Engine.Type(text); Engine.Frame(); }

	static PlayerScript PlayerNamed(string name)
	{
		return Engine.SceneObjects().Select(go => go.GetComponent<PlayerScript>()).FirstOrDefault(p => p != null && p.playerName == name);
	}

	// The example host in its own process: commands go to its stdin, its output lines are kept.
	sealed class Peer
	{
		readonly Process process;
		readonly List<string> lines = new List<string>();

		public Peer(string prefs)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
			info.ArgumentList.Add("--prefs");
			info.ArgumentList.Add(prefs);
			info.WorkingDirectory = Path.GetTempPath();
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.UseShellExecute = false;
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add("stderr: " + e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public void Send(params string[] commands)
		{
			foreach (string c in commands) process.StandardInput.WriteLine(c);
			process.StandardInput.Flush();
		}

		public bool Logged(string text) { lock (lines) return lines.Any(l => l.Contains(text)); }

		// The child's report of its last frame (the in-process peer goes on with its frames).
		public List<string> Screen()
		{
			int from;
			lock (lines) from = lines.Count;
			Send("screen");
			List<string> shown = null;
			Until(() =>
			{
				lock (lines)
				{
					int start = lines.FindIndex(from, l => l == "--- screen ---");
					int end = start < 0 ? -1 : lines.FindIndex(start, l => l == "--- end ---");
					if (end >= 0) shown = lines.GetRange(start + 1, end - start - 1);
				}
				return shown != null;
			}, "the child's screen");
			return shown;
		}

		public bool HasExited { get { return process.HasExited; } }
		public void WaitForExit() { process.WaitForExit(10000); }

		public void Kill()
		{
			try { if (!process.HasExited) process.Kill(true); } catch (InvalidOperationException) { }
			process.WaitForExit(5000);
			process.Dispose();
		}
	}

	// Host starts a server on port 25000, this player is made and listed with its ready
	// mark, and the host gets BEGIN.
	[Fact]
	public void HostStartsServerAndListsThisPlayer()
	{
		TestGame.Reset();
		PlayerPrefs.SetString("Player Name", "Hal");
		Program.BuildScene();
		Engine.Frame();
		TestGame.ClickControl("button \"Host\"");
		Engine.Frame();

		Assert.True(Network.isServer);
		Assert.Contains(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), e => e.Port == 25000);
		Assert.True(Logged("Starting a Server"));
		Assert.True(TestGame.Shows("label \"Hal\" at 30 30"));
		Assert.True(TestGame.Shows("toggle \"\" at 275 35", " on"));
		Assert.True(TestGame.Shows("button \"BEGIN\""));
		Assert.False(TestGame.Shows("button \"Host\""));

		// A peer that leaves before its player is made takes nobody from the list.
		using (new System.Net.Sockets.TcpClient("127.0.0.1", 25000)) { }
		Until(() => Logged("Clean up after player"), "the peer to leave");
		Engine.Frame();
		Assert.False(Logged("Exception"));
		Assert.True(TestGame.Shows("label \"Hal\" at 30 30"));
	}

	// Once the host has gone, the menu is back and Join tries again; an address where nobody
	// listens gives "Could not connect to server" and the menu again.
	[Fact]
	public void JoinWhereNobodyListensLogsCouldNotConnect()
	{
		string prefs = Path.Combine(Path.GetTempPath(), "game-test-host-prefs.txt");
		Peer host = new Peer(prefs);
		try
		{
			host.Send("click 800 600");
			Until(() => host.Logged("Starting a Server"), "the other host");
			TestGame.Start();
			TestGame.ClickControl("textfield", "at 750 680");
			TypeText("127.0.0.1");
			Assert.True(TestGame.Shows("textfield \"127.0.0.1\" at 750 680"));
			TestGame.ClickControl("button \"Join\"");
			Until(() => Logged("Connected to server"), "the connection");
			host.Send("quit");
			host.WaitForExit();
			Until(() => TestGame.Shows("button \"Join\""), "the menu again");
			TestGame.ClickControl("button \"Join\"");

			Until(() => Logged("Could not connect to server"), "the failed connection");
			Engine.Frame();
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
			Assert.True(TestGame.Shows("button \"Join\""));
		}
		finally
		{
			host.Kill();
			File.Delete(prefs);
		}
	}

	// Name and colour set in the lobby and saved come back at the next start.
	[Fact]
	public void SavedNameAndColourComeBackAtNextStart()
	{
		TestGame.Start();
		TestGame.ClickControl("button \"Host\"");
		Engine.Frame();
		Assert.False(Logged("Exception"));
		TestGame.ClickControl("textfield \"\" at 330 15");
		TypeText("Zed");
		TestGame.Click(553 + 52, 90); // a quarter along the Red slider
		TestGame.ClickControl("button \"Save Settings\"");

		// A new start: the scene built again from the prefs file.
		Engine.Reset();
		PlayerPrefs.Reload();
		Program.BuildScene();
		Engine.Frame();
		TestGame.ClickControl("button \"Host\"");
		Engine.Frame();

		Assert.True(TestGame.Shows("label \"Zed\" at 30 30"));
		Assert.True(TestGame.Shows("textfield \"Zed\" at 330 15"));
		Assert.True(TestGame.Shows("slider at 553 80", "value 0.25"));
		Assert.True(TestGame.Shows("slider at 553 100", "value 1"));
	}

	// In game, the chat key opens the entry, a second press sends; lines go after 20 s and
	// at most 10 are kept.
	[Fact]
	public void InGameChatKeyOpensThenSendsAndOldLinesGo()
	{
		TestGame.HostAndBegin();
		Assert.False(TestGame.Shows("textfield"));
		for (int i = 0; i < 12; i++)
		{
			TestGame.Key("tab");
			Assert.True(TestGame.Shows("textfield \"\""));
			TypeText("m" + i);
			Assert.False(TestGame.Shows("label \": m" + i + "\""));
			TestGame.Key("tab");
			Assert.True(TestGame.Shows("label \": m" + i + "\""));
			Assert.False(TestGame.Shows("textfield"));
		}
		List<string> shown = Engine.Screen().Where(l => l.StartsWith("label \": m")).ToList();
		Assert.Equal(10, shown.Count);
		Assert.DoesNotContain(shown, l => l.StartsWith("label \": m0\"") || l.StartsWith("label \": m1\""));

		// Past 10 s the lines fade but stay; past 20 s they are gone.
		Engine.Wait(15);
		Assert.Equal(10, Engine.Screen().Count(l => l.StartsWith("label \": m")));
		Engine.Wait(5.1f);
		Assert.False(TestGame.Shows("label \": m"));
	}

	// With a second peer: join, both lobby lists, settings reaching the other peer at once, lobby
	// chat with Send and the chat key, BEGIN only after READY, a capture by the client's fleet alike
	// on both peers, then the client leaves and the host drops its player, stars and fleets.
	[Fact]
	public void TwoPeerLobbySession()
	{
		string prefs = Path.Combine(Path.GetTempPath(), "game-test-child-prefs.txt");
		File.Delete(prefs);
		GameEngine engine = TestGame.Start();
		TestGame.ClickControl("button \"Host\"");
		Engine.Frame();
		Peer child = new Peer(prefs);
		try
		{
			// Join: click the IP field, type the address, click Join.
			child.Send("click 800 690", "type 127.0.0.1", "click 800 740");
			Until(() => child.Logged("There are now 2 players."), "the child to join");
			Until(() => Engine.Screen().Count(l => l.StartsWith("label \"\" at 30 ")) == 2, "two players in the host's list");

			// Own settings, each way: the host's name, the child's name and red.
			TestGame.ClickControl("textfield \"\" at 330 15");
			TypeText("Ann");
			child.Send("click 380 30", "type Bob", "click 560 90");
			Until(() => TestGame.Shows("label \"Bob\" at 30 60") && PlayerNamed("Bob") != null && PlayerNamed("Bob").playerColour.r < 0.1f, "Bob's name and colour on the host");
			PlayerScript bob = PlayerNamed("Bob");
			Assert.Equal(1f, bob.playerColour.g);
			Assert.True(TestGame.Shows("label \"Ann\" at 30 30"));
			List<string> childScreen = child.Screen();
			Assert.Contains(childScreen, l => l.StartsWith("label \"Ann\" at 30 30"));
			Assert.Contains(childScreen, l => l.StartsWith("label \"Bob\" at 30 60"));

			// Lobby chat: the host with Send, the child with the chat key.
			TestGame.ClickControl("textfield \"\" at 1095 360");
			TypeText("hello");
			TestGame.ClickControl("button \"Send\"");
			Assert.True(TestGame.Shows("label \"Ann: hello\""));
			child.Send("click 1295 380", "type hi", "key tab");
			Until(() => TestGame.Shows("label \"Bob: hi\""), "Bob's chat line on the host");
			Array buffer = (Array)typeof(ChatGUI).GetField("ChatBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine.chatBox);
			ChatGUI.ChatMessage line = buffer.Cast<ChatGUI.ChatMessage>().First(m => m.message == "Bob: hi");
			Assert.Equal(bob.playerColour, line.colour);
			childScreen = child.Screen();
			Assert.Contains(childScreen, l => l.StartsWith("label \"Ann: hello\""));
			Assert.Contains(childScreen, l => l.StartsWith("label \"Bob: hi\""));

			// BEGIN before the client's READY does nothing.
			TestGame.ClickControl("button \"BEGIN\"");
			Engine.Frame();
			Assert.Null(engine.stars);
			Assert.True(TestGame.Shows("button \"BEGIN\""));
			Assert.True(TestGame.Shows("toggle \"\" at 275 65", " off"));

			child.Send("click 1505 870");
			Until(() => TestGame.Shows("toggle \"\" at 275 65", " on"), "Bob's ready mark");
			TestGame.ClickControl("button \"BEGIN\"");
			Assert.NotNull(engine.stars);
			Until(() => child.Logged("Retrieving stars"), "the star field on the child");
			Assert.Contains(child.Screen(), l => l.StartsWith("object Star"));
			Assert.False(TestGame.Shows("button \"BEGIN\""));

			// Bob's fleet takes a star of Ann's: on both peers it drops a class and the fleet lands,
			// and Bob gets one note.
			StarScript home = engine.stars.GetStarAtIndex(1);
			StarScript target = Enumerable.Range(2, 28).Select(engine.stars.GetStarAtIndex).OrderByDescending(t => t.GetInfo().planetClass).First();
			engine.rules.cycleTime = 0.25f;
			engine.Capture(target.GetIndex(), 0);
			engine.AddToPlanetProduction(1, BuildingType.HIVE);
			Until(() => home.GetInfo().hiveDudes >= 10, "a hive on Bob's homeworld");
			engine.LaunchShips(1, 10);
			Engine.Frame();
			home.GetInfo().GetFleets().Single().SetOrders(new FleetItinerary(new[] { target.transform }));
			Until(() => target.GetOwner() == bob, "Bob's capture");
			Assert.Empty(target.GetInfo().GetFleets());
			child.Send("key right", "wait 1.5");
			childScreen = child.Screen();
			Assert.Contains(childScreen, l => l.StartsWith("label \"Star Number: " + target.GetIndex() + "\""));
			Assert.Contains(childScreen, l => l.StartsWith("label \"" + target.GetInfo().textLines[1] + "\""));
			Assert.DoesNotContain(childScreen, l => l.Contains("THIG"));
			Assert.Single(childScreen, l => l.StartsWith("button \"Captured " + target.GetName() + "\""));

			// Leave: a fleet of Bob's waits at his homeworld (star 1) when his process quits.
			Assert.Same(bob, home.GetOwner());
			Fleet fleet = new Fleet(bob, 5, home.transform);
			bob.AddFleet(fleet);
			home.AddFleet(fleet);
			child.Send("quit");
			Until(() => Logged("Goodbye"), "the host to drop Bob");
			Engine.Frame();
			Assert.Null(home.GetOwner());
			Assert.Equal(9999, engine.FleetToIndex(fleet));
			Assert.Single(Engine.SceneObjects(), go => go.GetComponent<PlayerScript>() != null);
			Assert.Same(engine.stars.GetStarAtIndex(0).GetOwner(), PlayerNamed("Ann"));
			child.WaitForExit();
			Assert.True(child.HasExited);
		}
		finally
		{
			child.Kill();
			File.Delete(prefs);
		}
	}
}
