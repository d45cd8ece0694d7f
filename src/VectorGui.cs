/*
 * Draws camera-space overlays that follow objects seen by WorldCam: fading lines, circles,
 * spinning warning triangles and animated info boxes with IMGUI menus. Each tracked-record array
 * is index-aligned with an array of spawned GameObjects. The Add methods insert at the front, the
 * Remove methods start a fade by disabling an entry and setting existTime to 1, and the Update
 * passes call the Delete methods once existTime drops below zero. Update places the GameObjects by
 * projecting world positions through WorldCam into viewport space and back out through this
 * object's own camera. For info boxes, UpdateBox stores topCorner and iconPlace, and the OnGUI
 * draw methods turn these into screen rects, with the box's rotation value driving both the
 * leader-line swing and the panel's open and close sizes.
 */
using UnityEngine;

public class VectorGui : MonoBehaviour {
	/// <summary>
	/// Camera that sees the tracked world objects; positions are projected through it to viewport
	/// coordinates and then placed in this object's own camera space, so the overlays stay over
	/// their targets on screen.
	/// </summary>
	public Camera WorldCam;

	/// <summary>
	/// Prefabs cloned for each tracked line, circle and triangle; each info box also clones Line
	/// twice for its two leader segments.
	/// </summary>
	public GameObject Line;
	public GameObject Circle;
	public GameObject triangle;

	/// <summary>
	/// Receives the build, cancel, launch and landing commands issued by the menu buttons drawn in
	/// OnGUI.
	/// </summary>
	public GameEngine engine;

	/// <summary>
	/// Each tracking array is kept index-aligned with the GameObject array after it: entry i's
	/// visual is the GameObject at the same index, and every add, delete and compaction rewrites
	/// both arrays together.
	/// </summary>
	private HelperClasses.Circle[] trackingCircles = new HelperClasses.Circle[0];
	private GameObject[] circles = new GameObject[0];

	private HelperClasses.Triangle[] trackingTris = new HelperClasses.Triangle[0];
	private GameObject[] tris = new GameObject[0];

	private HelperClasses.Line[] TrackingLines = new HelperClasses.Line[0];
	private GameObject[] lines = new GameObject[0];
	
	/// <summary>
	/// Info boxes hold their own two segment GameObjects in box.lines rather than in a parallel
	/// array.
	/// </summary>
	private HelperClasses.InfoBox[] boxes = new HelperClasses.InfoBox[0];
	/// <summary>
	/// Slider value for the launch menu; a single field shared by every military box, so it
	/// persists between frames and across boxes.
	/// </summary>
	private float dudesToLaunch = 0;

	[System.Serializable]
	public class TextureClass
	{
		public Texture2D batteryTex;
		public Texture2D growthTex;
		public Texture2D buildIcon;
		public Texture2D hiveIcon;
		public Texture2D spireIcon;
		public Texture2D terraformIcon;
		public Texture2D milIcon;
		public Texture2D battleIcon;
		public Texture2D retreatIcon;
		public Texture2D launchIcon;
		public Texture2D mergeIcon;
		public Texture2D landIcon;
		public Texture2D pathfindIcon;
	}
	
	[System.Serializable]
	public class SoundClass
	{
		public AudioClip buttonPress;
		public AudioClip launchFleet;
	}

	public TextureClass textures;
	public SoundClass sounds;
	
	public GUISkin CustomSkin;
	
	/// <summary>
	/// Set through SetPlayer; compared with star and fleet owners to decide which rows and buttons
	/// are shown.
	/// </summary>
	PlayerScript localPlayer;

	// Use this for initialization
	void Start () {
	}

	public void SetPlayer(PlayerScript newPlayer)
	{
		localPlayer = newPlayer;
	}
	
	// Update is called once per frame
	void Update (){
		// Update only moves and fades the overlay objects and advances box rotation; OnGUI later
		// reads the topCorner and iconPlace that UpdateBoxes leaves on each box.
		UpdateLines();
		UpdateCircles();
		UpdateBoxes();
		UpdateTriangles();
	}

	/// <summary>
	/// Fades each line in while it is enabled and out after RemoveLine, then deletes the lines
	/// whose existTime has fallen below zero.
	/// </summary>
	void UpdateLines ()
	{
		int[] removeIndices = new int[0];
		for (int i = 0; i < TrackingLines.Length; i ++)
		{
			// Mathf.Lerp clamps its factor to 0..1, so alpha rises over the first second of
			// existTime and then stays at 1 however long the line lives.
			float alpha = Mathf.Lerp(0, 1, TrackingLines[i].existTime);

			// WorldToViewportPoint gives normalized screen x and y plus depth z;
			// ViewportToWorldPoint on this object's camera turns that back into a point in the
			// overlay camera's space.
			Vector3 startWorld = WorldCam.WorldToViewportPoint(TrackingLines[i].start.position);
			Vector3 startScreen = camera.ViewportToWorldPoint(startWorld);

			Vector3 endWorld = WorldCam.WorldToViewportPoint(TrackingLines[i].end.position);
			// The end point reuses the start's depth, so both ends lie at the same distance from
			// the overlay camera.
			Vector3 endScreen = camera.ViewportToWorldPoint(new Vector3(endWorld.x, endWorld.y, startWorld.z));

			// Each end is pulled toward the other by endMargin along the line. For example, start
			// (0,0), end (10,0) and endMargin 1 give a segment from (1,0) to (9,0).
			Vector3 adjStart = (endScreen - startScreen)/(endScreen - startScreen).magnitude * TrackingLines[i].endMargin + startScreen;
			Vector3 adjEnd = (startScreen - endScreen)/(startScreen - endScreen).magnitude * TrackingLines[i].endMargin + endScreen;

			lines[i].GetComponent<LineRenderer>().SetPosition(0, adjStart);
			lines[i].GetComponent<LineRenderer>().SetPosition(1, adjEnd);
			lines[i].GetComponent<LineRenderer>().SetColors(new Color(TrackingLines[i].startColour.r, TrackingLines[i].startColour.g, TrackingLines[i].startColour.b, TrackingLines[i].startColour.a * alpha), new Color(TrackingLines[i].endColour.r, TrackingLines[i].endColour.g, TrackingLines[i].endColour.b, TrackingLines[i].endColour.a * alpha));

			// existTime counts up without limit while the line is enabled. When it is disabled,
			// existTime counts down at twice the rate, so the fade that RemoveLine starts at 1
			// lasts half a second.
			if(TrackingLines[i].enabled)
			{
				TrackingLines[i].existTime += Time.deltaTime;
			}
			else
			{
				TrackingLines[i].existTime -= Time.deltaTime * 2;
				if(TrackingLines[i].existTime < 0)
				{
					// Each new index goes to the front, so removeIndices ends up in descending
					// order; hits at 1 and 4 give [4, 1].
					int[] newArray = new int[removeIndices.Length + 1];
					for(int j = 0; j < newArray.Length; j ++)
					{
						if(j==0)
						{
							newArray[j] = i;
						}
						else
						{
							newArray[j] = removeIndices[j-1];
						}
					}
					removeIndices = newArray;
				}
			}
		}
		// Deleting the highest index first means each compaction only shifts entries above it,
		// never an entry whose index is still waiting in this list.
		for(int i = 0; i < removeIndices.Length; i ++)
		{
			DeleteLine (TrackingLines[removeIndices[i]]);
		}
	}



	/// <summary>
	/// Follows the same fade lifecycle as UpdateLines, moving each circle GameObject to its
	/// projected point and tinting its material with the faded colour.
	/// </summary>
	void UpdateCircles()
	{
		int[] removeIndices = new int[0];
		for (int i = 0; i < trackingCircles.Length; i ++)
		{
			float alpha = Mathf.Lerp(0, 1, trackingCircles[i].existTime);

			Vector3 world = WorldCam.WorldToViewportPoint(trackingCircles[i].location.position);
			Vector3 position = camera.ViewportToWorldPoint(world);
			circles[i].transform.position = position;
			circles[i].renderer.material.color = new Color(trackingCircles[i].colour.r, trackingCircles[i].colour.g, trackingCircles[i].colour.b, trackingCircles[i].colour.a * alpha);
			if(trackingCircles[i].enabled)
			{
				trackingCircles[i].existTime += Time.deltaTime;
			}
			else
			{
				trackingCircles[i].existTime -= Time.deltaTime * 2;
				if(trackingCircles[i].existTime < 0)
				{
					int[] newArray = new int[removeIndices.Length + 1];
					for(int j = 0; j < newArray.Length; j ++)
					{
						if(j==0)
						{
							newArray[j] = i;
						}
						else
						{
							newArray[j] = removeIndices[j-1];
						}
					}
					removeIndices = newArray;
				}
			}
		}
		// The records are copied out before any deletion, so each DeleteCircle call works from a
		// record rather than from an index into an array that is shrinking.
		HelperClasses.Circle[] RemovedCircles = new HelperClasses.Circle[removeIndices.Length];
		for(int i = 0; i < removeIndices.Length; i ++)
		{
			RemovedCircles[i] = trackingCircles [removeIndices[i]];
		}
		for(int i = 0; i < RemovedCircles.Length; i ++)
		{
			// Rechecks enabled here; DeleteCircle also refuses enabled circles.
			if(!RemovedCircles[i].enabled)
			DeleteCircle(RemovedCircles[i]);
		}
	}
	
	/// <summary>
	/// Triangles follow a fixed timeline driven by existTime. From 0 to 1 they fade in while
	/// shrinking from scale 20 to 3, from 1 to 3 they hold steady, and from 3 to 4 they fade out
	/// while growing again. Spin is fastest at the ends and slowest near existTime 2.
	/// </summary>
	void UpdateTriangles ()
	{
		int[] removeIndices = new int[0];
		for (int i = 0; i < trackingTris.Length; i ++)
		{
			float alpha = 0;
			// Example alpha values: existTime 0.5 gives 0.5, existTime 2 gives 1, existTime 3.5
			// gives Lerp(1,0,0.5) = 0.5, and from 4 onward the clamp holds it at 0.
			if(trackingTris[i].existTime > 3)
			{
				alpha = Mathf.Lerp (1, 0, trackingTris[i].existTime-3);
			}
			else if(trackingTris[i].existTime <= 3 && trackingTris[i].existTime > 1)
			{
				alpha = 1;
			}
			else if( trackingTris[i].existTime <= 1)
			{
				alpha = Mathf.Lerp (0, 1, trackingTris[i].existTime);
			}

			Vector3 world = WorldCam.WorldToViewportPoint(trackingTris[i].location.position);
			Vector3 position = camera.ViewportToWorldPoint(world);
			tris[i].transform.position = position;
			tris[i].renderer.material.color = new Color(trackingTris[i].colour.r, trackingTris[i].colour.g, trackingTris[i].colour.b, trackingTris[i].colour.a * alpha);

			float rotDelta = trackingTris[i].rotSpeed;
			float scale = 1;
			// The spin multiplier is Lerp(20, 2, sin(pi*t/4)). At t 0 it is 20; at t 2 the sine is
			// 1 and the multiplier drops to 2; at t 4 the sine is 0 and it is back to 20.
			rotDelta *= Mathf.Lerp(20, 2, Mathf.Sin (Mathf.PI * (trackingTris[i].existTime/4f)));
			if(trackingTris[i].existTime > 3)
			{
				// Existtime 4 gives sin(pi/2) = 1, so scale reaches 20. During existTime 0 to 1,
				// sin(pi*t/2) carries the scale from 20 down to 3.
				scale = Mathf.Lerp (3, 20, Mathf.Sin (Mathf.PI * ((trackingTris[i].existTime-3)/2f)));
			}
			else if(trackingTris[i].existTime <= 3 && trackingTris[i].existTime > 1)
			{
				scale = 3;
			}
			else if( trackingTris[i].existTime <= 1)
			{
				scale = Mathf.Lerp (20, 3, Mathf.Sin (Mathf.PI * (trackingTris[i].existTime/2f)));
			}
			// Rotate adds to the current rotation every frame, so the angle accumulates rather
			// than being set.
			tris[i].transform.Rotate(0,0, Time.deltaTime * rotDelta);
			tris[i].transform.localScale = new Vector3(scale, scale, scale);

			if(trackingTris[i].enabled)
			{
				trackingTris[i].existTime += Time.deltaTime;
			}
			else
			{
				// Disabled triangles count down at the normal rate, which plays the timeline
				// backwards before deletion.
				trackingTris[i].existTime -= Time.deltaTime;
				if(trackingTris[i].existTime < 0)
				{
					int[] newArray = new int[removeIndices.Length + 1];
					for(int j = 0; j < newArray.Length; j ++)
					{
						if(j==0)
						{
							newArray[j] = i;
						}
						else
						{
							newArray[j] = removeIndices[j-1];
						}
					}
					removeIndices = newArray;
				}
			}
		}
		HelperClasses.Triangle[] RemovedTris = new HelperClasses.Triangle[removeIndices.Length];
		for(int i = 0; i < removeIndices.Length; i ++)
		{
			RemovedTris[i] = trackingTris [removeIndices[i]];
		}
		for(int i = 0; i < RemovedTris.Length; i ++)
		{
			if(!RemovedTris[i].enabled)
				DeleteTri(RemovedTris[i]);
		}
	}



	/// <summary>
	/// Advances the box's rotation animation and derives two leader segments from the tracked
	/// point: one running out at an angle to topCorner, and one running horizontally from there
	/// toward iconPlace. Both points are stored on the box for the OnGUI draw methods.
	/// </summary>
	void UpdateBox (HelperClasses.InfoBox box, float defaultAngle, float line1MaxLength, float line2MaxLength)
	{
		// alpha reaches 1 after 0.2 s of existTime, and iconAlpha ramps from 0.2 s to 0.4 s, so
		// the first segment grows before the icon segment slides out.
		float alpha = Mathf.Lerp(0, 1, box.existTime * 5);
		float iconAlpha = Mathf.Lerp(0, 1, box.existTime * 5 - 1);
		
		// rotatingUp climbs at 30 per second and parks at 60, the open state. rotatingDown climbs
		// at 60 per second to 120 and then wraps to 0, the closed state. Opening from 0 therefore
		// takes two seconds and closing from 60 takes one.
		if(box.rotatingUp)
		{
			box.rotation += Time.deltaTime * 30;
			if(box.rotation >= 60)
			{
				box.rotatingUp = false;
				box.rotation = 60;
			}
		}
		if(box.rotatingDown)
		{
			box.rotation += Time.deltaTime * 60;
			if(box.rotation >= 120)
			{
				box.rotatingDown = false;
				box.rotation = 0;
			}
		}
		Vector3 world = WorldCam.WorldToViewportPoint(box.location.position);
		Vector3 start = camera.ViewportToWorldPoint(world);
		Vector3 correct = Vector3.zero;
		Vector3 end = Vector3.zero;
		float nextAngle = 0;
		// This is the default angle for rotations 5 to 30: the clamped Lerp swings from
		// defaultAngle at 5 to 405 at 30. Angles are in degrees, with sin for x and cos for y, so
		// 0 points up and angles grow clockwise; 270 gives (-line1MaxLength, 0).
		nextAngle = Mathf.Lerp (defaultAngle, 405, (box.rotation-5)/25f);
		if(box.rotation >= 0 && box.rotation < 5)
		{
			// From 0 to 5 the angle stays at defaultAngle while the second segment stretches
			// leftward from half to full line2MaxLength.
			float alpha2 = Mathf.Lerp(-0.5f, -1f, box.rotation/5f) * line2MaxLength;
			nextAngle = defaultAngle;
			correct = start + new Vector3(Mathf.Sin(nextAngle * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation >= 5 && box.rotation < 20)
		{
			float alpha2 = -1f * line2MaxLength;
			correct = start + new Vector3(Mathf.Sin(nextAngle * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation >= 20 && box.rotation <= 30)
		{
			// Between 20 and 30 the second segment swings from full length left to full length
			// right, passing through zero length.
			float alpha2 = Mathf.Lerp(-1f, 1f, (box.rotation - 20)/10f) * line2MaxLength;
			correct = start + new Vector3(Mathf.Sin(nextAngle * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation > 30 && box.rotation <= 60)
		{
			// Here the factor (rotation-20)/10 is above 1, so Lerp clamps it and the second
			// segment stays at full length to the right. The first segment uses a fixed angle
			// given directly in radians.
			float alpha2 = Mathf.Lerp(-1f, 1f, (box.rotation - 20)/10f) * line2MaxLength;
			correct = start + new Vector3(Mathf.Sin(7.0685835f) * line1MaxLength, Mathf.Cos(7.0685835f)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation  > 60 && box.rotation <= 90)
		{
			// From 60 to 90 the box begins closing: the second segment shrinks from full right to
			// zero while the angle eases from 405 toward defaultAngle+360, which is the same
			// direction as defaultAngle.
			float alpha2 = Mathf.Lerp(1f, 0f, (box.rotation - 60)/30f) * line2MaxLength;
			nextAngle = Mathf.Lerp (405, defaultAngle + 360, (box.rotation - 60)/60f);
			correct = start + new Vector3(Mathf.Sin(nextAngle * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation  > 90 && box.rotation <= 110)
		{
			// From 90 to 110 the second segment regrows to the left, and from 110 to 120 it trims
			// back to half length. This matches the rotation-0 state, so the wrap to 0 causes no
			// jump.
			float alpha2 = Mathf.Lerp(0f, -1f, (box.rotation - 90)/20f) * line2MaxLength;
			nextAngle = Mathf.Lerp (405, defaultAngle + 360, (box.rotation - 60)/60f);
			correct = start + new Vector3(Mathf.Sin(nextAngle * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		else if(box.rotation > 110 && box.rotation <= 120)
		{
			float alpha2 = Mathf.Lerp(-1f, -0.5f, (box.rotation - 110)/10f) * line2MaxLength;
			nextAngle = Mathf.Lerp (405, defaultAngle + 360, (box.rotation - 60)/60f);
			correct = start + new Vector3(Mathf.Sin(nextAngle  * Mathf.Deg2Rad) * line1MaxLength, Mathf.Cos(nextAngle  * Mathf.Deg2Rad)*line1MaxLength, 0);
			end = correct + new Vector3(alpha2, 0, 2);
		}
		box.topCorner = correct;
		// dir is the unit vector from the tracked point to topCorner; adj starts the first segment
		// 0.4 units out from the point.
		Vector3 dir = (correct - start)/(correct - start).magnitude;
		Vector3 adj = dir * 0.4f + start;
		
		Vector3 iconPlace = Vector3.Lerp(correct, end, iconAlpha);
		box.iconPlace = iconPlace;
		
		// start2 moves from adj to topCorner by alpha, so the first segment draws outward as the
		// box appears.
		Vector3 start2 = Vector3.Lerp(adj, correct, alpha);
		
		
		// Segments are positioned only when both objects exist; a box without them still gets
		// topCorner and iconPlace.
		if(box.lines[0] != null && box.lines[1] != null)
		{
			box.lines[0].GetComponent<LineRenderer>().SetPosition(0, adj);
			box.lines[0].GetComponent<LineRenderer>().SetPosition(1, start2);
			box.lines[0].GetComponent<LineRenderer>().SetColors(box.lineColour, box.lineColour);
			box.lines[1].GetComponent<LineRenderer>().SetPosition (0, correct);
			box.lines[1].GetComponent<LineRenderer>().SetPosition (1, iconPlace);
			box.lines[1].GetComponent<LineRenderer>().SetColors(box.lineColour, box.lineColour);
		}

	}
	
	
	
	/// <summary>
	/// Lays out each box with a per-type default angle and segment lengths, then runs the same
	/// enable, fade and delete lifecycle as lines, with a half-second fade after RemoveInfoBox.
	/// </summary>
	void UpdateBoxes ()
	{
		int[] removeIndices = new int[0];
		for (int i = 0; i < boxes.Length; i ++)
		{
			// Types without a case still age and fade, but their segments and corner points are
			// not updated.
			switch (boxes[i].GetInfoType())
			{
			case HelperClasses.InfoType.STAR:
				UpdateBox (boxes[i], 320, 1.4f, 2);
				break;
			case HelperClasses.InfoType.BUILDMENU:
				UpdateBox (boxes[i], 270, 1f, 1f);
				break;
			case HelperClasses.InfoType.RESMENU:
				UpdateBox (boxes[i], 220, 1f, 1f);
				break;
			case HelperClasses.InfoType.MILMENU:
				UpdateBox (boxes[i], 320, 1f, 1f);
				break;
			case HelperClasses.InfoType.FLEETMENU:
				UpdateBox (boxes[i], 220f, 1.4f, 2f);
				break;
			case HelperClasses.InfoType.FIGHTMENU:
				UpdateBox (boxes[i], 270f, 1.4f, 2f);
				break;
			}

			if(boxes[i].enabled)
			{
				boxes[i].existTime += Time.deltaTime;
			}
			else
			{
				boxes[i].existTime -= Time.deltaTime * 2;
				if(boxes[i].existTime < 0)
				{
					int[] newArray = new int[removeIndices.Length + 1];
					for(int j = 0; j < newArray.Length; j ++)
					{
						if(j==0)
						{
							newArray[j] = i;
						}
						else
						{
							newArray[j] = removeIndices[j-1];
						}
					}
					removeIndices = newArray;
				}
			}
		}
		
		HelperClasses.InfoBox[] RemovedBoxes = new HelperClasses.InfoBox[removeIndices.Length];
		
		for(int i = 0; i < removeIndices.Length; i ++)
		{
			RemovedBoxes[i] = boxes [removeIndices[i]];
		}
		
		for(int i = 0; i < RemovedBoxes.Length; i ++)
		{
			DeleteInfoBox(RemovedBoxes[i]);
		}
	}
	
	/// <summary>
	/// Ignores a box equal to one already shown, so a repeated add neither restarts its animation
	/// nor creates extra segments. New boxes start at existTime 0 with two fresh segment objects
	/// under this transform and go to the front of the array.
	/// </summary>
	public void AddInfoBox (HelperClasses.InfoBox info)
	{
		for(int i = 0; i < boxes.Length; i ++)
		{
			if(boxes[i].isEqual(info))
			{
				return;
			}
		}
		
		HelperClasses.InfoBox[] newBoxes = new HelperClasses.InfoBox[boxes.Length + 1];
		
		for(int i = 0; i < newBoxes.Length; i ++)
		{
			if(i == 0)
			{
				info.existTime = 0;
				info.lines = new GameObject[2];
				info.lines[0] = Instantiate(Line, Vector3.zero, Quaternion.identity) as GameObject;
				info.lines[0].transform.parent = transform;
				info.lines[1] = Instantiate (Line, Vector3.zero, Quaternion.identity) as GameObject;
				info.lines[1].transform.parent = transform;
				newBoxes[i] = info;
			}
			else
			{
				newBoxes [i] = boxes[i-1];
			}
		}
		boxes = newBoxes;
	}
	
	//adds a line that will be updated constantly until removed
	public void AddLine (HelperClasses.Line newLine)
	{
		// A matching line is replaced in place and keeps its GameObject, and existTime is set to 1
		// on the passed-in record. Otherwise a new GameObject is cloned and both arrays grow by
		// one at the front.
		for(int i = 0; i < TrackingLines.Length; i ++)
		{
			if(TrackingLines[i].isEqual(newLine))
			{
				TrackingLines[i] = newLine;
				newLine.existTime = 1;
				return;
			}
		}
		
		HelperClasses.Line[] newLines = new HelperClasses.Line[TrackingLines.Length + 1];
		GameObject[] newGos = new GameObject[lines.Length+1];
		for(int i = 0; i < newLines.Length; i ++)
		{
			if(i == 0)
			{
				newGos[i] = Instantiate(Line, Vector3.zero, Quaternion.identity) as GameObject;
				newGos[i].transform.parent = transform;
				newLines[i] = newLine;
			}
			else
			{
				newGos[i] = lines[i-1];
				newLines [i] = TrackingLines[i-1];
			}
		}
		TrackingLines = newLines;
		lines = newGos;
	}
	//fades and removes line
	public void RemoveLine (HelperClasses.Line removedLine)
	{
		// Every matching entry is disabled and set to existTime 1, so its fade starts from full
		// alpha whatever its age; UpdateLines deletes it when the fade ends.
		for(int i = 0; i < TrackingLines.Length; i ++)
		{
			if(TrackingLines[i].isEqual(removedLine))
			{
				TrackingLines[i].enabled = false;
				TrackingLines[i].existTime = 1;
			}
		}
	}
	//deletes line
	public void DeleteLine (HelperClasses.Line removedLine)
	{
		// Works in two passes. The first copies kept entries down and destroys matched
		// GameObjects, leaving nulls at the tail; the second trims both arrays by the number
		// removed. For example, four lines with index 1 matching become [0,2,3,null] and then
		// [0,2,3].
		HelperClasses.Line[] newLoc = new HelperClasses.Line[TrackingLines.Length];
		GameObject[] newGos = new GameObject[lines.Length];
		int removed = 0;
		for(int i = 0; i < TrackingLines.Length; i ++)
		{
			if(TrackingLines[i].isEqual(removedLine))
			{
				removed ++;
				Destroy (lines[i]);
			}
			else
			{
				newGos[i-removed] = lines[i];
				newLoc [i-removed] = TrackingLines[i];
			}
		}
		lines = newGos;
		TrackingLines = newLoc;
		
		newLoc = new HelperClasses.Line[TrackingLines.Length-removed];
		newGos = new GameObject[lines.Length-removed];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			newLoc[i] = TrackingLines[i];
			newGos[i] = lines[i];
		}
		lines = newGos;
		TrackingLines = newLoc;
	}
	
	//adds circle that stays and updates until removed
	public void AddCircle (HelperClasses.Circle NewLoc)
	{
		// A match is overwritten by the new record but keeps its existing GameObject, so no new
		// object is created.
		for(int i = 0; i < trackingCircles.Length; i ++)
		{
			//if this locatoin exists
			if(trackingCircles[i].isEqual(NewLoc))
			{
				//update it
				trackingCircles[i] = NewLoc;
				return;
			}
		}
		
		//if it doesnt add it
		HelperClasses.Circle[] newLoc = new HelperClasses.Circle[trackingCircles.Length + 1];
		GameObject[] newGos = new GameObject[circles.Length+1];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			if(i == 0)
			{
				newGos[i] = Instantiate(Circle, Vector3.zero, Quaternion.identity) as GameObject;
				newGos[i].transform.parent = transform;
				newLoc[i] = NewLoc;
			}
			else
			{
				newGos[i] = circles[i-1];
				newLoc [i] = trackingCircles[i-1];
			}
		}
		trackingCircles = newLoc;
		circles = newGos;
	}
	//fades and removes circle
	public void RemoveCircle (HelperClasses.Circle removedCircle)
	{
		for(int i = 0; i < trackingCircles.Length; i ++)
		{
			if(trackingCircles[i].isEqual(removedCircle))
			{
				trackingCircles[i].enabled = false;
				trackingCircles[i].existTime = 1;
			}
		}
	}
	
	//deletes circle
	public void DeleteCircle (HelperClasses.Circle removedCircle)
	{
		// Enabled circles are never deleted, so a circle must go through RemoveCircle and finish
		// its fade first.
		if(removedCircle.enabled)	return;
		
		HelperClasses.Circle[] newLoc = new HelperClasses.Circle[trackingCircles.Length];
		GameObject[] newGos = new GameObject[circles.Length];
		int removed = 0;
		for(int i = 0; i < trackingCircles.Length; i ++)
		{
			if(trackingCircles[i].isEqual(removedCircle))
			{
				removed ++;
				Destroy (circles[i]);
			}
			else
			{
				newGos[i-removed] = circles[i];
				newLoc [i-removed] = trackingCircles[i];
			}
		}
		circles = newGos;
		trackingCircles = newLoc;
		
		newLoc = new HelperClasses.Circle[trackingCircles.Length-removed];
		newGos = new GameObject[circles.Length-removed];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			newLoc[i] = trackingCircles[i];
			newGos[i] = circles[i];
		}
		circles = newGos;
		trackingCircles = newLoc;
	}

	#region Triangle stuff
	//adds triangle that stays and updates until removed
	public void AddWarningTriangle (HelperClasses.Triangle NewLoc)
	{	
		// Unlike the other Add methods, there is no equality check here, so every call adds
		// another triangle and GameObject.
		HelperClasses.Triangle[] newLoc = new HelperClasses.Triangle[trackingTris.Length + 1];
		GameObject[] newGos = new GameObject[tris.Length+1];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			if(i == 0)
			{
				newGos[i] = Instantiate(triangle, Vector3.zero, Quaternion.identity) as GameObject;
				newGos[i].transform.parent = transform;
				newLoc[i] = NewLoc;
			}
			else
			{
				newGos[i] = tris[i-1];
				newLoc [i] = trackingTris[i-1];
			}
		}
		trackingTris = newLoc;
		tris = newGos;
	}
	//deletes triangle
	public void DeleteTri (HelperClasses.Triangle removedTri)
	{	
		// Uses the same two-pass compaction as DeleteLine, with no enabled guard.
		HelperClasses.Triangle[] newLoc = new HelperClasses.Triangle[trackingTris.Length];
		GameObject[] newGos = new GameObject[tris.Length];
		int removed = 0;
		for(int i = 0; i < trackingTris.Length; i ++)
		{
			if(trackingTris[i].isEqual(removedTri))
			{
				removed ++;
				Destroy (tris[i]);
			}
			else
			{
				newGos[i-removed] = tris[i];
				newLoc [i-removed] = trackingTris[i];
			}
		}
		tris = newGos;
		trackingTris = newLoc;
		
		newLoc = new HelperClasses.Triangle[trackingTris.Length-removed];
		newGos = new GameObject[tris.Length-removed];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			newLoc[i] = trackingTris[i];
			newGos[i] = tris[i];
		}
		tris = newGos;
		trackingTris = newLoc;
	}
	#endregion
	//fades and removes info box
	public void RemoveInfoBox (HelperClasses.InfoBox removedBox)
	{
		// Works like RemoveLine for boxes: the fade starts from existTime 1 and lasts half a
		// second.
		for(int i = 0; i < boxes.Length; i ++)
		{
			if(boxes[i].isEqual(removedBox))
			{
				boxes[i].enabled = false;
				boxes[i].existTime = 1;
			}
		}
	}
	
	//deletes info box
	public void DeleteInfoBox (HelperClasses.InfoBox removedBox)
	{
		// Only the box array is compacted; a box's two segment objects are destroyed only when
		// both are present.
		HelperClasses.InfoBox[] newLoc = new HelperClasses.InfoBox[boxes.Length];
		int removed = 0;
		for(int i = 0; i < boxes.Length; i ++)
		{
			if(boxes[i].isEqual(removedBox))
			{
				removed ++;
				if(boxes[i].lines[0] != null && boxes[i].lines[1] != null)
				{
					Destroy (boxes[i].lines[0]);
					Destroy(boxes[i].lines[1]);
				}
			}
			else
			{
				newLoc [i-removed] = boxes[i];
			}
		}
		boxes = newLoc;
		
		newLoc = new HelperClasses.InfoBox[boxes.Length-removed];
		for(int i = 0; i < newLoc.Length; i ++)
		{
			newLoc[i] = boxes[i];
		}
		boxes = newLoc;
	}
	
	/// <summary>
	/// Draws the star panel: a button at iconPlace that opens it, and a group at topCorner sized by
	/// SetDimensions.
	/// </summary>
	void DrawStarBox (HelperClasses.InfoBox box)
	{

		// UpdateBox set these points in overlay camera space, and they are converted to screen
		// pixels here. The y value is flipped with Screen.height because screen points count up
		// from the bottom while GUI rects count down from the top.
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		// Panel height is 30 pixels per text line, so three lines give 90.
		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 330, box.info.textLines.Length * 30);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;

		GUI.contentColor = new Color(1f, 1f, 1f, iconAlpha);

			// The button extends leftward from iconPlace and is 30 pixels tall, centred on it
			// vertically; its width iconWidth shrinks to 0 as the panel opens.
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, new GUIContent(textures.batteryTex, "THING")))
			{
				// RotDown is called on every box, this one included, before RotUp on this one, so
				// RotUp is the last call this box receives.
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
			// Stores the button's rect under a fixed key in the shared
			// HelperClasses.UI.registeredRects table.
			HelperClasses.UI.registeredRects["StarButton"] = infoButton;
		
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth, maxHeight + 10);
		// BeginGroup clips its contents to boxRect, so the panel content is revealed as
		// SetDimensions grows the width and height.
		GUI.BeginGroup(boxRect);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);

		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		GUI.Box (star, "");
		

		for(int i = 0; i < box.info.textLines.Length; i ++)
		{
			Rect lineRect = new Rect(10, 30*i + 10, 330, 30);
			GUI.Label (lineRect, box.info.textLines[i]);
		}
		
		//Resources
		//biomass
		
		//only draw the innner box if you own the star
		if(box.info.owner.GetOwner() == localPlayer)
		{
			Rect batIcon = new Rect(15,70,30,30);
			GUI.Label(batIcon, textures.batteryTex);
			Rect biomassLine = new Rect(50, 70, 330, 30);
			// customStyles[3] indexes the CustomSkin set in OnGUI, which must hold at least four
			// custom styles.
			GUI.Label(biomassLine, box.info.BiomassLine(), GUI.skin.customStyles[3]);
			//growth
			Rect growthIcon = new Rect(15,100,30,30);
			GUI.Label(growthIcon, textures.growthTex);
			Rect growthLine = new Rect(50, 100, 300, 30);
			GUI.Label(growthLine, box.info.IncomeLine(), GUI.skin.customStyles[3]);
		}
		//closing down the box	
		GUI.contentColor = Color.white;
		GUI.EndGroup();
	}

	/// <summary>
	/// Maps rotation and existTime to panel and icon sizes through rotation stages. From 0 to 20
	/// the icon shrinks and fades, from 20 to 40 the width grows, from 40 to 50 the height grows,
	/// and from 50 to 60 the content fades in. From 60 to 90 these steps run in reverse, and from
	/// 90 to 120 the icon returns. The three existTime factors cap every stage while the box is
	/// still appearing.
	/// </summary>
	HelperClasses.BoxDimensions SetDimensions (HelperClasses.InfoBox box, float maxWidth, float maxHeight)
	{
		// heightAnim ramps over existTime 0.4 to 0.8, widthAnim over 0.2 to 0.4, and alphaAnim
		// over 0.8 to 1.2. For example, existTime 1 and rotation 0 give iconWidth 30 and iconAlpha
		// 0.5.
		float heightAnim = Mathf.Lerp(0, 1, box.existTime * 2.5f - 1);
		float widthAnim = Mathf.Lerp(0, 1, box.existTime * 5 - 1);
		float alphaAnim = Mathf.Lerp(0, 1, box.existTime * 2.5f - 2);

		float currentHeight = 0;
		float currentWidth = 0;
		float currentAlpha = 0;
		
		
		float iconWidth = 0;
		float iconAlpha = 0;
		
		if(box.rotation >= 0 && box.rotation < 20)
		{
			iconWidth = Mathf.Lerp(30 * widthAnim, 0, box.rotation/20f);
			iconAlpha = Mathf.Lerp(alphaAnim, 0, box.rotation/20f);
		}
		
		if(box.rotation >= 20 && box.rotation < 30)
		{
			// Width spans rotations 20 to 40 using (rotation-20)/20 in both branches; rotation 30
			// with maxWidth 250 and widthAnim 1 gives 125.
			currentWidth = Mathf.Lerp(0, maxWidth * widthAnim, (box.rotation - 20)/20);
		}
		
		if(box.rotation >= 30 && box.rotation < 40)
		{
			currentWidth = Mathf.Lerp(0, maxWidth * widthAnim, (box.rotation - 20)/20f);
		}
		
		if(box.rotation >= 40 && box.rotation < 50)
		{
			currentWidth = maxWidth * widthAnim;
			currentHeight = Mathf.Lerp(0, maxHeight * heightAnim, (box.rotation - 40)/10);
		}
		//50 60
		if(box.rotation >= 50 && box.rotation <= 60)
		{
			currentWidth = maxWidth * widthAnim;
			currentHeight = maxHeight * heightAnim;
			// Rotation 60 is the open state where UpdateBox parks, so the content reaches full
			// alpha there.
			currentAlpha = Mathf.Lerp(0, 1 * alphaAnim, (box.rotation - 50)/10);
		}
		
		if(box.rotation > 60 && box.rotation <= 70)
		{
			currentWidth = maxWidth * widthAnim;
			currentHeight = maxHeight * heightAnim;
			currentAlpha = Mathf.Lerp(1 * alphaAnim, 0, (box.rotation - 60)/10);
		}
		if(box.rotation > 70 && box.rotation <= 80)
		{
			currentWidth = maxWidth * widthAnim;
			currentHeight = Mathf.Lerp(maxHeight * heightAnim, 0, (box.rotation - 70)/10);
		}
		
		if(box.rotation > 80 && box.rotation <= 90)
		{
			currentWidth = Mathf.Lerp(maxWidth * widthAnim, 0, (box.rotation - 80)/10);
		}
		
		// At 120, iconWidth is back to 30*widthAnim, the same as at rotation 0, so UpdateBox's
		// wrap to 0 leaves the icon unchanged.
		if(box.rotation > 90 && box.rotation <= 120)
		{
			iconWidth = Mathf.Lerp(0, 30 * widthAnim, (box.rotation - 90)/30f);
			iconAlpha = Mathf.Lerp(0, alphaAnim, (box.rotation - 90)/30f);
		}

		HelperClasses.BoxDimensions dimensions = new HelperClasses.BoxDimensions();
		dimensions.currentWidth = currentWidth;
		dimensions.currentHeight = currentHeight;
		dimensions.currentAlpha = currentAlpha;
		dimensions.iconWidth = iconWidth;
		dimensions.iconAlpha = iconAlpha;

		return dimensions;
	}

	/// <summary>
	/// Draws the build panel: the current queue, its cancel buttons, five build buttons gated by
	/// CanBuild, and a tooltip line.
	/// </summary>
	void DrawBuildBox(HelperClasses.InfoBox box)
	{
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 250, 170);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;

		GUI.contentColor = new Color(1, 1, 1, iconAlpha);
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, textures.buildIcon))
			{
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
		// The group is 50 pixels wider and 100 taller than the panel, so controls placed past the
		// panel's edge are still drawn.
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth + 50, maxHeight + 100);
		GUI.BeginGroup(boxRect);
		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		GUI.contentColor = new Color(1, 1, 1, currentAlpha);

		GUI.Box (star, "");
		//buildstatus
		//build queue

		HelperClasses.QueuedBuilding[] queue = box.info.owner.GetProductionQueue();
		// An empty queue shows a placeholder. Otherwise the first entry gets the large button and
		// later entries get small buttons at x = 20 + 40*i, so entry 2 sits at x 100.
		if(queue.Length == 0)
		{
			Rect nothing = new Rect(20, 20, 100, 100);
			GUI.Label(nothing, "Nothing Building", GUI.skin.customStyles[1]);
		}
		for(int i = 0; i < queue.Length; i ++)
		{
			//progressindication
			Texture2D buildingIcon = null;
			// Building types without a case leave buildingIcon null, so that button has no image.
			switch (queue[i].GetBuildingType())
			{
				
			case HelperClasses.BuildingType.BATTERY:
				buildingIcon = textures.batteryTex;
				break;
			case HelperClasses.BuildingType.GROWTH:
				buildingIcon = textures.growthTex;
				break;
			case HelperClasses.BuildingType.HIVE:
				buildingIcon = textures.hiveIcon;
				break;
			case HelperClasses.BuildingType.SPIRE:
				buildingIcon = textures.spireIcon;
				break;
			case HelperClasses.BuildingType.TERRAFORMER:
				buildingIcon = textures.terraformIcon;
				break;
			}
			//cancel button
			if(i==0)
			{
				// The current build's icon is tinted grey by its proportion done, running from
				// black at 0 to white at 1.
				GUI.contentColor = new Color(queue[i].GetBuildProportion(), queue[i].GetBuildProportion(), queue[i].GetBuildProportion(), currentAlpha);
				
				Rect button1 = new Rect(20, 20, 60, 60);
				if(GUI.Button(button1, new GUIContent(buildingIcon, "Cancel Current Build")))
				{
					AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
					// Cancels the current build by the owner's index; later entries go through
					// CancelAtIndex with their queue position.
					engine.CancelCurrent(box.info.owner.GetIndex());
				}

				GUI.contentColor = new Color(1, 1, 1, currentAlpha);

				Rect time = new Rect(40, 40, 40, 40);
				GUI.Label (time, queue[i].GetTimeRemaining().ToString());
			}
			else
			{
				Rect cancelRect = new Rect(20 + i*40, 120, 30, 30);
				if(GUI.Button(cancelRect, new GUIContent(buildingIcon, "Cancel Build Order")))
				{
					AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
					engine.CancelAtIndex(box.info.owner.GetIndex(), i);
				}
			}
		}

		if(box.info.underAttack)
		{
			GUI.contentColor = Color.red;
			Rect attack = new Rect(0, 10, 120, 80);
			GUI.Label(attack, "UNDER ATTACK!", GUI.skin.customStyles[2]);
			GUI.contentColor = Color.white;
		}
		
		//enables or disables buttons depending upon whether they're available to build
		GUI.enabled = box.info.owner.CanBuild(HelperClasses.BuildingType.BATTERY);
		Rect batteryTile = new Rect(120, 20, 30, 30);
		if(GUI.Button(batteryTile, new GUIContent(textures.batteryTex, "Increases maximum Biomass")))
		{
			AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
			engine.AddToPlanetProduction(box.info.owner.GetIndex(), HelperClasses.BuildingType.BATTERY);
		}
		GUI.enabled = box.info.owner.CanBuild(HelperClasses.BuildingType.GROWTH);
		Rect growthTile = new Rect(180, 20, 30, 30);
		if(GUI.Button(growthTile, new GUIContent(textures.growthTex, "Increases Biomass income")))
		{
			AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
			engine.AddToPlanetProduction(box.info.owner.GetIndex(), HelperClasses.BuildingType.GROWTH);
		}
		GUI.enabled = box.info.owner.CanBuild(HelperClasses.BuildingType.HIVE);
		Rect hiveTile = new Rect(120, 80, 30, 30);
		if(GUI.Button(hiveTile, new GUIContent(textures.hiveIcon, "Protects planet, can be converted to a fleet")))
		{
			AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
			engine.AddToPlanetProduction(box.info.owner.GetIndex(), HelperClasses.BuildingType.HIVE);
		}
		GUI.enabled = box.info.owner.CanBuild(HelperClasses.BuildingType.SPIRE);
		Rect spireTile = new Rect(180, 80, 30, 30);
		if(GUI.Button(spireTile, new GUIContent(textures.spireIcon, "Protects: Stronger than hive but cannot be converted to a fleet")))
		{
			AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
			engine.AddToPlanetProduction(box.info.owner.GetIndex(), HelperClasses.BuildingType.SPIRE);
		}
		GUI.enabled = box.info.owner.CanBuild(HelperClasses.BuildingType.TERRAFORMER);
		Rect terraformTile = new Rect(140, 40, 50, 50);
		if (GUI.Button(terraformTile, new GUIContent(textures.terraformIcon, "Increases planet classification")))
		{
			AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
			engine.AddToPlanetProduction(box.info.owner.GetIndex(), HelperClasses.BuildingType.TERRAFORMER);
		}
		GUI.enabled = true;
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		Rect label = new Rect (20, 160, 270, 50);
		// GUI.tooltip holds the tooltip of the control under the mouse, so hovering any button
		// shows its text here.
		GUI.Label(label, GUI.tooltip, GUI.skin.customStyles[0]);
		
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Draws the resource panel: capacity, stored biomass, income and upkeep, counts of hives,
	/// spires and batteries, and upkeep tooltips for each building type.
	/// </summary>
	void DrawResBox(HelperClasses.InfoBox box)
	{
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 250, 170);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;

		GUI.contentColor = new Color(1, 1, 1, iconAlpha);
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, textures.batteryTex))
			{
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth, maxHeight + 10);
		GUI.BeginGroup(boxRect);
		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);

		GUI.Box (star, "");

		
		Rect biomassLine1 = new Rect(15, 15, 200, 20);
		// Casting to int truncates, so 12.9 shows as 12.
		GUI.Label (biomassLine1, "Capacity: " + (int)box.info.totalBiomass, GUI.skin.customStyles[1]);
		Rect biomassLine2 = new Rect(15, 40, 200, 20);
		GUI.Label (biomassLine2, "Stored: " + (int)box.info.storedBiomass, GUI.skin.customStyles[1]);
		Rect biomassLine3 = new Rect(15, 65, 200, 20);
		GUI.Label (biomassLine3, "income: " + (int)box.info.income, GUI.skin.customStyles[1]);
		Rect biomassLine4 = new Rect(15, 90, 200, 20);
		GUI.Label (biomassLine4, "Upkeep: " + (int)box.info.upkeep, GUI.skin.customStyles[1]);
		
		Rect militaryLine2 = new Rect(15, 115, 300, 20);
		// The spaces in the text leave room for the three icons drawn over it.
		GUI.Label (militaryLine2, "(   x" + box.info.hives + "    x" + box.info.spires + "    x" + box.info.batteries + ")", GUI.skin.customStyles[1]);
		Rect icon1 = new Rect (25, 110, 30, 30);
		GUI.Label(icon1, new GUIContent(textures.hiveIcon, "Hives cost " + box.info.owner.hiveUpkeep + " each per cycle to maintain"));
		Rect icon2 = new Rect (95, 110, 30, 30);
		GUI.Label(icon2, new GUIContent(textures.spireIcon, "Spires cost " + box.info.owner.spireUpkeep + " each per cycle to maintain"));
		Rect icon3 = new Rect (165, 110, 30, 30);
		GUI.Label(icon3, new GUIContent(textures.batteryTex, "Batteries cost " + box.info.owner.batteryUpkeep + " each per cycle to maintain"));
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		Rect label = new Rect (20, 140, 200, 70);
		GUI.Label(label, GUI.tooltip, GUI.skin.customStyles[0]);
		
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Draws the military panel: a slider choosing how many troops to launch, the launch button,
	/// and lines for hive, spire and total strength.
	/// </summary>
	void DrawMilBox (HelperClasses.InfoBox box)
	{
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 250, 170);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;

		GUI.contentColor = new Color(1, 1, 1, iconAlpha);
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, textures.milIcon))
			{
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
		GUI.enabled = true;
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth, maxHeight + 10);
		GUI.BeginGroup(boxRect);
		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);

		GUI.Box (star, "");
		
		//slider
		if(box.info.hives == 0)
		{
			// With no hives, the slider and everything after it stay disabled until GUI.enabled is
			// reset below.
			GUI.enabled = false;
		}

		// The slider runs from 1 to hiveDudes; a value of 0 disables the launch button.
		dudesToLaunch = GUI.HorizontalSlider(new Rect(15, 30, 100, 30), dudesToLaunch, 1, box.info.hiveDudes);
		if(dudesToLaunch == 0)
		{
			GUI.enabled = false;
		}
		//make invisible
		Rect invisButton = new Rect(15, 30, 100, 30);
		// An empty label laid over the slider supplies the slider's tooltip.
		GUI.Label (invisButton, new GUIContent("", "Select the number of troops to uproot"));
		Rect dudeCount = new Rect (120, 25, 120, 20);
		GUI.Label (dudeCount, Mathf.CeilToInt(dudesToLaunch).ToString(), GUI.skin.customStyles[1]);
		//button to launch fleet
		Rect goButton = new Rect(170, 15, 40, 40);
		// Hives uprooted is the troop count over hiveMaxPop, rounded up, so 25 troops with
		// hiveMaxPop 10 shows 3.
		if(GUI.Button(goButton, new GUIContent(textures.launchIcon, "Launch a Fleet (uproots " + Mathf.CeilToInt(dudesToLaunch/box.info.owner.hiveMaxPop) + " hives)")))
		{
			AudioSource.PlayClipAtPoint(sounds.launchFleet, Vector3.zero);
			engine.LaunchShips(box.info.owner.GetIndex(), dudesToLaunch);
		}
		//clamp
		if(dudesToLaunch > box.info.hiveDudes)
		{
			// The clamp happens after drawing, so when hiveDudes drops, the value is corrected for
			// the next frame.
			dudesToLaunch = box.info.hiveDudes;
		}
		
		GUI.enabled = true;
		
		Rect hivesIcon = new Rect (15, 45, 30, 30);
		GUI.Label(hivesIcon, new GUIContent(textures.hiveIcon, "Hive production per cycle"));
		Rect hiveRate = new Rect(50, 50, 200, 20);
		GUI.Label (hiveRate, ": " + box.info.hives + " ( + " + (int)box.info.hiveGrowth + " )", GUI.skin.customStyles[1]);
		
		Rect spireIcon = new Rect (15, 80, 30, 30);
		GUI.Label(spireIcon, new GUIContent(textures.spireIcon, "Spire production per cycle"));
		Rect spireRate = new Rect(50, 85, 200, 20);
		GUI.Label (spireRate, ": " + box.info.spires + " ( + " + (int)box.info.spireGrowth + " )", GUI.skin.customStyles[1]);
		
		Rect milIcon = new Rect (15, 115, 30, 30);
		GUI.Label(milIcon, new GUIContent(textures.milIcon, "Total Military strength"));
		Rect milRate = new Rect(50, 120, 200, 20);
		// Total strength adds hive and spire troops and truncates the sum before showing it
		// against popCap.
		GUI.Label (milRate, ": " + (int)(box.info.hiveDudes + box.info.spireDudes) + " / " + box.info.popCap, GUI.skin.customStyles[1]);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		Rect label = new Rect (20, 140, 230, 70);
		GUI.Label(label, GUI.tooltip, GUI.skin.customStyles[0]);

		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Draws the fleet panel, listing friendly fleets in a scroll view with a selection grid. The
	/// selected fleet gets landing and waypoint buttons, and each other fleet gets a merge button.
	/// </summary>
	void DrawFleetBox (HelperClasses.InfoBox box)
	{
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 250, 170);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;



		//list all friendly fleets button, if there are no friendly fleets do not present button


		HelperClasses.Fleet[] fleets = box.info.GetFriendlyFleets(localPlayer);

		// The opening button exists only while there are friendly fleets; with none, the box is
		// also sent RotDown every frame, which closes it.
		if(fleets.Length > 0)
		{
			GUI.contentColor = new Color(1, 1, 1, iconAlpha);
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, new GUIContent(textures.milIcon, "THIG")))
			{
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
			HelperClasses.UI.registeredRects["FleetButton"] = infoButton;
		}
		GUI.enabled = true;
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth, maxHeight + 10);
		GUI.BeginGroup(boxRect);

		// The fight panel writes the same BoxRect key, so the table holds whichever box was drawn
		// last.
		HelperClasses.UI.registeredRects["BoxRect"] = boxRect;
		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);

		GUI.Box (star, "");


		Rect title = new Rect(20, 15, 150, 30);
		GUI.Label (title, "Fleets");


		// Content height is 30 pixels per fleet, so the view scrolls once there are more fleets
		// than fit in its 90-pixel height.
		box.scrollPosition = GUI.BeginScrollView(new Rect(20, 50, 200, 90), box.scrollPosition, new Rect(0, 0, 170, 30 * fleets.Length));
		GUIContent[] names = new GUIContent[fleets.Length];
		if (fleets.Length <= 0)	box.RotDown();
		for (int i = 0; i < fleets.Length; i ++)
		{
			names[i] = new GUIContent((i+1) + ": " + (int)fleets[i].GetStrength(), "Fleet strength");

			// Each row's buttons are drawn before the selection grid, and both sit in the same
			// scroll view at 30 pixels per row.
			if(i == box.selectedInGrid)
			{

				Rect landOnPlanetRect = new Rect(100, 30 * i, 30, 30);
				if(GUI.Button(landOnPlanetRect, new GUIContent(textures.landIcon, "Land on planet")))
				{
					AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
					engine.LandFleet (fleets[i]);
				}

				Rect path = new Rect(130, 30 * i, 30, 30);
				// While the waypoint toggle is on, world clicks are switched off on the player. A
				// ray from Camera.main through the mouse picks the collider whose transform the
				// projected path leads to.
				fleets[i].selected = GUI.Toggle(path, fleets[i].selected, new GUIContent(textures.pathfindIcon, "Set waypoints"));
				if(fleets[i].selected)
				{
					fleets[i].DrawFleetPath(true, Color.red);
					localPlayer.SetClickable(false);
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit;
					if(Physics.Raycast(ray, out hit))
					{
						HelperClasses.FleetItinerary orders = fleets[i].DrawProjectedPath(true, Color.red, hit.collider.transform);

						// GetButton is true on every frame Fire1 is held; the first such frame
						// sets the orders and clears selected, which ends waypoint mode.
						if(Input.GetButton("Fire1"))
						{
							AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
							fleets[i].SetOrders(orders);
							fleets[i].selected = false;
						}
					}
					else
					{
						fleets[i].DrawProjectedPath(false, Color.red, null);
					}
				}
				else
				{
					fleets[i].DrawFleetPath(true, Color.red);
					// OnGUI runs for several events per frame, and clickability is restored only
					// on the Repaint pass.
					if(Event.current.type == EventType.Repaint)
					{
						localPlayer.SetClickable(true);
					}
				}
			}
			else
			{
				Rect merge = new Rect(130, 30 * i, 30, 30);
				if(GUI.Button(merge, new GUIContent(textures.mergeIcon, "Merge with this fleet")))
				{
					AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
					// Calls Merge on this row's fleet with the fleet selected in the grid.
					fleets[i].Merge(fleets[box.selectedInGrid]);
				}
				fleets[i].DrawFleetPath(false, Color.red);
				// Unselected rows always lose their waypoint toggle, so only the selected fleet
				// can be in waypoint mode.
				fleets[i].selected = false;
			}
		}
		//drawlables

		Rect fleetGrid = new Rect(0, 0, 90, 30 * fleets.Length);
		// SelectionGrid returns the clicked row index, which is stored on the box so the selection
		// survives between frames.
		box.selectedInGrid = GUI.SelectionGrid(fleetGrid, box.selectedInGrid, names, 1, GUI.skin.customStyles[2]);

		GUI.EndScrollView();

		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		Rect label = new Rect (20, 140, 230, 70);
		GUI.Label(label, GUI.tooltip, GUI.skin.customStyles[0]);
		
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Draws the battle panel: defender strength, and every fleet at the location in its owner's
	/// colour, with a retreat button on the local player's fleets.
	/// </summary>
	void DrawFightBox(HelperClasses.InfoBox box)
	{
		Vector3 start = camera.WorldToScreenPoint(box.topCorner);
		Vector3 iconPlace = camera.WorldToScreenPoint(box.iconPlace);

		HelperClasses.BoxDimensions dimensions = SetDimensions(box, 250, 170);
		
		float maxHeight = dimensions.currentHeight;
		float maxWidth = dimensions.currentWidth;
		float currentAlpha = dimensions.currentAlpha;
		float iconWidth = dimensions.iconWidth;
		float iconAlpha = dimensions.iconAlpha;
		HelperClasses.Fleet[] fleets = box.info.GetFleets();

		// The opening button appears only while the location is under attack; otherwise the box is
		// sent RotDown every frame.
		if(box.info.underAttack)
		{
			GUI.contentColor = new Color(1, 1, 1, iconAlpha);
			Rect infoButton = new Rect(iconPlace.x - iconWidth, Screen.height-iconPlace.y - 15, iconWidth, 30);
			if(GUI.Button(infoButton, new GUIContent(textures.battleIcon, "THIG")))
			{
				for(int i = 0; i < boxes.Length; i ++)
				{
					boxes[i].RotDown();
				}
				box.RotUp();
			}
			HelperClasses.UI.registeredRects["FightButton"] = infoButton;
		}
		GUI.enabled = true;
		Rect boxRect = new Rect(start.x, Screen.height-start.y, maxWidth, maxHeight + 10);
		GUI.BeginGroup(boxRect);

		HelperClasses.UI.registeredRects["BoxRect"] = boxRect;
		Rect star = new Rect(0, 0, maxWidth, maxHeight);
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		
		GUI.Box (star, "");
		Rect dudesLabel = new Rect(20, 0, 150, 30);
		GUI.Label (dudesLabel, "Defender: " + (box.info.hiveDudes + box.info.spireDudes));


		box.scrollPosition = GUI.BeginScrollView(new Rect(20, 40, 200, 120), box.scrollPosition, new Rect(0, 0, 170, 30 * fleets.Length));
		if(!box.info.underAttack)	box.RotDown();
		for(int i = 0; i < fleets.Length; i ++)
		{
			// The owner's colour keeps its hue, but its alpha is scaled by the panel's fade.
			Color pColor = new Color (fleets[i].GetOwner().playerColour.r, fleets[i].GetOwner().playerColour.g, fleets[i].GetOwner().playerColour.b, fleets[i].GetOwner().playerColour.a * currentAlpha);
			GUI.contentColor = pColor;
			Rect fleetRect = new Rect(0, 30 * i, 90, 30);
			GUI.Label (fleetRect, new GUIContent(fleets[i].GetOwner().playerName + ": " + (int)fleets[i].GetStrength(), " "), GUI.skin.customStyles[1]);
			GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
			if(fleets[i].GetOwner() == localPlayer)
			{
				Rect whenRect = new Rect(130, 30 * i, 30, 30);
				if(GUI.Button (whenRect, new GUIContent(textures.retreatIcon, " ")))
				{
					AudioSource.PlayClipAtPoint(sounds.buttonPress, Vector3.zero);
					fleets[i].Withdraw();
				}
			}
		}
		GUI.EndScrollView();
		
		
		GUI.contentColor = new Color(1f, 1f, 1f, currentAlpha);
		Rect label = new Rect (20, 140, 230, 70);
		GUI.Label(label, GUI.tooltip, GUI.skin.customStyles[0]);
		
		GUI.EndGroup ();
	}
	
	/// <summary>
	/// Runs after Update in each frame, so every box is drawn at the topCorner and iconPlace that
	/// UpdateBox has just stored; each box is dispatched by its info type.
	/// </summary>
	void OnGUI () {
		// The skin is set first so the customStyles indexes in the draw methods refer to
		// CustomSkin.
		GUI.skin = CustomSkin;
		
		for (int i = 0; i < boxes.Length; i ++)
		{
			switch (boxes[i].GetInfoType())
			{
			case HelperClasses.InfoType.STAR:
				DrawStarBox (boxes[i]);
				break;
			case HelperClasses.InfoType.BUILDMENU:
				DrawBuildBox (boxes[i]);
				break;
			case HelperClasses.InfoType.RESMENU:
				DrawResBox (boxes[i]);
				break;
			case HelperClasses.InfoType.MILMENU:
				DrawMilBox (boxes[i]);
				break;
			case HelperClasses.InfoType.FLEETMENU:
				DrawFleetBox (boxes[i]);
				break;
			case HelperClasses.InfoType.FIGHTMENU:
				DrawFightBox (boxes[i]);
				break;
			}
		}
	}
}
