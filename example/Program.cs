// The host program: it does the part of the Unity player. It builds the scene the game's scripts
// expect (objects, prefabs, inspector values, blank placeholder art and sounds), runs the frame loop
// of the engine stand-in (stubs/UnityEngine) and turns typed lines into mouse and keyboard input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--prefs") PlayerPrefs.path = args[i + 1];
			else if (args[i] == "--size")
			{
				string[] size = args[i + 1].Split('x');
				UnityEngine.Screen.width = int.Parse(size[0]);
				UnityEngine.Screen.height = int.Parse(size[1]);
			}
		}
		BuildScene();
		RunCommands(Console.In);
		Network.Disconnect();
		return 0;
	}

	// The game's input settings: Fire1 is mouse button 0; chat, next and prev are keys no script
	// reads by name.
	public static void MapInput()
	{
		Engine.MapButton("Fire1", "mouse 0");
		Engine.MapButton("chat", "tab");
		Engine.MapButton("next", "right");
		Engine.MapButton("prev", "left");
	}

	static Texture2D Art(string name) { return new Texture2D(name); }
	static AudioClip Sound(string name) { return new AudioClip(name); }
	static GUIStyle Style(string name) { GUIStyle style = new GUIStyle(); style.name = name; return style; }

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}

	// The scene, made in the same order on every peer so that its network views get the same ids.
	public static GameEngine BuildScene()
	{
		MapInput();

		// Camera rig: SpaceCamOrbit turns it, the main camera is its child.
		GameObject rig = new GameObject("CameraRig");
		GameObject mainCamera = Child(rig, "Main Camera", new Vector3(0, 0, -1000));
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		SpaceCamOrbit orbit = rig.AddComponent<SpaceCamOrbit>();

		// The overlay camera that VectorGui draws lines, circles, triangles and panels on.
		GameObject guiCamera = new GameObject("GUI Camera");
		guiCamera.transform.position = new Vector3(0, -5000, 0);
		Camera overlay = guiCamera.AddComponent<Camera>();
		overlay.orthographic = true;
		VectorGui vectorGui = guiCamera.AddComponent<VectorGui>();
		vectorGui.WorldCam = mainCamera.GetComponent<Camera>();
		vectorGui.Line = Engine.Prefab("Line");
		vectorGui.Line.AddComponent<LineRenderer>();
		vectorGui.Circle = Engine.Prefab("Circle");
		vectorGui.Circle.AddComponent<Renderer>();
		vectorGui.triangle = Engine.Prefab("Triangle");
		vectorGui.triangle.AddComponent<Renderer>();
		VectorGui.TextureClass textures = new VectorGui.TextureClass();
		foreach (System.Reflection.FieldInfo field in typeof(VectorGui.TextureClass).GetFields())
			field.SetValue(textures, Art(field.Name));
		vectorGui.textures = textures;
		vectorGui.sounds = new VectorGui.SoundClass();
		vectorGui.sounds.buttonPress = Sound("buttonPress");
		vectorGui.sounds.launchFleet = Sound("launchFleet");
		vectorGui.CustomSkin = new GUISkin();
		vectorGui.CustomSkin.customStyles = new GUIStyle[] { Style("tooltip"), Style("line"), Style("warning"), Style("resource") };

		// The planet view shown while a star is focused.
		GameObject planetGroup = Engine.Prefab("PlanetGroup");
		PlanetScript planetScript = planetGroup.AddComponent<PlanetScript>();
		planetScript.trailObject = Child(planetGroup, "Trail", Vector3.zero);
		planetScript.trailObject.AddComponent<LineRenderer>();
		planetScript.planet = Child(planetGroup, "Planet", new Vector3(7, 0, 0));
		planetScript.planet.AddComponent<Renderer>();
		planetScript.trackingObject = Child(planetGroup, "Tracking", Vector3.zero);
		planetScript.classColours = new Color[] { new Color(0.6f, 0.6f, 0.6f), new Color(0.9f, 0.7f, 0.3f), new Color(0.3f, 0.8f, 0.3f), new Color(0.2f, 0.4f, 1f), new Color(0.1f, 0.6f, 0.1f) };
		planetScript.classTextures = new Texture2D[] { Art("barren"), Art("desert"), Art("terrestrial"), Art("aquatic"), Art("jungle") };
		string[] buildingNames = { "Accelerator", "Battery", "Hive", "Spire" };
		planetScript.buildings = new GameObject[buildingNames.Length];
		for (int i = 0; i < buildingNames.Length; i++)
		{
			GameObject building = Engine.Prefab(buildingNames[i]);
			building.AddComponent<Renderer>();
			Child(building, "Model", new Vector3(0, 1, 0)).AddComponent<BuildingScript>();
			planetScript.buildings[i] = building;
		}

		// Stars: a plain background star, and the real star that can be clicked and owned.
		GameObject fakeStar = Engine.Prefab("FakeStar");
		GameObject realStar = Engine.Prefab("Star");
		realStar.AddComponent<NetworkView>();
		StarScript starScript = realStar.AddComponent<StarScript>();
		starScript.planetGroup = planetGroup;
		starScript.rotUpSound = Sound("rotUp");
		realStar.AddComponent<SphereCollider>().radius = 2.5f;

		// Scene objects with network views, in a fixed order.
		GameObject engineObject = new GameObject("GameEngine");
		engineObject.AddComponent<NetworkView>();
		GameObject starField = new GameObject("StarField");
		starField.AddComponent<NetworkView>();
		Stars stars = starField.AddComponent<Stars>();
		stars.fakeStar = fakeStar;
		stars.realStar = realStar;
		stars.guiCamera = guiCamera;
		GameObject chat = new GameObject("Chat");
		chat.AddComponent<NetworkView>();
		ChatGUI chatGUI = chat.AddComponent<ChatGUI>();
		chatGUI.ChatFont = Style("chat");

		GameEngine engine = engineObject.AddComponent<GameEngine>();
		engine.starField = starField;
		engine.chatBox = chatGUI;
		engine.guiCamera = guiCamera;
		engine.cam = orbit;
		engine.customStyle = Style("voteSlider");
		HelperClasses.StarRules rules = new HelperClasses.StarRules();
		rules.numInField = 30; rules.fieldRadius = 50; rules.maxConnections = 3; rules.maxConnectionDistance = 40; rules.cycleTime = 2;
		rules.maxHivePop = 60; rules.maxSpirePop = 100; rules.hiveGeneration = 10; rules.spireGeneration = 20;
		rules.hiveUpkeep = 100; rules.spireUpkeep = 80; rules.batteryUpkeep = 20;
		rules.growthBuildTime = 5; rules.batteryBuildTime = 2; rules.hiveBuildTime = 4; rules.spireBuildTime = 4; rules.terraformTime = 10;
		rules.batteryPrice = 200; rules.hivePrice = 1500; rules.spirePrice = 1500;
		engine.rules = rules;
		vectorGui.engine = engine;

		// The player prefab that each peer makes for itself when it hosts or joins.
		GameObject player = Engine.Prefab("Player");
		player.AddComponent<NetworkView>();
		PlayerScript playerScript = player.AddComponent<PlayerScript>();
		playerScript.sounds = new PlayerScript.SoundClass();
		playerScript.sounds.nextPlanet = Sound("nextPlanet");
		playerScript.sounds.prevPlanet = Sound("prevPlanet");
		playerScript.sounds.overviewOn = Sound("overviewOn");
		playerScript.sounds.overviewOff = Sound("overviewOff");
		playerScript.sounds.alertSound = Sound("alert");
		playerScript.buttonLeft = Style("left");
		playerScript.buttonRight = Style("right");
		playerScript.buttonOverview = Style("overview");
		playerScript.buttonOverviewLeft = Style("overviewLeft");
		playerScript.buttonOverviewRight = Style("overviewRight");
		playerScript.notificationBox = Style("notificationBox");
		playerScript.notificationBoxText = Style("note");
		playerScript.rtfuToggle = Style("ready");
		playerScript.playerColour = Color.white;

		GameObject networkObject = new GameObject("Network");
		NetworkControl control = networkObject.AddComponent<NetworkControl>();
		control.Player = player;
		control.engine = engine;
		control.logoTex = Art("logo");
		return engine;
	}

	// One command a line; frames go on between them. Ends at quit or at the end of the input.
	static void RunCommands(System.IO.TextReader input)
	{
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = input.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		while (true)
		{
			string line;
			if (lines.TryTake(out line))
			{
				if (!Apply(line.Trim())) return;
			}
			else if (lines.IsCompleted) return;
			Engine.Frame();
		}
	}

	static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

	// Returns false for quit.
	public static bool Apply(string line)
	{
		string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
			case "click": Engine.Click(Number(words[1]), Number(words[2])); break;
			case "move": Engine.MoveMouse(Number(words[1]), Number(words[2])); break;
			case "type": Engine.Type(line.Length > 5 ? line.Substring(5) : ""); break;
			case "key": Engine.Key(words[1]); break;
			case "axis": Engine.SetAxis(words[1], Number(words[2])); break;
			case "wait": Engine.Wait(Number(words[1])); break;
			case "screen":
				Console.WriteLine("--- screen ---");
				foreach (string shown in Engine.Screen()) Console.WriteLine(shown);
				Console.WriteLine("--- end ---");
				break;
			case "quit": return false;
			default: Console.WriteLine("unknown command: " + line); break;
		}
		return true;
	}
}
