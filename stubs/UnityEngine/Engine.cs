// Stand-in for the Unity engine: the frame loop that a Unity player runs (network messages, Start,
// Update, coroutines, OnGUI, destruction at the end of the frame), with Time, Screen, Debug,
// PlayerPrefs and Input. Engine is this stand-in's own entry point for the host program (example/)
// and the tests: it runs frames and takes the typed mouse and keyboard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> gameObjects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> pendingDestroy = new List<Object>();

		// Real-time pacing of frames; tests turn it off to run frames as fast as they can.
		public static bool realTime = true;
		public static int frameCount;

		// Forgets the whole scene and the engine's state, so that a test can build a new one.
		public static void Reset()
		{
			Network.Clear();
			foreach (GameObject go in gameObjects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			Input.buttonsDown.Clear();
			Input.axes.Clear();
			GUI.ClearState();
			Time.time = 0;
			frameCount = 0;
		}

		// Makes an object that is a prefab: it is not part of the scene until Instantiate copies it.
		public static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isPrefab = true;
			return go;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in gameObjects)
				if (go.name == name && go.inScene) return go;
			return null;
		}

		// Every scene object that is still alive.
		public static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in gameObjects) if (go.inScene) list.Add(go);
			return list;
		}

		static List<MonoBehaviour> Active()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (MonoBehaviour b in behaviours)
				if (b.enabled && !b.destroyed && !b.destroyRequested && b.gameObject.inScene) list.Add(b);
			return list;
		}

		// Sends one of Unity's messages (OnServerInitialized and the others) to every script that has
		// the method.
		public static void SendToAll(string method, params object[] args)
		{
			foreach (MonoBehaviour b in Active()) Call(b, method, args);
		}

		// Calls a method of that name on the script, whatever its visibility; false when it has none.
		public static bool Call(MonoBehaviour b, string method, object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), method, args.Length);
			// As in Unity, a message's method may leave its argument out.
			if (m == null && args.Length > 0 && (m = FindMethod(b.GetType(), method, 0)) != null) args = new object[0];
			if (m == null) return false;
			try
			{
				object result = m.Invoke(b, args);
				if (result is IEnumerator) b.StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.GetType().Name + " in " + b.GetType().Name + "." + method + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
			}
			return true;
		}

		// The script's method of that name and argument count, whatever its visibility; with
		// rpcOnly, only one marked [RPC].
		internal static MethodInfo FindMethod(Type type, string method, int argCount, bool rpcOnly = false)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == method && m.GetParameters().Length == argCount && (!rpcOnly || m.GetCustomAttribute<RPC>() != null)) return m;
			return null;
		}

		// One frame: network messages, Start before an object's first Update, Update, coroutines,
		// OnGUI (a pass for each input event, then Repaint), then the objects destroyed this frame go.
		public static void Frame()
		{
			DateTime begin = DateTime.UtcNow;
			Network.Poll();
			foreach (MonoBehaviour b in Active())
			{
				if (b.started) continue;
				b.started = true;
				Call(b, "Start", new object[0]);
			}
			foreach (MonoBehaviour b in Active())
				if (b.started && b.enabled && !b.destroyRequested) Call(b, "Update", new object[0]);
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyRequested || c.owner.destroyed) { c.done = true; continue; }
				if (c.waitingOn is Coroutine && !((Coroutine)c.waitingOn).done) continue;
				if (c.resumeTime > Time.time) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			GUI.RunOnGUI(Active());
			Input.EndFrame();
			foreach (Object o in pendingDestroy.ToArray()) Remove(o);
			pendingDestroy.Clear();
			Time.time += Time.deltaTime;
			frameCount++;
			if (realTime)
			{
				TimeSpan left = TimeSpan.FromSeconds(Time.deltaTime) - (DateTime.UtcNow - begin);
				if (left > TimeSpan.Zero) System.Threading.Thread.Sleep(left);
			}
		}

		// Frames go on for that many seconds of game time.
		public static void Wait(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
			for (int i = 0; i < frames; i++) Frame();
		}

		static void Remove(Object o)
		{
			if (o.destroyed) return;
			o.destroyed = true;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) Remove(child.gameObject);
				foreach (Component c in go.components) { c.destroyed = true; if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c); }
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				gameObjects.Remove(go);
			}
			else if (o is Component)
			{
				((Component)o).gameObject.components.Remove((Component)o);
				if (o is MonoBehaviour) behaviours.Remove((MonoBehaviour)o);
			}
		}

		// Runs a coroutine on to its next yield and notes what it waits for.
		internal static void Step(Coroutine c)
		{
			while (true)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogError(e.GetType().Name + " in coroutine of " + c.owner.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
					c.done = true;
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; return; }
					continue;
				}
				object y = top.Current;
				c.waitingOn = null;
				c.resumeTime = 0;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) c.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is Coroutine) c.waitingOn = y;
				return;
			}
		}

		// Typed input: the stand-in for the mouse and keyboard. GUI coordinates, origin top-left.
		public static void Click(float x, float y)
		{
			MoveMouse(x, y);
			Input.buttonsDown.Add("mouse 0");
			GUI.QueueClick();
		}

		public static void MoveMouse(float x, float y) { Input.mousePosition = new Vector3(x, UnityEngine.Screen.height - y, 0); }
		public static void Type(string text) { GUI.QueueText(text); }
		public static void Key(string name) { Input.buttonsDown.Add(name); }
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }
		public static void MapButton(string button, string key) { Input.buttonMap[button] = key; }

		// What the last frame showed: each GUI control drawn, then each object with a collider and
		// where it lies on the main camera's screen.
		public static List<string> Screen()
		{
			List<string> lines = GUI.Report();
			Camera cam = Camera.main;
			foreach (GameObject go in SceneObjects())
			{
				Collider col = go.GetComponent<Collider>();
				if (col == null || !col.enabled) continue;
				string where = "";
				if (cam != null)
				{
					Vector3 v = cam.WorldToViewportPoint(go.transform.position);
					if (v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1)
						where = " at " + F(v.x * UnityEngine.Screen.width) + " " + F(UnityEngine.Screen.height - v.y * UnityEngine.Screen.height);
					else where = " out of view";
				}
				lines.Add("object " + go.name + where);
			}
			return lines;
		}

		internal static string F(float f) { return Math.Round(f).ToString(CultureInfo.InvariantCulture); }
	}

	public static class Time
	{
		public static float deltaTime = 1f / 30f;
		public static float time;
	}

	public static class Screen
	{
		public static int width = 1600;
		public static int height = 900;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
	}

	// Kept in a file: one "key<TAB>value" line an entry.
	public static class PlayerPrefs
	{
		public static string path = "playerprefs.txt";
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values()
		{
			if (values != null) return values;
			values = new Dictionary<string, string>();
			if (File.Exists(path))
				foreach (string line in File.ReadAllLines(path))
				{
					string[] parts = line.Split('\t');
					if (parts.Length == 2) values[parts[0]] = parts[1];
				}
			return values;
		}

		static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(path, lines);
		}

		public static void Reload() { values = null; }

		public static string GetString(string key)
		{
			string v;
			return Values().TryGetValue(key, out v) ? v : "";
		}

		public static float GetFloat(string key)
		{
			string v;
			return Values().TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : 0f;
		}

		public static void SetString(string key, string value) { Values()[key] = (value ?? "").Replace("\t", " ").Replace("\n", " "); Save(); }
		public static void SetFloat(string key, float value) { Values()[key] = value.ToString("R", CultureInfo.InvariantCulture); Save(); }
	}

	public static class Input
	{
		internal static HashSet<string> buttonsDown = new HashSet<string>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Dictionary<string, string> buttonMap = new Dictionary<string, string>();

		// Origin bottom-left, as in Unity.
		public static Vector3 mousePosition;

		internal static void EndFrame() { buttonsDown.Clear(); }

		public static bool GetKeyDown(string name) { return buttonsDown.Contains(name); }

		public static bool GetButtonDown(string buttonName)
		{
			string key;
			return buttonMap.TryGetValue(buttonName, out key) && buttonsDown.Contains(key);
		}

		// A press lasts one frame here, so a held button is the same as one pressed this frame.
		public static bool GetButton(string buttonName) { return GetButtonDown(buttonName); }

		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}
	}
}
