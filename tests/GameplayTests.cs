/*
 * Drives a hosted game through the test harness and checks the star field, the economy, the GUI
 * and the 3D views. Each test starts with Host or Begin; tests that count cycles need Begin,
 * because Sync measures the cycle length and the frame of the last cycle, which Cycle then reads.
 * Star clicks go through Over, which searches, turning the camera when needed, for a screen point
 * whose camera ray hits only that star and no control, and flips it to GUI coordinates for
 * TestGame.Click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HelperClasses;
using UnityEngine;
using Xunit;

// The game after BEGIN and the economy of StarScript, with the game hosted alone in this process
// and driven as a player drives it: GUI clicks from the report, keys, star clicks and game cycles.
public class GameplayTests
{
	/// <summary>
	/// Set by Host or TestGame.Start and read by every helper below, so none of them works before
	/// one of those runs.
	/// </summary>
	GameEngine engine;
	/// <summary>
	/// sync is the frame at which the last observed cycle ran and period the frames between cycles;
	/// both stay 0 until Sync runs, and Cycle(1) would then fail at once because frameCount is
	/// already past frame 0.
	/// </summary>
	int sync, period;
	/// <summary>
	/// Indexed by a planet class's int value to give the word that opens a star's second text line;
	/// index 4 gives Jungle, the homeworld's class.
	/// </summary>
	static readonly string[] classNames = { "Barren", "Desert", "Terrestrial", "Aquatic", "Jungle" };

	StarScript Star(int i) { return engine.stars.GetStarAtIndex(i); }
	StarScript Home { get { return Star(0); } }
	StarInfo Info(int i) { return Star(i).GetInfo(); }
	PlayerScript Me { get { return Home.GetOwner(); } }
	/// <summary>
	/// The build in progress comes first, as cancelling the current build removes the first entry.
	/// </summary>
	BuildingType[] Queue(int i) { return Star(i).GetProductionQueue().Select(q => q.GetBuildingType()).ToArray(); }
	/// <summary>
	/// The first connected star's index; it throws for a star with no connections, which is why
	/// Host re-hosts until the homeworld has one.
	/// </summary>
	int Neighbour(int i) { return Star(i).GetConnectedTransforms()[0].GetComponent<StarScript>().GetIndex(); }
	static bool Shows(params string[] parts) { return TestGame.Shows(parts); }
	static bool Label(string text) { return TestGame.Shows("label \"" + text + "\""); }

	// Hosts alone and begins; a field whose homeworld has no connection is made again.
	void Host()
	{
		do engine = TestGame.HostAndBegin(); while (Home.GetConnectedTransforms().Length == 0);
	}

	// Goes on until two more cycles have run (the homeworld's biomass changes): cycle n then runs
	// period * n frames later.
	void Begin() { Host(); Sync(); }
	void Sync()
	{
		// The first pass starts at an unknown point in a cycle, so its period is overwritten; the
		// second measures a whole cycle. If the changes come at frames 37 and 97, sync ends at 97
		// and period at 60, and Cycle(2) runs to frame 217. Stored biomass must still change each
		// cycle, as it does right after hosting; at full storage the loop would not return.
		for (int k = 0; k < 2; k++)
		{
			float biomass = Info(0).storedBiomass;
			while (Info(0).storedBiomass == biomass) Engine.Frame();
			period = Engine.frameCount - sync;
			sync = Engine.frameCount;
		}
	}

	// Frames go on until cycle n after Sync has just run.
	void Cycle(int n)
	{
		// Fails instead of waiting once the target has gone by: with sync 97 and period 60,
		// Cycle(1) called at frame 160 fails since frame 157 is past.
		Assert.True(Engine.frameCount <= sync + period * n, "cycle " + n + " is already past");
		while (Engine.frameCount < sync + period * n) Engine.Frame();
	}

	void Until(Func<bool> done, int cycles)
	{
		// done is checked before each frame, so no frame runs if it already holds; the cap is 61
		// frames for each cycle asked for, so Until(..., 8) fails after 488 frames.
		for (int frames = 0; !done(); frames++, Engine.Frame()) Assert.True(frames < cycles * 61, "not within " + cycles + " cycles");
	}

	// A point (GUI coordinates) where a ray from the main camera meets star i first and no control
	// lies; while there is none, the view is turned a little.
	Vector2 Over(int i)
	{
		// Up to 20 views with 0.2 s of turning between them; in each, 32 points around the star's
		// screen centre: k / 8 is integer division, so the radius is 0 pixels for k 0 to 7, then
		// 3, 6 and 9 for the later rings of eight, at steps of 0.785 radians, about 45 degrees.
		for (int turn = 0; turn < 20; turn++, Turn())
		{
			Vector3 c = Camera.main.WorldToScreenPoint(Star(i).transform.position);
			for (int k = 0; k < 32; k++)
			{
				Vector3 p = c + new Vector3(Mathf.Cos(k * 0.785f), Mathf.Sin(k * 0.785f), 0) * (k / 8 * 3);
				// c.z > 0 keeps stars in front of the camera; the returned y is flipped because
				// GUI y grows down from the top, so screen y 100 becomes Screen.height - 100.
				if (c.z > 0 && p.x > 0 && p.x < UnityEngine.Screen.width && p.y > 0 && p.y < UnityEngine.Screen.height
					&& Hits(p, Star(i).transform) && !OnControl(p)) return new Vector2(p.x, UnityEngine.Screen.height - p.y);
			}
		}
		throw new Exception("star " + i + " cannot be seen");
	}

	// The star is hit at p and 4 pixels around it, so that a click still hits it when the view
	// moves a little before the button comes up.
	static bool Hits(Vector3 p, Transform star)
	{
		return new[] { Vector3.zero, new Vector3(4, 0, 0), new Vector3(-4, 0, 0), new Vector3(0, 4, 0), new Vector3(0, -4, 0) }.All(d => StarAt(p + d) == star);
	}
	/// <summary>
	/// The transform of the nearest sphere collider under that screen point, or null when the ray
	/// meets none.
	/// </summary>
	static Transform StarAt(Vector3 screen) { RaycastHit hit; return Physics.Raycast(Camera.main.ScreenPointToRay(screen), out hit) ? hit.transform : null; }
	static bool OnControl(Vector3 p)
	{
		float y = UnityEngine.Screen.height - p.y;
		// Bounds gives x, y, width and height in GUI coordinates, hence y is flipped first; each
		// control counts one pixel larger on every side.
		return Engine.Screen().Where(l => l.StartsWith("button") || l.StartsWith("toggle") || l.StartsWith("grid")).Select(TestGame.Bounds)
			.Any(r => p.x >= r[0] - 1 && p.x <= r[0] + r[2] + 1 && y >= r[1] - 1 && y <= r[1] + r[3] + 1);
	}
	/// <summary>
	/// Holds the Horizontal axis at 1 for the given seconds, then releases it; half a second turns
	/// the camera rig about 50 degrees in the camera test.
	/// </summary>
	static void Turn(float seconds = 0.2f) { Engine.SetAxis("Horizontal", 1); Engine.Wait(seconds); Engine.SetAxis("Horizontal", 0); }
	void ClickStar(int i) { Vector2 p = Over(i); TestGame.Click(p.x, p.y); }


	// Opens a focused planet's panel by its icon (the one without a tooltip).
	static void OpenPanel(string icon)
	{
		// Buttons with that image that carry a tooltip are passed over; of the rest, the first on
		// screen is clicked in its middle.
		TestGame.ClickMiddle(Engine.Screen().First(l => l.StartsWith("button [image " + icon + "]") && !l.Contains("tooltip")));
		Engine.Wait(2.5f);
	}

	void Focus() { TestGame.Key("return"); Engine.Wait(0.5f); }
	/// <summary>
	/// Single throws unless exactly one planet view copy is in the scene, so a star must be focused
	/// first.
	/// </summary>
	PlanetScript PlanetView() { return Engine.SceneObjects().Single(o => o.name == "PlanetGroup(Clone)").GetComponent<PlanetScript>(); }

	// Sets the military panel's slider to that many dudes and launches them.
	void Launch(float dudes)
	{
		// The slider is taken to run linearly from 1 dude at its left edge to all stored dudes at
		// its right, and the click stays one pixel inside the right edge: with a 200-pixel slider
		// and 60 dudes, Launch(60) gives 200 * 59 / 59 = 200, clamped to 199.
		float[] r = TestGame.Bounds(TestGame.Find("slider"));
		TestGame.Click(r[0] + Math.Min(r[2] - 1, r[2] * (dudes - 1) / (Info(0).hiveDudes - 1)), r[1] + r[3] / 2);
		TestGame.ClickControl("button [image launchIcon]");
		Engine.Frame();
	}

	// Where the overlay draws the markers of a star, and the markers there.
	Vector3 Overlay(int i) { return engine.guiCamera.GetComponent<Camera>().ViewportToWorldPoint(Camera.main.WorldToViewportPoint(Star(i).transform.position)); }
	/// <summary>
	/// Overlay maps star i's viewport position in the main camera to a world point through the GUI
	/// camera at the star's depth; Markers takes the marker copies of that kind within 0.002 of
	/// that point.
	/// </summary>
	GameObject[] Markers(string kind, int i) { return Engine.SceneObjects().Where(o => o.name == kind + "(Clone)" && Vector3.Distance(o.transform.position, Overlay(i)) < 0.002f).ToArray(); }
	static float Flat(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, 0).magnitude; }
	static float Alpha(GameObject o) { return o.renderer.material.color.a; }

	// A second player made in this process the way NetworkControl makes one, owning star s.
	PlayerScript Rival(int s)
	{
		// The player prefab is read from the first scene object that has a NetworkControl.
		GameObject prefab = Engine.SceneObjects().Select(o => o.GetComponent<NetworkControl>()).First(c => c != null).Player;
		GameObject go = (GameObject)Network.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0);
		PlayerScript rival = go.GetComponent<PlayerScript>();
		rival.SetEngine(engine);
		rival.SetInfo("Rival", Color.red);
		engine.AddPlayer(go);
		// SetEngine made the rival the overlay's local player, as only its own peer would.
		engine.GetLines().SetPlayer(Me);
		// Player number 1 goes to the rival; the hosted player has number 0, and Capture(n, 0)
		// gives stars to it.
		engine.Capture(s, 1);
		return rival;
	}

	[Fact]
	public void StarFieldOfNamedRatedClassedStarsWithTwoWayConnections()
	{
		Host();
		// Income rates per class index; the homeworld's 900 income is its rating of 300 times
		// Jungle's rate of 3.
		float[] classRate = { 0.1f, 0.5f, 1, 2, 3 };
		// 2000 background star copies exist, but only the 30 real stars appear as objects in the
		// screen lines.
		Assert.Equal(2000, Engine.SceneObjects().Count(o => o.name == "FakeStar(Clone)"));
		Assert.Equal(30, Engine.Screen().Count(l => l.StartsWith("object Star(Clone)")));
		// Appending Unnamed and asking for 31 distinct names checks both that the names are unique
		// and that none is Unnamed.
		string[] names = Enumerable.Range(0, 30).Select(i => Star(i).GetName()).Append("Unnamed").ToArray();
		Assert.Equal(31, names.Distinct().Count());
		for (int i = 0; i < 30; i++)
		{
			StarInfo info = Info(i);
			Transform star = Star(i).transform;
			Assert.Equal(new[] { "Star Number: " + i, classNames[(int)info.planetClass] + " Planet" }, info.textLines.Take(2));
			// The rating (200 to 299) times the class's rate; the homeworld's is 300.
			Assert.InRange(info.income / classRate[(int)info.planetClass], 199.9f, i == 0 ? 300 : 299.1f);
			Assert.True(Star(i).GetConnectedTransforms().Length <= engine.rules.maxConnections);
			// Each link must lead to another star, be listed back by that star and be no longer
			// than the rules allow.
			foreach (Transform t in Star(i).GetConnectedTransforms())
				Assert.True(t != star && t.GetComponent<StarScript>().GetConnectedTransforms().Contains(star)
					&& Vector3.Distance(star.position, t.position) <= engine.rules.maxConnectionDistance);
		}
	}

	[Fact]
	public void StarZeroIsThePlayersJungleHomeworldAndTheCameraSelectsIt()
	{
		Host();
		Engine.Wait(3);
		Assert.True(Me.networkView.isMine);
		Assert.Equal(0, Me.playerNumber);
		Assert.Equal(PlanetClass.JUNGLE, Info(0).planetClass);
		Assert.All(Enumerable.Range(1, 29), i => Assert.True(Star(i).GetOwner() == null));
		Assert.True(Label("Star Number: 0") && Label("Jungle Planet"));
		Vector3 p = Camera.main.WorldToScreenPoint(Home.transform.position);
		// The homeworld's screen point must lie within 40 pixels of (800, 450).
		Assert.InRange(p.x, 760, 840);
		Assert.InRange(p.y, 410, 490);
	}

	// On a client a star's Start may run before its data and the homeworld call arrive.
	[Fact]
	public void AClientStarShowsTheNumberAndClassThatArriveAfterItsStart()
	{
		// The client's network calls are made by hand in the order a client can see them: the star
		// is created and a frame runs, so its Start has run before PrepFaking, FakeConnections and
		// RetrieveStars deliver its data.
		engine = TestGame.Start();
		TestGame.ClickControl("button \"Host\"");
		Stars field = engine.starField.GetComponent<Stars>();
		field.SetRules(engine.rules);
		Engine.Call(field, "CreateNetField", new object[] { "RealStars", 8 });
		Engine.Call(field, "CreateNetStar", new object[] { NetworkViewID.unassigned, Vector3.zero, Quaternion.identity, 6 });
		Engine.Frame();
		Engine.Call(field, "PrepFaking", new object[] { 0 });
		Engine.Call(field, "FakeConnections", new object[] { 6, 250f, 1, "Vega" });
		Engine.Call(engine, "RetrieveStars", new object[0]);
		Assert.Equal(new[] { "Star Number: 6", "Desert Planet" }, Info(6).textLines.Take(2));
		// Captured by the one player in the scene and then made the homeworld, which must turn its
		// class line to Jungle.
		Star(6).Capture(Engine.SceneObjects().Select(o => o.GetComponent<PlayerScript>()).Single(p => p != null));
		Star(6).ForceHomeworld();
		Assert.Equal("Jungle Planet", Info(6).textLines[1]);
	}

	[Fact]
	public void EachCycleTheHomeworldGains900BiomassUpTo3000AsItsStarPanelShows()
	{
		Host();
		StarInfo info = Info(0);
		Engine.Wait(1);
		// One second after hosting: 900 income, 3000 capacity and no upkeep.
		Assert.Equal(new[] { 900f, 3000f, 0f }, new[] { info.income, info.totalBiomass, info.upkeep });
		Assert.True(Label(": 0 (900 / 3000)") && Label(": 0 (900 / 0)"));
		// Stored biomass goes 900, 1800, 2700 over the two cycles Sync waits for; the next cycle
		// adds 900 but stops at the 3000 capacity.
		Sync();
		// The measured cycle in seconds must match the rules' cycleTime, up to 0.1 s over.
		Assert.InRange(period * Time.deltaTime, engine.rules.cycleTime, engine.rules.cycleTime + 0.1f);
		Assert.True(Label(": 0 (2700 / 3000)"));
		Cycle(1);
		Assert.True(Label(": 0 (3000 / 3000)"));
		Cycle(2);
		Assert.Equal(3000, info.storedBiomass);
		// A star of no one shows its lines but no biomass or income.
		int n = Neighbour(0);
		ClickStar(n);
		Engine.Wait(1.5f);
		Assert.True(Label("Star Number: " + n));
		// No label starting with ': ' means the biomass lines are absent.
		Assert.False(Shows("label \": "));
	}

	[Fact]
	public void AClickSelectsAStarLightingThreeHopsAndADoubleClickFocusesAnOwnStar()
	{
		Host();
		int n = Neighbour(0);
		ClickStar(n);
		Engine.Wait(1.5f);
		Assert.True(Label("Star Number: " + n));
		// Circles on the star and the stars one and two hops out; lines on to the third hop.
		HashSet<int> near = new HashSet<int> { n };
		// Two rounds of widening from n give every star within two hops; exactly those show a
		// visible circle.
		for (int hop = 0; hop < 2; hop++)
			foreach (int s in near.ToArray())
				foreach (Transform t in Star(s).GetConnectedTransforms()) near.Add(t.GetComponent<StarScript>().GetIndex());
		for (int i = 0; i < 30; i++) Assert.Equal(near.Contains(i), Markers("Circle", i).Any(c => Alpha(c) > 0));
		// A double click on the neutral neighbour opens no build button; on the homeworld it
		// focuses the star and moves the planet view onto it.
		ClickStar(n);
		ClickStar(n);
		Engine.Wait(3);
		Assert.False(Shows("button [image buildIcon]"));
		ClickStar(0);
		ClickStar(0);
		Engine.Wait(1);
		Assert.True(Shows("button [image buildIcon]") && Shows("button [image milIcon]"));
		Assert.True(Home.transform.position == PlanetView().transform.position);
	}

	[Fact]
	public void KeysQueueBuildsToggleOverviewCycleOwnStarsDeselectAndFocus()
	{
		Host();
		int n = Neighbour(0);
		// b and g queue a battery and a growth building; t adds nothing here.
		foreach (string key in new[] { "b", "g", "t" }) TestGame.Key(key);
		Assert.Equal(new[] { BuildingType.BATTERY, BuildingType.GROWTH }, Queue(0));
		TestGame.Key("space");
		Engine.Wait(1.5f);
		Assert.All(Enumerable.Range(0, 30), i => Assert.NotEmpty(Markers("Circle", i)));
		// In the overview an own star's circle carries the player's blue and a neutral star's has
		// none.
		Assert.Equal(Me.playerColour.b, Markers("Circle", 0)[0].renderer.material.color.b);
		Assert.Equal(0, Markers("Circle", n)[0].renderer.material.color.b);
		TestGame.Key("space");
		Engine.Wait(1.5f);
		// n becomes the player's own, so right and left step between the two own stars.
		engine.Capture(n, 0);
		TestGame.Key("right");
		Engine.Wait(1);
		Assert.True(Label("Star Number: " + n));
		TestGame.Key("left");
		Engine.Wait(1);
		Assert.True(Label("Star Number: 0"));
		TestGame.Key("return");
		Engine.Wait(1);
		Assert.True(Shows("button [image buildIcon]"));
		TestGame.Key("escape");
		Engine.Wait(3);
		Assert.False(Shows("button [image buildIcon]"));
		Assert.True(Label("Star Number: 0"));
		TestGame.Key("escape");
		Engine.Wait(1);
		Assert.False(Shows("label \"Star Number:"));
		// With nothing selected, b queues nothing on the homeworld.
		TestGame.Key("b");
		Assert.NotEqual(BuildingType.BATTERY, Queue(0).Last());
		// With nothing selected, the overview's arrow goes to an own star.
		TestGame.Click(UnityEngine.Screen.width / 2 + 125, UnityEngine.Screen.height - 25);
		Engine.Wait(1);
		Assert.True(Label("Star Number: 0"));
		// The overview button leaves a focused star, and space comes back from the overview.
		Focus();
		TestGame.ClickControl("button \"overview\"");
		Engine.Wait(1.5f);
		TestGame.Key("space");
		Engine.Wait(1.5f);
		Assert.DoesNotContain("disabled", TestGame.Find("button \"\" at " + (UnityEngine.Screen.width / 2 + 100) + " " + (UnityEngine.Screen.height - 50)));
	}

	/// <summary>
	/// The angle in degrees between two unit vectors; the dot product is clamped to [-1, 1] so
	/// rounding cannot make Acos return NaN.
	/// </summary>
	static float Angle(Vector3 a, Vector3 b) { return (float)(Math.Acos(Math.Max(-1, Math.Min(1, Vector3.Dot(a, b)))) * 180 / Math.PI); }

	[Fact]
	public void TheCameraOrbitsWithTheAxesSpinsWhenIdleAndFollowsAFocusedPlanet()
	{
		Host();
		Transform rig = engine.cam.transform;
		Vector3 f = rig.forward;
		Turn(0.5f);
		// 0.5 s of axis turns the view about 50 degrees; after that, 14 s idle leave it still, and
		// from 16 s on it spins about 20 degrees a second.
		Assert.InRange(Angle(f, rig.forward), 49, 51);
		f = rig.forward;
		Engine.Wait(14);
		Assert.InRange(Angle(f, rig.forward), 0, 0.1f);
		Engine.Wait(2);
		f = rig.forward;
		Engine.Wait(1);
		Assert.InRange(Angle(f, rig.forward), 19, 21);
		Focus();
		Engine.Wait(8);
		// Once focused, the rig sits on the planet model and the camera about 10 units back along
		// its local z.
		Assert.True(Vector3.Distance(rig.position, PlanetView().planet.transform.position) < 0.5f);
		Assert.InRange(Camera.main.transform.localPosition.z, -11, -9);
	}

	[Fact]
	public void TheBuildPanelQueuesBuildingsThatAreBuiltAfterTheirBuildTimes()
	{
		Begin();
		Focus();
		OpenPanel("buildIcon");
		Assert.True(Shows("button [image terraformIcon]", "disabled"));
		Cycle(2);
		foreach (string tip in new[] { "Increases maximum", "Increases Biomass income", "Protects planet", "Protects: Stronger" })
			TestGame.ClickControl("button", tip);
		Assert.Equal(new[] { BuildingType.BATTERY, BuildingType.GROWTH, BuildingType.HIVE, BuildingType.SPIRE }, Queue(0));
		Assert.True(Shows("button [image batteryTex]", "Cancel Current Build"));
		Assert.Equal(3, Engine.Screen().Count(l => l.Contains("Cancel Build Order")));
		StarInfo info = Info(0);
		// Each starts at the cycle the one before it ends, and is built its build time later.
		Func<int>[] count = { () => info.batteries, () => info.acellerators, () => info.hives, () => info.spires };
		// Completion cycles; the gaps of 5, 4 and 4 are the build times of growth, hive and spire,
		// and each count must be 0 one cycle before its cycle and 1 at it.
		int[] done = { 5, 10, 14, 18 };
		for (int k = 0; k < 4; k++)
		{
			Cycle(done[k] - 1);
			Assert.Equal(0, count[k]());
			Cycle(done[k]);
			Assert.Equal(1, count[k]());
		}
		Assert.True(Label("Nothing Building"));
		// 900 plus a fifth for the one growth building gives 1080 (five give 1800 in the queue
		// test); the battery adds 300 capacity.
		Assert.Equal(new[] { 1080f, 200f, 3300f, 160f }, new[] { info.income, info.upkeep, info.totalBiomass, info.popCap });
	}

	[Fact]
	public void TheResourcePanelShowsCapacityStoredIncomeUpkeepAndBuildingCounts()
	{
		Begin();
		Focus();
		OpenPanel("batteryTex");
		foreach (string line in new[] { "Capacity: 3000", "Stored: 3000", "income: 900", "Upkeep: 0", "(   x0    x0    x0)" })
			Assert.True(Label(line), line);
		TestGame.Key("b");
		// The battery done by cycle 5 raises capacity to 3300 and upkeep to 20, and storage fills
		// to the new cap.
		Cycle(5);
		foreach (string line in new[] { "Capacity: 3300", "Stored: 3300", "income: 900", "Upkeep: 20", "(   x0    x0    x1)" })
			Assert.True(Label(line), line);
	}

	[Fact]
	public void AHiveGrows10DudesACycleTo60AndTheMilitaryPanelLaunchesThem()
	{
		Begin();
		Focus();
		OpenPanel("buildIcon");
		TestGame.ClickControl("button [image hiveIcon]", "Protects planet");
		StarInfo info = Info(0);
		Cycle(6);
		// The hive is done at cycle 6 with no dudes, then grows 10 a cycle up to 60: cycle 7 gives
		// 10, 12 gives 60 and 13 stays at 60.
		Assert.Equal(new[] { 1f, 0f }, new[] { info.hives, info.hiveDudes });
		foreach (int c in new[] { 7, 12, 13 })
		{
			Cycle(c);
			Assert.Equal(Math.Min(60, (c - 6) * 10), info.hiveDudes);
		}
		OpenPanel("milIcon");
		Assert.True(Label(": 1 ( + 10 )") && Label(": 60 / 60"));
		Launch(60);
		Fleet fleet = info.GetFleets().Single();
		Assert.Same(Me, fleet.GetOwner());
		Assert.InRange(fleet.GetStrength(), 59, 60);
		// Launching all 60 dudes makes one fleet of about 60 strength and leaves no hive.
		Assert.Equal(0, info.hives);
	}

	[Fact]
	public void TheFleetPanelMergesLandsAndSendsAFleetThatTakesANeutralStar()
	{
		Begin();
		int n = Neighbour(0);
		Focus();
		OpenPanel("buildIcon");
		for (int k = 0; k < 3; k++) TestGame.ClickControl("button [image hiveIcon]", "Protects planet");
		// Three hives of 60 give 180 dudes; each launch of 45.5 makes its own fleet.
		Until(() => Info(0).hiveDudes == 180, 20);
		OpenPanel("milIcon");
		for (int k = 0; k < 3; k++) Launch(45.5f);
		TestGame.Key("escape");
		Engine.Wait(3);
		TestGame.ClickControl("button [image milIcon]", "THIG");
		Engine.Wait(2.5f);
		Func<float[]> strengths = () => Info(0).GetFriendlyFleets(Me).Select(f => f.GetStrength()).ToArray();
		Func<string> rows = () => "[" + string.Join(" | ", strengths().Select((d, i) => (i + 1) + ": " + (int)d)) + "]";
		float[] launched = strengths();
		Assert.True(Shows("grid", "selected 0 " + rows()));
		TestGame.ClickControl("button [image mergeIcon]", "Merge with this fleet");
		Engine.Frame();
		// Merging folds the second fleet into the first; landing then removes the merged fleet
		// from the list.
		Assert.Equal(new[] { launched[0] + launched[1], launched[2] }, strengths());
		Assert.True(Shows("grid", rows()));
		TestGame.ClickControl("button [image landIcon]", "Land on planet");
		Engine.Frame();
		Assert.Equal(new[] { launched[2] }, strengths());
		Assert.True(Shows("grid", rows()));
		Assert.Equal(2, Info(0).hives);
		// A star behind the toggle would take the click that turns it on as the waypoint (a fault in
		// DrawFleetBox, see the report): the view is turned until none is.
		float[] t = TestGame.Bounds(TestGame.Find("toggle [image pathfindIcon]"));
		for (int k = 0; k < 20 && StarAt(new Vector3(t[0] + 15, UnityEngine.Screen.height - t[1] - 15, 0)) != null; k++) Turn();
		TestGame.ClickControl("toggle [image pathfindIcon]", "Set waypoints");
		Assert.True(Shows("toggle [image pathfindIcon]", " on "));
		// Pointing at the fleet's own star, then straight at n: the route is traced to n.
		foreach (int s in new[] { 0, n })
		{
			Vector2 at = Over(s);
			Engine.MoveMouse(at.x, at.y);
			Engine.Frame();
		}
		Vector2 p = Over(n);
		TestGame.Click(p.x, p.y);
		Until(() => Star(n).GetOwner() == Me, 10);
		Engine.Frame();
		Assert.True(Shows("button \"Captured " + Star(n).GetName() + "\""));
		// The captured star gets one hive holding the landed fleet's strength, and no fleet is
		// left at the homeworld.
		Assert.Equal(new[] { 1f, launched[2] }, new[] { Info(n).hives, Info(n).hiveDudes });
		Assert.Empty(Info(0).GetFleets());
	}

	// The route left is drawn again at each star the fleet waits at, as the fleet panel asks for it.
	[Fact]
	public void AFleetsRouteIsDrawnAgainAtAStopOnTheWay()
	{
		int[] route;
		do
		{
			Begin();
			// Hosts again until some star's traced route to the homeworld has exactly two entries;
			// the first is the stop m and the last the target.
			route = Enumerable.Range(1, 29).Select(i => engine.stars.TraceRoute(i, 0, 6).GetIntArray()).FirstOrDefault(r => r.Length == 2);
		} while (route == null);
		int m = route[0];
		engine.Capture(m, 0);
		Home.LandFleet(60);
		engine.LaunchShips(0, 60);
		Engine.Frame();
		Fleet fleet = Info(0).GetFleets().Single();
		fleet.SetOrders(engine.stars.TraceRoute(route.Last(), 0, 6));
		fleet.DrawFleetPath(true, Color.red);
		// The path is drawn at launch and again once the fleet sits at m; the lines read back by
		// reflection must include an enabled red line from m to the target.
		Until(() => Info(m).GetFleets().Contains(fleet), 8);
		fleet.DrawFleetPath(true, Color.red);
		Line[] drawn = (Line[])typeof(VectorGui).GetField("TrackingLines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(engine.GetLines());
		Assert.Contains(drawn, l => l.enabled && l.startColour == Color.red && l.start == Star(m).transform && l.end == Star(route[1]).transform);
	}

	[Fact]
	public void ACombatRepelsAWeakerAttackerAndTakesAnUndefendedEnemyStarOneClassDown()
	{
		Begin();
		// The rival's star: the neighbour of the highest class, so that a capture can drop it.
		int n = Home.GetConnectedTransforms().Select(t => t.GetComponent<StarScript>().GetIndex()).OrderByDescending(i => Info(i).planetClass).First();
		PlayerScript rival = Rival(n);
		Home.LandFleet(60);
		Star(n).LandFleet(30);
		engine.LaunchShips(n, 30);
		Engine.Frame();
		Info(n).GetFleets().Single().SetOrders(engine.stars.TraceRoute(0, n, 6));
		string home = Home.GetName();
		Until(() => Shows("button \"Planet at " + home + " is under attack!!\""), 8);
		Until(() => Shows("button \"Successfully defended planet at " + home + "\""), 12);
		Assert.Same(Me, Home.GetOwner());
		Assert.Empty(Info(0).GetFleets());
		// 60 defenders against a fleet of 30 leave 50 to 55 dudes.
		Assert.InRange(Info(0).hiveDudes, 50, 55);
		// Now an own fleet against the rival's star, left without defenders.
		PlanetClass before = Info(n).planetClass;
		engine.LaunchShips(0, 50);
		Engine.Frame();
		Info(0).GetFleets().Single().SetOrders(engine.stars.TraceRoute(n, 0, 6));
		Until(() => Star(n).GetOwner() == Me, 10);
		Engine.Frame();
		// The class drops by one but not below class 0: Aquatic (3) becomes Terrestrial (2), and
		// Barren stays Barren.
		Assert.Equal((PlanetClass)Math.Max(0, (int)before - 1), Info(n).planetClass);
		Assert.Equal(classNames[(int)Info(n).planetClass] + " Planet", Info(n).textLines[1]);
		Assert.True(Shows("button \"Captured " + Star(n).GetName() + "\""));
		Assert.DoesNotContain(n, Enumerable.Range(0, 30).Where(i => Star(i).GetOwner() == rival));
	}

	[Fact]
	public void TheFightPanelShowsDefendersAndFleetsAndWithdrawsAnOwnFleet()
	{
		Begin();
		int n = Neighbour(0);
		Rival(n);
		Star(n).LandFleet(60);
		Star(n).ConsumeBiomass(-1e6f);
		Home.LandFleet(60);
		engine.LaunchShips(0, 60);
		Engine.Frame();
		Fleet fleet = Info(0).GetFleets().Single();
		fleet.SetOrders(engine.stars.TraceRoute(n, 0, 6));
		// The fight panel is opened on n only once its attack has begun.
		Until(() => Info(n).underAttack, 8);
		ClickStar(n);
		Engine.Wait(1.5f);
		TestGame.ClickControl("button [image battleIcon]");
		Engine.Wait(2.5f);
		Assert.True(Shows("label \"Defender: "));
		Assert.True(Label(Me.playerName + ": " + (int)fleet.GetStrength()));
		TestGame.ClickControl("button [image retreatIcon]");
		// The retreat brings the fleet home with strength left and takes it off n.
		Until(() => Info(0).GetFleets().Contains(fleet), 8);
		Assert.True(fleet.GetStrength() > 0);
		Assert.False(Info(n).GetFleets().Contains(fleet));
	}

	[Fact]
	public void NotesSlideInAndExpireAndClickingOneSelectsItsStar()
	{
		Host();
		string note = "button \"Captured " + Home.GetName() + "\"";
		// The homeworld's capture note shows at once, its box at 0, 600, sized 300 by 100.
		Assert.True(Shows(note) && Shows("box \" \" at 0 600 300x100"));
		TestGame.Key("escape");
		TestGame.Key("b");
		Assert.Empty(Queue(0));
		// Escape deselected the star, so the first b queued nothing; clicking the note selects the
		// homeworld again, so this b queues a battery, and after 7 s the note and its box are
		// gone.
		TestGame.ClickControl(note);
		TestGame.Key("b");
		Assert.Equal(new[] { BuildingType.BATTERY }, Queue(0));
		Engine.Wait(7);
		Assert.False(Shows(note));
		Assert.False(Shows("box \" \""));
	}

	[Fact]
	public void OverlayMarkersFollowTheirStarsAndFadeInAndOut()
	{
		Host();
		int n = Neighbour(0);
		Assert.InRange(Alpha(Markers("Circle", 0).Single()), 0.05f, 0.95f);
		// The homeworld's three triangles start at alphas 1, 0.66 and 0.33 and all reach 0 after
		// the turn, while the circle becomes fully opaque.
		Assert.Equal(new[] { 1f, 0.66f, 0.33f }, Markers("Triangle", 0).Select(t => (float)Math.Round(Alpha(t), 2)).OrderByDescending(a => a));
		Turn(1);
		Engine.Wait(1);
		Assert.Equal(1, Alpha(Markers("Circle", 0).Single()));
		Assert.Equal(new[] { 0f, 0f, 0f }, Markers("Triangle", 0).Select(Alpha));
		// Some line copy must join the homeworld's and the neighbour's overlay points within 0.41
		// in x and y.
		Assert.Contains(Engine.SceneObjects(), o => o.name == "Line(Clone)"
			&& Flat(o.GetComponent<LineRenderer>().positions[0], Overlay(0)) < 0.41f
			&& Flat(o.GetComponent<LineRenderer>().positions[1], Overlay(n)) < 0.41f);
		TestGame.Key("escape");
		Engine.Wait(0.2f);
		// After escape the circle is mid-fade at 0.2 s and gone by 0.7 s.
		Assert.InRange(Alpha(Markers("Circle", 0).Single()), 0.05f, 0.95f);
		Engine.Wait(0.5f);
		Assert.Empty(Markers("Circle", 0));
	}

	[Fact]
	public void ThePlanetViewShowsItsOrbitTrailClassTextureAndBuildingsFadingInAndOut()
	{
		Begin();
		TestGame.Key("b");
		Cycle(3);
		Focus();
		PlanetScript view = PlanetView();
		Material surface = view.planet.renderer.material;
		LineRenderer trail = view.trailObject.GetComponent<LineRenderer>();
		// The homeworld's planet view: a jungle texture fading in, a 100-point trail of radius 7
		// in the Jungle colour (class index 4), and the battery model rising to 1, then sinking
		// again on escape.
		Assert.Equal("jungle", surface.mainTexture.name);
		Assert.InRange(surface.color.a, 0.3f, 0.7f);
		Assert.Equal(100, trail.positions.Length);
		Assert.All(trail.positions, p => Assert.InRange(p.magnitude, 6.99f, 7.01f));
		Assert.Equal(view.classColours[4].g, trail.startColor.g);
		Engine.Wait(1);
		Assert.True(surface.color.a >= 1);
		Assert.InRange(Vector3.Distance(view.planet.transform.position, Home.transform.position), 6.99f, 7.01f);
		Transform model = Engine.SceneObjects().Single(o => o.name == "Battery(Clone)").GetComponentInChildren<BuildingScript>().transform;
		Assert.InRange(model.localPosition.y, 0.01f, 0.99f);
		Engine.Wait(1);
		Assert.Equal(1, model.localPosition.y);
		TestGame.Key("escape");
		Engine.Wait(0.3f);
		Assert.InRange(model.localPosition.y, 0.01f, 0.99f);
		Engine.Wait(1);
		Assert.DoesNotContain(Engine.SceneObjects(), o => o.name == "PlanetGroup(Clone)");
	}

	[Fact]
	public void FiveAcceleratorsLetTerraformingRaiseTheClassWhileThePlanetViewBlends()
	{
		Begin();
		// The non-jungle star with the highest income is captured; Jungle is the last class, so
		// the next class up exists.
		int j = Enumerable.Range(1, 29).Where(i => Info(i).planetClass != PlanetClass.JUNGLE).OrderByDescending(i => Info(i).income).First();
		PlanetClass next = Info(j).planetClass + 1;
		engine.Capture(j, 0);
		TestGame.Key("right");
		for (int k = 0; k < 5; k++) TestGame.Key("g");
		Until(() => Info(j).acellerators == 5, 30);
		TestGame.Key("t");
		Focus();
		Until(() => Info(j).terraforming && Info(j).howTerraformed >= 0.5f, 12);
		Material surface = PlanetView().planet.renderer.material;
		// While terraforming, the material blends towards the next class's texture by
		// howTerraformed; when done, the accelerators are spent and the class, its line and the
		// texture show the new class.
		Assert.Equal(Info(j).howTerraformed, surface.GetFloat("_Blend"));
		Assert.Equal(classNames[(int)next].ToLower(), surface.GetTexture("_TexMat2").name);
		Until(() => Info(j).planetClass == next, 8);
		Engine.Wait(0.5f);
		Assert.Equal(0, Info(j).acellerators);
		Assert.Equal(classNames[(int)next] + " Planet", Info(j).textLines[1]);
		Assert.Equal(classNames[(int)next].ToLower(), surface.mainTexture.name);
	}

	[Fact]
	public void TheHostedPlayerKeepsItsFactionReputation()
	{
		Host();
		Me.IncrementReputation(20, Faction.KALDOR);
		// VIRALI and AMARIL start at -10, and KALDOR reads 20 after a gain of 20, so it started at
		// 0.
		Assert.Equal(new[] { -10f, -10f, 20f }, new[] { Faction.VIRALI, Faction.AMARIL, Faction.KALDOR }.Select(Me.GetReputation));
		// A loss of 120 is refused and leaves 20, since the loss of 30 that follows gives 20 - 30
		// = -10.
		Assert.False(Me.DecrementReputation(120, Faction.KALDOR));
		Assert.True(Me.DecrementReputation(30, Faction.KALDOR));
		Assert.Equal(-10, Me.GetReputation(Faction.KALDOR));
	}

	[Fact]
	public void ProductionQueueDropsWhatCannotBeBuiltAndCancelsTheCurrentOrAQueuedBuild()
	{
		Begin();
		TestGame.Key("t");
		// t on a planet without accelerators queues nothing.
		Assert.Empty(Queue(0));
		for (int k = 0; k < 6; k++) TestGame.Key("g");
		// Five accelerators, five cycles each; the sixth is dropped, as five is the most.
		Cycle(26);
		Assert.Equal(5, Info(0).acellerators);
		Assert.Empty(Queue(0));
		Engine.Frame();
		// 900 plus a fifth for each of the five accelerators gives 1800.
		Assert.Equal(1800, Info(0).income);
		TestGame.Key("t");
		Assert.Equal(new[] { BuildingType.TERRAFORMER }, Queue(0));
		// Dropped at the next cycle: a jungle planet cannot be terraformed.
		Cycle(27);
		Assert.Empty(Queue(0));
		Assert.Equal(PlanetClass.JUNGLE, Info(0).planetClass);
		Focus();
		OpenPanel("buildIcon");
		// With five accelerators the growth button is disabled.
		Assert.True(Shows("button [image growthTex]", "Increases Biomass income", "disabled"));
		foreach (string tip in new[] { "Increases maximum", "Protects planet", "Protects: Stronger" })
			TestGame.ClickControl("button", tip);
		// Cancelling the current build drops the battery at the head; a battery queued after the
		// hive and spire is removed by its own cancel.
		TestGame.ClickControl("button [image batteryTex]", "Cancel Current Build");
		Assert.Equal(new[] { BuildingType.HIVE, BuildingType.SPIRE }, Queue(0));
		TestGame.ClickControl("button", "Increases maximum");
		TestGame.ClickControl("button [image batteryTex]", "Cancel Build Order");
		Assert.Equal(new[] { BuildingType.HIVE, BuildingType.SPIRE }, Queue(0));
	}

	[Fact]
	public void ABiomassShortfallSellsBatteriesFirstThenHivesAtHalfPrice()
	{
		Begin();
		TestGame.Key("b");
		TestGame.Key("b");
		Home.LandFleet(60); // a hive
		Cycle(5);
		Engine.Frame();
		Assert.Equal(new[] { 2, 1 }, new[] { Info(0).batteries, Info(0).hives });
		// A shortfall of 150 sells both batteries, since one would leave -50; the 50 stored
		// afterwards means they returned 200, 100 each. The next 150 leaves -100, and selling the
		// hive brings storage to 650, so the hive returned 750.
		Home.ConsumeBiomass(Info(0).storedBiomass + 150);
		Engine.Frame();
		Assert.Equal(new[] { 0f, 1f, 50f }, new[] { Info(0).batteries, Info(0).hives, Info(0).storedBiomass });
		Home.ConsumeBiomass(150);
		Engine.Frame();
		Assert.Equal(new[] { 0f, 650f }, new[] { Info(0).hives, Info(0).storedBiomass });
	}
}
