/*
 * Drives one networked player in a star-conquest match. It keeps the player's owned star indices,
 * fleets and on-screen notifications in arrays that are rebuilt on every add or remove, and it
 * mirrors name, colour, readiness, votes and lifecycle changes to other peers through RPCs on its
 * networkView. Only the copy whose networkView is local draws GUI, reads input and refreshes
 * clickability; remote copies mostly receive state. Before the netBegin RPC sets gameStarted,
 * OnGUI shows the lobby settings; afterwards input and GUI steer the shared GameEngine's camera
 * and star selection through coroutines, several of which wait and then re-check selected before
 * acting. SetEngine, or the SetAllEngines RPC on other peers, must run before anything touches
 * engine or lineControl.
 */
using UnityEngine;
using System.Collections;
using HelperClasses;

public partial class PlayerScript : MonoBehaviour
{
	int[] knownStars;
	/// <summary>
	/// Indices into engine.stars of the stars this player owns, in capture order; GetNextStar
	/// cycles through them in this order.
	/// </summary>
	int[] myStars = new int[0];
    /// <summary>
    /// Fleets owned by this player; AddFleet also registers each one with the engine, while
    /// RemoveFleet only drops it from this array.
    /// </summary>
    Fleet[] myFleets = new Fleet[0];
    /// <summary>
    /// Notifications, newest first; AddNote pushes older ones down, and OnGUI draws each one at its
    /// currentYPos.
    /// </summary>
    Notification[] notes = new Notification[0];

    /// <summary>
    /// Audio clips played at the world origin for star cycling, overview on and off, and warnings.
    /// </summary>
    [System.Serializable]
    public class SoundClass
    {
        public AudioClip nextPlanet;
        public AudioClip prevPlanet;
        public AudioClip overviewOn;
        public AudioClip overviewOff;
        public AudioClip alertSound;
    }

    public SoundClass sounds;
    public GUIStyle buttonLeft;
    public GUIStyle buttonRight;
    public GUIStyle buttonOverview;
    public GUIStyle buttonOverviewLeft;
    public GUIStyle buttonOverviewRight;
    public GUIStyle notificationBox;
    public GUIStyle notificationBoxText;

    /// <summary>
    /// Match-setting votes; UpdateVotes sends all three to the other peers, and
    /// OnSerializeNetworkView also streams the diameter.
    /// </summary>
    public float preferredGamespeed = 1.0f;
    public int preferredStars = 30;
    public float preferredStarfieldDiameter = 30;
    
    public GUIStyle rtfuToggle;
    public Color playerColour;
    public string playerName;
    
	GameEngine engine;
	/// <summary>
	/// True while the camera tracks one star up close after FocusOnStar; cleared by DeFocus and by
	/// ToggleOverview.
	/// </summary>
	bool focussed;
	/// <summary>
	/// Set on every peer by the netBegin RPC; until then OnGUI shows the lobby panel and Update
	/// skips DoInputs.
	/// </summary>
	bool gameStarted = false;
    /// <summary>
    /// Lobby readiness; clients set it from the READY toggle, and Update forces it true on the
    /// server.
    /// </summary>
    bool ready = false;

    void Start()
    {
    }

    public void KillPlayer()
	{
		// RPCMode.All runs DisablePlayer on every peer, this one included, so each copy of the
		// player is torn down.
		networkView.RPC ("DisablePlayer", RPCMode.All);
	}

	[RPC]
	void DisablePlayer()
	{
		for(int i = 0; i < myStars.Length; i++)
		{
			engine.stars.GetStarAtIndex(myStars[i]).Abandon();
		}

		// Nothing in this loop removes myFleets[0]; it ends only if each Fleet.Destroy call
		// shrinks myFleets, for instance through RemoveFleet.
		while (myFleets.Length>0)
		{
			myFleets[0].Destroy();
		}
		
		Debug.Log("Goodbye");
		Destroy(gameObject);
		return;
	}

	public bool GetReady()
	{return ready;}

	public void Begin()
	{
        networkView.RPC("netBegin", RPCMode.All);
	}

    [RPC]
    void netBegin()
    {
        gameStarted = true;
    }

    /// <summary>
    /// 9999 is the "nothing selected" sentinel used throughout; GetNextStar gives the first of
    /// myStars when the selected star is not one of them.
    /// </summary>
    int selected = 9999;
	/// <summary>
	/// Shared click count for ClickCounter's half-second window; whichever ClickCounter finishes
	/// resets it to zero.
	/// </summary>
	int clicks;

    /// <summary>
    /// Vector overlay taken from the engine; MakeWarning draws warning triangles through it.
    /// </summary>
    VectorGui lineControl;

    /// <summary>
    /// Drives the notification panel's width (0 to 300 px) and alpha in OnGUI; Mathf.Lerp clamps
    /// it, so values outside 0..1 act as the ends.
    /// </summary>
    float noteWindowTime = 0;

	public void SetClickable (bool setval)
	{
		// The new override value takes effect one fixed-update step later, not during this call.
		StartCoroutine(WaitAndChange(setval));
	}

    /// <summary>
    /// Recomputed each Update on the local copy; DoInputs handles a world click only while it is
    /// true.
    /// </summary>
    bool canClick = false;
    bool canClickOverride = true;
	
	IEnumerator WaitAndChange (bool setval)
	{
		yield return new WaitForFixedUpdate();
		
		canClickOverride = setval;
	}

    public void AddNote(Notification newNote)
    {
        // Builds an array one slot larger, with the new note at index 0 and every older note moved
        // down one slot.
        Notification[] tempNotes = new Notification[notes.Length + 1];

        for(int i = 0; i < tempNotes.Length; i++)
        {
            if(i == 0)
            {
                tempNotes[i] = newNote;
            }
            else
            {
                tempNotes[i] = notes[i - 1];

                // Each older note moves down by its own yOffset on every add, so with three notes
                // the oldest has been shifted twice.
                tempNotes[i].yPos += tempNotes[i].yOffset;
            }
        }

        notes = tempNotes;

        
        if(!notesWindowUp)
        {
            notesWindowUp = true;
        }
    }

    void DeleteNote(Notification note)
    {
        // Needs at least one note; with none, the size here is -1 and the allocation throws.
        Notification[] tempNotes = new Notification[notes.Length - 1];
        int offset = 0;

        for(int i = 0; i < notes.Length; i++)
        {
            // Only the first match is skipped, and later duplicates are copied; the bounds check
            // keeps the copy inside the shorter array.
            if(notes[i] == note && offset == 0)
            {
                offset = 1;
            }
            else if(i - offset < tempNotes.Length)
            {
                tempNotes[i - offset] = notes[i];
            }
        }

        notes = tempNotes;

        // Once the list is empty, the window is flagged down and noteWindowTime is set to 1, the
        // fully open end of OnGUI's Lerp.
        if(notes.Length == 0)
        {
            notesWindowUp = false;
            noteWindowTime = 1.0f;
        }
    }

    public void AddStar(int newStar)
    {
        // Appends at the end, so capture order is kept for GetNextStar.
        int[] tempStars = new int[myStars.Length + 1];

        for(int i = 0; i < tempStars.Length; i++)
        {
            if(i == myStars.Length)
            {
                tempStars[i] = newStar;
            }
            else
            {
                tempStars[i] = myStars[i];
            }
        }

        myStars = tempStars;

        // Only the owning client gets the capture warning; other copies of this player just record
        // the star.
        if (networkView.isMine)
        {
            WarnPlayer(playerColour, newStar, "Captured " + engine.stars.GetStarAtIndex(newStar).GetName());
        }

        Debug.Log("Now owns " + myStars.Length + " stars.");
    }

    public void RemoveStar(int removed)
    {
        // If the camera is focused on the star being lost, drop back to the normal view first.
        if (focussed && selected == removed)
        {
            DeFocus();
        }

        // Two passes: compact kept entries to the front, then copy them into a right-sized array.
        // Every copy of the index goes, e.g. {4,7,4,9} minus 4 gives {7,9,0,0} with removedCount
        // 2, then {7,9}.
        int[] tempStars = new int[myStars.Length];
        int removedCount = 0;

        for(int i = 0; i < myStars.Length; i++)
        {
            if(myStars[i] == removed)
            {
                removedCount++;
            }
            else
            {
                tempStars[i - removedCount] = myStars[i];
            }
        }

        myStars = tempStars;

        tempStars = new int[myStars.Length - removedCount];

        for(int i = 0; i < tempStars.Length; i++)
        {
            tempStars[i] = myStars[i];
        }

        myStars = tempStars;

        Debug.Log("Now owns " + myStars.Length + " stars.");
    }

    public int GetNextStar(bool direction)
    {
        // Wraps at both ends: with myStars {5,8,12} and selected 12, true gives 5; with selected
        // 5, false gives 12.
        for(int i = 0; i < myStars.Length; i++)
        {
            if(myStars[i] == selected)
            {
                if(direction)
                {
                    if(i == myStars.Length - 1)
                    {
                        return myStars[0];
                    }
                    return myStars[i + 1];
                }

                if(i == 0)
                {
                    return myStars[myStars.Length - 1];
                }
                return myStars[i - 1];
            }
        }

        // With no owned stars, this indexing throws.
        return myStars[0];
    }

    public void AddFleet(Fleet newFleet)
    {
        Fleet[] tempFleets = new Fleet[myFleets.Length + 1];

        for(int i = 0; i < tempFleets.Length; i++)
        {
            if(i == myFleets.Length)
            {
                tempFleets[i] = newFleet;
            }
            else
            {
                tempFleets[i] = myFleets[i];
            }
        }

        myFleets = tempFleets;

        // Also hands the fleet to the engine's own registry.
        engine.AddFleet(newFleet);
    }

    public void RemoveFleet(Fleet removed)
    {
        // Same two-pass compaction as RemoveStar; the engine's registration from AddFleet is not
        // touched.
        Fleet[] tempFleets = new Fleet[myFleets.Length];
        int removedCount = 0;

        for(int i = 0; i < myFleets.Length; i++)
        {
            if(myFleets[i] == removed)
            {
                removedCount++;
            }
            else
            {
                tempFleets[i - removedCount] = myFleets[i];
            }
        }

        myFleets = tempFleets;

        tempFleets = new Fleet[myFleets.Length - removedCount];

        for(int i = 0; i < tempFleets.Length; i++)
        {
            tempFleets[i] = myFleets[i];
        }

        myFleets = tempFleets;
    }

    void OnGUI()
    {
        // Only the local player's copy draws anything.
        if (networkView.isMine)
		{
			if (!gameStarted)
			{
                Rect SaveBox = new Rect(Screen.width / 5 + 10, 15, (Screen.width / 10 * 3) - 20, 300);

				GUI.BeginGroup(SaveBox);

				Rect r0 = new Rect(0, 0, 100, 30);
				playerName = GUI.TextField(r0, playerName);

                Rect r1 = new Rect(120, 0, 100, 30);

                if (GUI.Button(r1, "Save Settings"))
                {
                    UpdateInfo(engine.viewID);
                }

                Rect r2 = new Rect(0, 40, (Screen.width / 10 * 3) - 20, 100);
                GUI.Box(r2, "");

                Rect r3 = new Rect(15, 45, 200, 20);
				GUI.Label(r3, "Set Player colour");

				// Tints the sliders with the colour being edited.
				GUI.color = playerColour;
				Rect rtslide = new Rect(15,65, Screen.width / 10 * 1.3f, 20);
				playerColour = RGBLabelSlider(rtslide,playerColour);
				GUI.EndGroup();

				GUI.color = Color.white;



				// The server gets no toggle; Update marks it ready.
				if (!Network.isServer)
				{
                    Rect r4 = new Rect(Screen.width - 170, Screen.height - 50, 150, 40);

					ready = GUI.Toggle(r4, ready, "READY", rtfuToggle);
				}



				// GUI.changed is true if any control changed this frame, so editing the name,
				// colour or readiness broadcasts the full player info to the other peers.
				if (GUI.changed)
				{
                    engine.chatBox.SetPrefs(new ChatInfo(playerName, playerColour));

					networkView.RPC("UpdatePlayerInfo", RPCMode.Others, playerColour.r, playerColour.g, playerColour.b, playerName, ready, engine.viewID);
				}
                
            }
            else
            {
                // The large side arrows work only while focused on a star and when more than one
                // star is owned.
                if (!focussed || myStars.Length == 1)
                {
                    GUI.enabled = false;
                }

                // Fades the side arrows in as focus begins. Update moves timeFocussed by 2 per
                // second, so the fade takes half a second, and Lerp clamps the alpha however far
                // the timer runs.
                Color overlayColour = new Color(1, 1, 1, Mathf.Lerp(0, 1, timeFocussed));
                GUI.color = overlayColour;

                Rect overviewLeftPos = new Rect(20, Screen.height / 2 - 60,100, 100);

                if (GUI.Button(overviewLeftPos, "", buttonLeft))
                {
                    StartCoroutine(GoToNextStar(false));
                }

                Rect overviewRightPos = new Rect(Screen.width - 120, Screen.height / 2 - 60,100, 100);

                if(GUI.Button(overviewRightPos, "", buttonRight))
                {
                    StartCoroutine(GoToNextStar(true));
                }

                GUI.color = Color.white;
                GUI.enabled = true;


                Rect overviewboxpos = new Rect(Screen.width / 2 - 150, Screen.height - 50, 300, 50);
                // Records the overview bar's area under the key "overview" in UI.registeredRects.
                UI.registeredRects["overview"] = overviewboxpos;

                Rect overviewbuttonpos = new Rect(Screen.width / 2 - 100, Screen.height - 50, 200, 50);

                if(GUI.Button(overviewbuttonpos,"overview", buttonOverview))
                {
                    StartCoroutine(ToggleOverview());
                }

                // The small arrows beside the overview button are off in overview or with fewer
                // than two stars, and they fade out as timeInOverview rises.
                if (inOverview || myStars.Length < 2)
                {
                    GUI.enabled = false;
                }

                Color overviewColour = new Color(1, 1, 1, Mathf.Lerp(1, 0, timeInOverview));
                GUI.color = overviewColour;

                Rect overviewLeft = new Rect(Screen.width / 2 - 140, Screen.height - 50, 50, 50);

                if(GUI.Button(overviewLeft,"", buttonOverviewLeft))
                {
                    StartCoroutine(GoToNextStar(false));
                }

                Rect overviewRight = new Rect(Screen.width / 2 + 100, Screen.height - 50, 50, 50);

                if(GUI.Button(overviewRight, "", buttonOverviewRight))
                {
                    StartCoroutine(GoToNextStar(true));
                }

                GUI.enabled = true;



                // The notification panel slides open to 300 px and fades in as noteWindowTime goes
                // from 0 to 1.
                float x = Mathf.Lerp(0f, 300f, noteWindowTime);
                float colourVal = Mathf.Lerp(0, 1, noteWindowTime);

                Color noteColour = new Color(1, 1, 1, colourVal);
                GUI.backgroundColor = noteColour;

                Rect popupPos = new Rect(0, Screen.height / 2 + 150, x, 100);
                GUI.Box(popupPos, " ", notificationBox);

                for(int i = 0; i < notes.Length; i++)
                {
                    GUI.color = notes[i].displayColour;
                    Rect infoPos = new Rect(15, Screen.height / 2 + 150 + notes[i].currentYPos, 500, 30);
                    // Clicking a note's text flies the camera to the star the note refers to.
                    if (GUI.Button(infoPos, notes[i].noteInfo, notificationBoxText))
                    {
                        StartCoroutine(SelectStarByIndex(notes[i].location));
                    }
                }
            }
			
			GUI.color = Color.white;
		}
    }

    public void UpdateInfo(NetworkViewID engineID)
	{
		if (networkView.isMine)
		{
			engine.chatBox.SetPrefs(new ChatInfo(playerName, playerColour));
			networkView.RPC("UpdatePlayerInfo", RPCMode.Others, playerColour.r, playerColour.g, playerColour.b, playerName, ready, engineID);
		}
        
        // SaveSettings repeats the isMine check, so on a remote copy this call sends and stores
        // nothing.
        SaveSettings();
	}

    public void UpdateVotes()
    {
        if (networkView.isMine)
        {
            networkView.RPC("UpdatePlayerVotes", RPCMode.Others, preferredGamespeed, preferredStars, preferredStarfieldDiameter);
        }
    }

    public void SaveSettings()
    {
        if (networkView.isMine)
        {
            // Stored under fixed PlayerPrefs keys; the colour's alpha is not saved.
            PlayerPrefs.SetString("Player Name", playerName);
            PlayerPrefs.SetFloat("ChatColourR", playerColour.r);
            PlayerPrefs.SetFloat("ChatColourG", playerColour.g);
            PlayerPrefs.SetFloat("ChatColourB", playerColour.b);
        }
    }

    [RPC]
    void UpdatePlayerVotes(float gameSpeed, int stars, float fieldDiamater)
    {
        preferredGamespeed = gameSpeed;
        preferredStars = stars;
        preferredStarfieldDiameter = fieldDiamater;
    }

    /// <summary>
    /// Unity's BitStream.Serialize writes the field on the sending side and reads into it on the
    /// receiving side, so only the diameter vote is synced this way.
    /// </summary>
    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        stream.Serialize(ref preferredStarfieldDiameter);
    }

    /// <summary>
    /// Unlike UpdateInfo, this has no isMine check before applying the values to chat and sending
    /// them to the other peers.
    /// </summary>
    public void SetInfo(string newName, Color newColour)
    {
        playerName = newName;
        playerColour = newColour;

        engine.chatBox.SetPrefs(new ChatInfo(playerName, playerColour));

        networkView.RPC("UpdatePlayerInfo", RPCMode.Others, playerColour.r, playerColour.g, playerColour.b, playerName, ready, engine.networkView.viewID);
    }

	/// <summary>
	/// Three sliders stacked 20 px apart, each with a maximum of 1.0. Color is a struct, so the
	/// caller must store the returned copy.
	/// </summary>
	Color RGBLabelSlider (Rect screenRect, Color rgb)
	{
		rgb.r = CompoundControls.LabelSlider (screenRect, rgb.r, 1.0f, "Red");
		screenRect.y += 20;
		rgb.g = CompoundControls.LabelSlider (screenRect, rgb.g, 1.0f, "Green");
		screenRect.y += 20;
		rgb.b = CompoundControls.LabelSlider (screenRect, rgb.b, 1.0f, "Blue");
		
		return (rgb);
	}

    /// <summary>
    /// Leaves focus, closes the old info box, recentres the camera, waits half a second, then
    /// selects the star only if selected has not changed meanwhile.
    /// </summary>
    IEnumerator SelectStarByIndex(int starToSelect)
    {
        if (focussed)
        {
            DeFocus();
        }
        engine.stars.DeselectAll();
        if (selected != 9999)
        {
            engine.stars.GetStarAtIndex(selected).OpenInfoBox(false);
        }

        selected = starToSelect;

        engine.SetPos(selected);
        engine.cam.SetDistance(120);
        yield return new WaitForSeconds(0.5f);

        // If another selection happened during the wait, selected differs and this stale coroutine
        // does nothing.
        if (selected == starToSelect)
        {
            if (selected != 9999)
            {
                engine.stars.Select(3, selected, true);
                engine.stars.GetStarAtIndex(selected).OpenInfoBox(true);
            }
        }
    }

    /// <summary>
    /// When focused, focus hops straight to the neighbouring star; in the normal view it uses the
    /// same delayed select as SelectStarByIndex; in overview only the sound plays.
    /// </summary>
    IEnumerator GoToNextStar(bool direction)
    {
        if (direction)
        {
            AudioSource.PlayClipAtPoint(sounds.nextPlanet, Vector3.zero);
        }
        else
        {
            AudioSource.PlayClipAtPoint(sounds.prevPlanet, Vector3.zero);
        }

        if (focussed)
        {
            // DeFocus keeps selected, so GetNextStar still steps from the star that was focused.
            DeFocus();
            FocusOnStar(GetNextStar(direction));
        }
        else if (!inOverview)
        {
            engine.stars.DeselectAll();
            if (selected != 9999)
            {
                engine.stars.GetStarAtIndex(selected).OpenInfoBox(false);
            }
            selected = GetNextStar(direction);
            // Kept so the check after the wait can tell whether a newer step or click has replaced
            // the selection.
            int nextSelected = selected;

            engine.SetPos(selected);
            engine.cam.SetDistance(120);
            yield return new WaitForSeconds(0.5f);

            if (selected == nextSelected)
            {
                if (selected != 9999)
                {
                    engine.stars.Select(3, selected, true);
                    engine.stars.GetStarAtIndex(selected).OpenInfoBox(true);
                }
            }
        }
    }

    /// <summary>
    /// Entering overview pulls the camera to twice the field radius at the origin and calls
    /// DrawColours after a second. Leaving zooms back to 120 over the selected star and reselects
    /// it after a second.
    /// </summary>
    IEnumerator ToggleOverview()
    {
        if (!inOverview)
        {
            // Resets the timer so the small arrows fade out from full alpha over the next
            // half-second.
            timeInOverview = 0;
            if (focussed)
            {
                // Unfocuses the star directly; DeFocus would move the camera back to the star.
                engine.stars.GetStarAtIndex(selected).DeFocus();
                focussed = false;
            }
            AudioSource.PlayClipAtPoint(sounds.overviewOn, Vector3.zero);
            engine.cam.SetDistance(engine.rules.fieldRadius * 2);
            engine.cam.SetPos(Vector3.zero);

            engine.stars.DeselectAll();
            // Set before the wait, so a second toggle during the delay already takes the leaving
            // path.
            inOverview = true;
            yield return StartCoroutine(WaitForTime(1.0f));
            engine.stars.DrawColours();
        }
        else
        {
            // Starts at 1 so the small arrows fade back in from zero alpha.
            timeInOverview = 1;
            engine.stars.DeselectAll();
            AudioSource.PlayClipAtPoint(sounds.overviewOff, Vector3.zero);
            engine.cam.SetDistance(120);
            inOverview = false;


            if (selected != 9999)
            {
                engine.SetPos(selected);
            }


            yield return StartCoroutine(WaitForTime(1.0f));
            if (selected != 9999)
            {
                engine.stars.Select(3, selected, true);

                engine.stars.GetStarAtIndex(selected).OpenInfoBox(true);
            }
        }
    }

    /// <summary>
    /// Three warning triangles 0.1 s apart on the star, with alpha at 100%, 66% and 33% of
    /// warnColour's.
    /// </summary>
    IEnumerator MakeWarning(Color warnColour, int index)
    {
        AudioSource.PlayClipAtPoint(sounds.alertSound, Vector3.zero);
        lineControl.AddWarningTriangle(new Triangle(engine.stars.GetStarAtIndex(index).transform, 20, warnColour));
        yield return StartCoroutine(WaitForTime(0.1f));
        lineControl.AddWarningTriangle(new Triangle(engine.stars.GetStarAtIndex(index).transform, 20, new Color(warnColour.r, warnColour.g, warnColour.b, warnColour.a * 0.66f)));
        yield return StartCoroutine(WaitForTime(0.1f));
        lineControl.AddWarningTriangle(new Triangle(engine.stars.GetStarAtIndex(index).transform, 20, new Color(warnColour.r,warnColour.g,warnColour.b,warnColour.a * 0.33f)));
    }

    /// <summary>
    /// The sound and triangles play only on the local copy, but every copy that calls this adds the
    /// note.
    /// </summary>
    public void WarnPlayer(Color warnColour, int index, string warningMessage)
    {
        if (networkView.isMine)
        {
            StartCoroutine(MakeWarning(warnColour, index));
        }
        AddNote(new Notification(warningMessage, warnColour, index));
    }

    IEnumerator WaitForTime(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Fade timers for OnGUI; Update changes them by 2 per second without clamping, and Lerp clamps
    /// them when they are read.
    /// </summary>
    float timeFocussed = 0;
    float timeInOverview = 0;

    bool inOverview = false;
    bool notesWindowUp = false;
    
    void Update()
    {
        if(focussed)
        {
            timeFocussed += Time.deltaTime * 2;
        }
        else
        {
            timeFocussed -= Time.deltaTime * 2;
        }

        if (inOverview)
        {
            timeInOverview += Time.deltaTime * 2;
        }
        else
        {
            timeInOverview -= Time.deltaTime * 2;
        }
        
        if (networkView.isMine)
		{
            UpdateNotes();

			// A false canClickOverride from SetClickable blocks clicks outright; otherwise clicks
			// are blocked while the mouse is over the GUI.
			if (!canClickOverride)
			{
				canClick = false;
			}
			
			else if (UI.isMouseOverGUI)
			{
				canClick = false;
			}
			else canClick = true;
			
			if (gameStarted)
			{
				DoInputs();
			}
			
			if (Network.isServer)
				ready = true;
		}
    }

    void FocusOnStar(int selectThis)
    {
        // Restarts the side arrows' fade-in.
        timeFocussed = 0;

        inOverview = false;

        // Focus returns the transform the camera follows, tracked here at distance 10.
        Transform starPos = engine.stars.GetStarAtIndex(selectThis).Focus();
        engine.stars.DeselectAll();

        selected = selectThis;

        engine.cam.TrackPos(starPos);
        engine.cam.SetDistance(10f);

        focussed = true;
    }

    void DeFocus()
    {
        // Starts the side arrows' fade-out from full alpha.
        timeFocussed = 1;
        engine.stars.GetStarAtIndex(selected).DeFocus();
        engine.SetPos(selected);
        engine.cam.SetDistance(120);
        engine.stars.Select(3, selected, true);
        engine.stars.GetStarAtIndex(selected).OpenInfoBox(true);
        focussed = false;
    }

    /// <summary>
    /// Each click starts its own coroutine. With two clicks 0.2 s apart, the first coroutine sees
    /// clicks == 2 at 0.5 s, focuses an owned star and resets clicks to 0; the second then sees 0
    /// and does nothing.
    /// </summary>
    IEnumerator ClickCounter(int selectThis, Vector3 where)
    {
        clicks++;

        yield return new WaitForSeconds(0.5f);

        if (clicks == 1)
        {
            // Clicking the star that is already selected skips the select and info-box step and
            // only recentres.
            if (selectThis != selected)
            {
                inOverview = false;
                engine.stars.Select(3, selectThis, true);
                engine.stars.GetStarAtIndex(selectThis).OpenInfoBox(true);
            }

            selected = selectThis;
            engine.cam.SetPos(where);
            engine.cam.SetDistance(120);
        }

        if (clicks == 2)
        {
            if (engine.stars.GetStarAtIndex(selectThis).GetOwner() == this)
            {
                FocusOnStar(selectThis);
            }
        }

        clicks = 0;
    }

    /// <summary>
    /// Moves the camera now and selects the star two seconds later; WaitAndSelect does not check
    /// whether the selection changed meanwhile.
    /// </summary>
    public void ForceSelectStar(int selectThis)
    {
        engine.SetPos(selectThis);
        engine.cam.SetDistance(120);
        StartCoroutine(WaitAndSelect(selectThis));
    }

    IEnumerator WaitAndSelect(int selectThis)
    {
        yield return new WaitForSeconds(2.0f);
        inOverview = false;
        engine.stars.Select(3, selectThis, true);
        engine.stars.GetStarAtIndex(selectThis).OpenInfoBox(true);
        selected = selectThis;
    }

    /// <summary>
    /// Local setup: cache the engine and its line overlay, register this player with the overlay,
    /// then send the engine's view ID so other copies bind to the same engine.
    /// </summary>
    public void SetEngine(GameEngine newEngine)
	{
		engine = newEngine;
		NetworkViewID engID = engine.networkView.viewID;

        lineControl = engine.GetLines();
        lineControl.SetPlayer(this);

		networkView.RPC("SetAllEngines", RPCMode.Others, engID);
	}

	[RPC]
	void SetAllEngines (NetworkViewID id)
	{
		// Remote copies look the engine up by view ID and do not call lineControl.SetPlayer.
		engine = NetworkView.Find(id).GetComponent<GameEngine>();
        lineControl = engine.GetLines();
    }

    void DoInputs()
    {
        if (Input.GetButtonDown("Fire1") && canClick)
        {
            Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;

            if (Physics.Raycast(cameraRay, out hitInfo))
            {
                // While focused, world clicks are ignored.
                if (!focussed)
                {
                    // Expects any collider the ray hits to carry a StarScript.
                    int starIndex = hitInfo.collider.GetComponent<StarScript>().GetIndex();
                    // A click on a different star clears the old selection at once; ClickCounter
                    // selects the new one after its delay.
                    if (starIndex != selected)
                    {
                        engine.stars.DeselectAll();
                        if (selected != 9999)
                        {
                            engine.stars.GetStarAtIndex(selected).OpenInfoBox(false);
                        }
                    }
                    StartCoroutine(ClickCounter(starIndex, hitInfo.collider.transform.position));
                }
            }
        }

        if (Input.GetKeyDown("g") && selected != 9999)
        {
			engine.AddToPlanetProduction (selected, BuildingType.GROWTH);
        }

        if (Input.GetKeyDown("b") && selected != 9999)
        {
			engine.AddToPlanetProduction (selected, BuildingType.BATTERY);
        }


        if (Input.GetKeyDown("t") && selected != 9999)
        {
			engine.AddToPlanetProduction (selected, BuildingType.TERRAFORMER);
        }

        if (Input.GetKeyDown("space") && !focussed)
        {
            StartCoroutine(ToggleOverview());
        }

        // Cycling needs a selection and at least two owned stars.
        if (Input.GetButtonDown("next") && selected != 9999 && myStars.Length > 1)
        {
            StartCoroutine(GoToNextStar(true));
        }

        if (Input.GetButtonDown("prev") && selected != 9999 && myStars.Length > 1)
        {
            StartCoroutine(GoToNextStar(false));
        }

        // Escape steps back one level: out of focus first, otherwise it clears the selection to
        // 9999.
        if (Input.GetKeyDown("escape") && selected != 9999)
        {
            if (focussed)
            {
                DeFocus();
            }
            else
            {
                engine.stars.DeselectAll();
                engine.stars.GetStarAtIndex(selected).OpenInfoBox(false);
                selected = 9999;
            }
        }

        if (Input.GetKeyDown("return") && selected != 9999)
        {
            if (!focussed)
            {
                if (engine.stars.GetStarAtIndex(selected).GetOwner() == this)
                {
                    FocusOnStar(selected);
                }
            }
        }
    }

    /// <summary>
    /// The faction maps to index 0..2, and any other value falls back to 0. That faction gains
    /// amount, capped at 100, and each other loses half, floored at -100: from {0,0,0}, 20 for
    /// AMARIL gives {-10,20,-10}.
    /// </summary>
    public void IncrementReputation(float amount, Faction fact)
    {
        int factInt = 0;
        switch (fact)
        {
            case Faction.VIRALI:
                factInt = 0;
                break;
            case Faction.AMARIL:
                factInt = 1;
                break;
            case Faction.KALDOR:
                factInt = 2;
                break;
        }

        for (int i = 0; i < reputations.Length; i++)
        {
            if (i == factInt)
            {
                reputations[i] += amount;
                if (reputations[i] > 100) { reputations[i] = 100; }
            }
            else
            {
                reputations[i] -= amount / 2.0f;
                if (reputations[i] < -100) { reputations[i] = -100; }
            }
        }
    }

    /// <summary>
    /// Returns false with no change if the result would reach -100 or lower; e.g. -90 minus 10 is
    /// refused, while -90 minus 9.5 gives -99.5.
    /// </summary>
    public bool DecrementReputation(float amount, Faction fact)
    {
        int factInt = 0;
        switch (fact)
        {
            case Faction.VIRALI:
                factInt = 0;
                break;
            case Faction.AMARIL:
                factInt = 1;
                break;
            case Faction.KALDOR:
                factInt = 2;
                break;
        }

        if ((reputations[factInt] - amount) <= -100)
        {
            return false;
        }
        else
        {
            reputations[factInt] -= amount;
            return true;
        }
    }

    public float GetReputation(Faction fact)
    {
        int factInt = 0;
        switch (fact)
        {
            case Faction.VIRALI:
                factInt = 0;
                break;
            case Faction.AMARIL:
                factInt = 1;
                break;
            case Faction.KALDOR:
                factInt = 2;
                break;
        }

        return reputations[factInt];
    }

    public int playerNumber;
    /// <summary>
    /// One entry per faction, indexed 0..2 as in the switch statements, all starting at 0.
    /// </summary>
    float[] reputations = new float[3];
}
