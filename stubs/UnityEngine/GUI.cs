// Stand-in for the Unity engine: the immediate-mode GUI (IMGUI). OnGUI runs once for each input
// event (a click is one MouseDown pass, typed text one KeyDown pass) and then once for Repaint. A
// control reacts to an unused mouse event inside its rect (and inside the groups around it) and
// uses it up. Keyboard focus goes, as in IMGUI, to a control known by its script and its place in
// that script's OnGUI. Nothing is drawn: the Repaint pass is kept as text lines for Engine.Screen.
// Own code, written from the callers in src/ and Unity's documentation.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum EventType { MouseDown, MouseUp, KeyDown, Repaint, Layout, Used }

	public class Event
	{
		public EventType type;
		// GUI coordinates: origin top-left.
		public Vector2 mousePosition;
		// The typed text of a KeyDown event.
		internal string text = "";
		public static Event current;

		public void Use() { type = EventType.Used; }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
	}

	public class GUISkin : Object
	{
		public GUIStyle[] customStyles = new GUIStyle[0];
		public GUIStyle horizontalSliderThumb = new GUIStyle();
	}

	public static class GUI
	{
		public static Color color = Color.white, contentColor = Color.white, backgroundColor = Color.white;
		public static bool enabled = true, changed;
		// The tooltip of the last control drawn so far in this OnGUI call that is under the mouse
		// and has one.
		public static string tooltip = "";

		static readonly GUISkin defaultSkin = MakeDefaultSkin();
		static GUISkin currentSkin = defaultSkin;

		// As in Unity, setting null puts back the default skin.
		public static GUISkin skin
		{
			get { return currentSkin; }
			set { currentSkin = value == null ? defaultSkin : value; }
		}

		static GUISkin MakeDefaultSkin()
		{
			GUISkin s = new GUISkin();
			s.name = "default skin";
			s.customStyles = new GUIStyle[4];
			for (int i = 0; i < s.customStyles.Length; i++)
			{
				s.customStyles[i] = new GUIStyle();
				s.customStyles[i].name = "custom" + i;
			}
			s.horizontalSliderThumb.name = "horizontalsliderthumb";
			return s;
		}

		// A group or scroll view: where its contents' origin lies and what it clips them to, both
		// in screen coordinates.
		struct Clip
		{
			public Vector2 origin;
			public Rect rect;
		}

		static List<Event> queue = new List<Event>();
		// A click's MouseUp, handled in the frame after its MouseDown, as the button comes up.
		static List<Event> nextQueue = new List<Event>();
		// The button, toggle or grid that took the MouseDown: the script and the control's ordinal.
		static MonoBehaviour hotScript;
		static int hotIndex, pressableCount;
		static List<Clip> clips = new List<Clip>();
		static List<string> drawing, lastDrawn = new List<string>();
		static int pass;

		// The script whose OnGUI runs, and what it has drawn so far in this call.
		static MonoBehaviour script;
		static int fieldCount;
		static Dictionary<string, int> names = new Dictionary<string, int>();
		static string nextName;

		// Keyboard focus: the script and the ordinal of its focused text field.
		static MonoBehaviour focusScript;
		static int focusIndex;
		static bool focusTaken;
		// A FocusControl name not drawn yet, tried in that pass and the next.
		static MonoBehaviour pendingScript;
		static string pendingName;
		static int pendingPass;

		public static void Label(Rect position, string text) { Label(position, new GUIContent(text)); }
		public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image)); }
		public static void Label(Rect position, GUIContent content) { Draw("label", Abs(position), content, ""); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text)); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Label(position, content); }
		public static void Box(Rect position, string text) { Draw("box", Abs(position), new GUIContent(text), ""); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, text); }

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text)); }
		public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text)); }

		public static bool Button(Rect position, GUIContent content)
		{
			Rect abs = Abs(position);
			bool clicked = Pressed(abs);
			Draw("button", abs, content, "");
			return clicked;
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text)); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, new GUIContent(text)); }

		public static bool Toggle(Rect position, bool value, GUIContent content)
		{
			Rect abs = Abs(position);
			if (Pressed(abs))
			{
				value = !value;
				changed = true;
			}
			Draw("toggle", abs, content, value ? " on" : " off");
			return value;
		}

		public static string TextField(Rect position, string text) { return TextField(position, text, null); }

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			if (text == null) text = "";
			int index = fieldCount++;
			if (nextName != null)
			{
				names[nextName] = index;
				if (pendingScript == script && pendingName == nextName && pass - pendingPass <= 1)
				{
					pendingScript = null;
					SetFocus(index);
				}
			}
			Rect abs = Abs(position);
			Event e = Event.current;
			if (Clicked(abs))
			{
				SetFocus(index);
				e.Use();
			}
			bool focused = script != null && focusScript == script && focusIndex == index;
			if (focused && enabled && e != null && e.type == EventType.KeyDown && !string.IsNullOrEmpty(e.text))
			{
				text += e.text;
				changed = true;
				e.Use();
			}
			Draw("textfield", abs, new GUIContent(text), focused ? " focused" : "");
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return HorizontalSlider(position, value, leftValue, rightValue, null, null);
		}

		// A click moves the value straight to the point: left to right across the rect's width.
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			Rect abs = Abs(position);
			if (Clicked(abs))
			{
				float t = Mathf.Clamp01((Event.current.mousePosition.x - abs.x) / abs.width);
				float v = leftValue + (rightValue - leftValue) * t;
				if (v != value) changed = true;
				value = v;
				Event.current.Use();
			}
			Draw("slider", abs, null, null, " value " + value.ToString("0.##", CultureInfo.InvariantCulture));
			return value;
		}

		// xCount cells a row, all of one size, filling the rect.
		public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style)
		{
			Rect abs = Abs(position);
			int count = contents == null ? 0 : contents.Length;
			int columns = Math.Max(1, xCount), rows = (count + columns - 1) / columns;
			int under = -1;
			Event e = Event.current;
			if (rows > 0 && e != null && Under(abs, e.mousePosition))
			{
				int col = Math.Min(columns - 1, (int)((e.mousePosition.x - abs.x) * columns / abs.width));
				int row = Math.Min(rows - 1, (int)((e.mousePosition.y - abs.y) * rows / abs.height));
				if (row * columns + col < count) under = row * columns + col;
			}
			if (Pressed(abs) && under >= 0)
			{
				if (under != selected) changed = true;
				selected = under;
			}
			List<string> cells = new List<string>();
			for (int i = 0; i < count; i++)
			{
				GUIContent c = contents[i];
				cells.Add(c == null ? "" : !string.IsNullOrEmpty(c.text) ? c.text : c.image != null ? c.image.name ?? "" : "");
			}
			string tip = under >= 0 && contents[under] != null ? contents[under].tooltip : null;
			Draw("grid", abs, null, tip, " selected " + selected + " [" + string.Join(" | ", cells) + "]");
			return selected;
		}

		public static void BeginGroup(Rect position) { Push(position, new Vector2(0, 0)); }
		public static void EndGroup() { Pop(); }

		// The view rect only sizes the scroll bars, which are not drawn here; the scroll position
		// comes back as it was given.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Push(position, scrollPosition);
			return scrollPosition;
		}

		public static void EndScrollView() { Pop(); }

		public static void SetNextControlName(string name) { nextName = name; }

		// Focuses the named text field of this script if it is already drawn in this pass, or else
		// the one of that name drawn later in this pass or in the next.
		public static void FocusControl(string name)
		{
			int index;
			if (name != null && names.TryGetValue(name, out index))
			{
				SetFocus(index);
				return;
			}
			pendingScript = script;
			pendingName = name;
			pendingPass = pass;
		}

		// Called by Engine.Frame: runs OnGUI on the scripts, a pass for each queued input event,
		// then the Repaint pass.
		internal static void RunOnGUI(List<MonoBehaviour> scripts)
		{
			List<Event> events = new List<Event>(queue);
			queue = nextQueue;
			nextQueue = new List<Event>();
			Event repaint = new Event();
			repaint.type = EventType.Repaint;
			repaint.mousePosition = MouseNow();
			events.Add(repaint);
			foreach (Event e in events)
			{
				pass++;
				if (pendingScript != null && pass - pendingPass > 1) pendingScript = null;
				bool click = e.type == EventType.MouseDown;
				focusTaken = false;
				drawing = e.type == EventType.Repaint ? new List<string>() : null;
				foreach (MonoBehaviour b in scripts)
				{
					if (!b.enabled || b.destroyRequested || b.destroyed) continue;
					Event.current = e;
					Reset(b);
					Engine.Call(b, "OnGUI", new object[0]);
				}
				// A click that no text field took (and no FocusControl answered) drops the focus.
				if (click && !focusTaken) focusScript = null;
				if (drawing != null) lastDrawn = drawing;
				drawing = null;
			}
			script = null;
			Event.current = null;
		}

		// The GUI state at the start of each OnGUI call, as Unity sets it.
		static void Reset(MonoBehaviour b)
		{
			script = b;
			color = contentColor = backgroundColor = Color.white;
			enabled = true;
			changed = false;
			skin = null;
			tooltip = "";
			clips.Clear();
			fieldCount = 0;
			pressableCount = 0;
			names.Clear();
			nextName = null;
		}

		internal static void ClearState()
		{
			queue.Clear();
			nextQueue.Clear();
			hotScript = null;
			lastDrawn = new List<string>();
			focusScript = null;
			pendingScript = null;
		}

		internal static void QueueClick()
		{
			queue.Add(new Event { type = EventType.MouseDown, mousePosition = MouseNow() });
			nextQueue.Add(new Event { type = EventType.MouseUp, mousePosition = MouseNow() });
		}
		internal static void QueueText(string text) { queue.Add(new Event { type = EventType.KeyDown, mousePosition = MouseNow(), text = text ?? "" }); }

		// The controls drawn in the last Repaint pass, a line each.
		internal static List<string> Report() { return new List<string>(lastDrawn); }

		static Vector2 MouseNow() { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }

		static void SetFocus(int index)
		{
			focusScript = script;
			focusIndex = index;
			focusTaken = true;
		}

		static Clip Top()
		{
			if (clips.Count > 0) return clips[clips.Count - 1];
			Clip screen = new Clip();
			screen.rect = new Rect(0, 0, Screen.width, Screen.height);
			return screen;
		}

		static void Push(Rect position, Vector2 scroll)
		{
			Rect abs = Abs(position);
			Rect outer = Top().rect;
			float x = Math.Max(abs.x, outer.x), y = Math.Max(abs.y, outer.y);
			Clip c = new Clip();
			c.rect = new Rect(x, y, Math.Max(0, Math.Min(abs.xMax, outer.xMax) - x), Math.Max(0, Math.Min(abs.yMax, outer.yMax) - y));
			c.origin = new Vector2(abs.x - scroll.x, abs.y - scroll.y);
			clips.Add(c);
		}

		static void Pop()
		{
			if (clips.Count == 0) Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing.");
			else clips.RemoveAt(clips.Count - 1);
		}

		static Rect Abs(Rect r)
		{
			Vector2 o = Top().origin;
			return new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
		}

		// The point lies on the control and on the visible part of the groups around it.
		static bool Under(Rect abs, Vector2 p) { return abs.Contains(p) && Top().rect.Contains(p); }

		static bool Clicked(Rect abs)
		{
			Event e = Event.current;
			return e != null && e.type == EventType.MouseDown && enabled && Under(abs, e.mousePosition);
		}

		// As in IMGUI, a button, toggle or grid takes the MouseDown on it, and acts when the MouseUp
		// that follows comes on it too.
		static bool Pressed(Rect abs)
		{
			int index = pressableCount++;
			Event e = Event.current;
			if (Clicked(abs))
			{
				hotScript = script;
				hotIndex = index;
				e.Use();
				return false;
			}
			if (e == null || e.type != EventType.MouseUp || hotScript != script || hotIndex != index) return false;
			hotScript = null;
			e.Use();
			return enabled && Under(abs, e.mousePosition);
		}

		static void Draw(string kind, Rect abs, GUIContent content, string value)
		{
			Draw(kind, abs, Describe(content), content == null ? null : content.tooltip, value);
		}

		// Every control ends here: it takes the name set for it, sets the tooltip when under the
		// mouse, and in the Repaint pass, if any of it can be seen, becomes a line of the report.
		static void Draw(string kind, Rect abs, string what, string tip, string value)
		{
			nextName = null;
			Event e = Event.current;
			if (e == null) return;
			if (!string.IsNullOrEmpty(tip) && Under(abs, e.mousePosition)) tooltip = tip;
			if (drawing == null || e.type != EventType.Repaint || abs.width <= 0 || abs.height <= 0) return;
			Rect clip = Top().rect;
			if (abs.x >= clip.xMax || abs.xMax <= clip.x || abs.y >= clip.yMax || abs.yMax <= clip.y) return;
			string line = kind + (what == null ? "" : " " + what) + " at " + Engine.F(abs.x) + " " + Engine.F(abs.y) + " " + Engine.F(abs.width) + "x" + Engine.F(abs.height) + value;
			if (!string.IsNullOrEmpty(tip)) line += " tooltip \"" + tip + "\"";
			if (!enabled) line += " disabled";
			drawing.Add(line);
		}

		// The text in quotes, or the image as [image name] when there is no text.
		static string Describe(GUIContent c)
		{
			if (c == null) return null;
			if (string.IsNullOrEmpty(c.text) && c.image != null) return "[image " + (c.image.name ?? "") + "]";
			return "\"" + (c.text ?? "") + "\"";
		}
	}
}
