/*
 * Runs a networked match: a lobby where peers register players and the host starts the game, then
 * a timed cycle that advances stars and fleets on every peer. Local actions such as fleet orders,
 * production, launches and captures become RPCs sent to all peers, each applying them to its own
 * star field by star or fleet index. The host owns the player list, rebuilds it on joins and
 * leaves, and pushes its size and every entry to the others. Indices must therefore match on every
 * peer for these RPCs to reach the same objects.
 */
using UnityEngine;

public class GameEngine : MonoBehaviour {
	public GameObject starField;
	public ChatGUI chatBox;
	private Stars starFieldScript;
	public HelperClasses.StarRules rules;
	private HelperClasses.StarRules votedRules;
	[HideInInspector]
	public HelperClasses.StarField stars;
	public GameObject guiCamera;
	public VectorGui lineControl;
	public SpaceCamOrbit cam;
	private float curCycle;
	private bool focussed;
	public GUIStyle customStyle;
	private bool gameStarted;
	public NetworkViewID viewID;
	
	private bool voteOnSettings = false;
	private int votedFieldNum;
	private float votedStarfieldSize;
	
	//Player List
	private Vector2 playerListScrollPos = Vector2.zero;
	/// <summary>
	/// Both arrays are replaced, never resized, on each change; a player's or fleet's position in
	/// them is the number used in RPCs.
	/// </summary>
	private PlayerScript[] players = new PlayerScript[0];
	private HelperClasses.Fleet[] fleets = new HelperClasses.Fleet[0];
	
	//Component GetComponents
	public VectorGui GetLines() {
		return lineControl;
	}
	
	//Player Functions
	public int GetPlayerIndex(PlayerScript input) {
		for(int i = 0; i < players.Length; i++) {
			if(input == players[i]) {
				return i;
			}
		}
		// 999 means the player is not in the list.
		return 999;
	}
	
	//Fleet Functions
	public void AddFleet(HelperClasses.Fleet newFleet) {
		HelperClasses.Fleet[] tmp = new HelperClasses.Fleet[fleets.Length + 1];
		for(int i = 0; i < tmp.Length; i++) {
			if(i == fleets.Length) {
				tmp[i] = newFleet;
			}
			else {
				tmp[i] = fleets[i];
			}
		}
		Debug.Log("New Fleet added to engine");
		newFleet.SetEngine(this);
		fleets = tmp;
	}
	
	/// <summary>
	/// Compacts every entry equal to removed (all of them, if it appears twice) into a same-length
	/// array, then trims the trailing empty slots; with no match the result is an unchanged copy.
	/// Fleets after a removed one shift down one index.
	/// </summary>
	public void RemoveFleet(HelperClasses.Fleet removed) {
		HelperClasses.Fleet[] tmp = new HelperClasses.Fleet[fleets.Length];
		int offset = 0;
		for(int i = 0; i < fleets.Length; i++) {
			if(fleets[i] == removed) {
				offset++;
			}
			else {
				tmp[i - offset] = fleets[i];
			}
		}
		fleets = tmp;
		tmp = new HelperClasses.Fleet[fleets.Length - offset];
		for(int i = 0; i < tmp.Length; i++) {
			tmp[i] = fleets[i];
		}
		fleets = tmp;
	}
	
	public void LandFleet(HelperClasses.Fleet fleetToLand) {
		for(int i = 0; i < fleets.Length; i++) {
			if(fleets[i] == fleetToLand) {
				// Landing is sent by index, so each peer lands its own fleet at that position.
				networkView.RPC("NetLand", RPCMode.All, i);
			}
		}
	}
	
	[RPC]
	private void NetLand(int fleetIndex) {
		if(fleetIndex < 0 || fleetIndex >= fleets.Length) {
			return;
		}
		fleets[fleetIndex].LandHere();
	}
	
	//Player Networking
	public void AddPlayer(GameObject newPlayer) {
		NetworkViewID playerViewID = newPlayer.networkView.viewID;
		// Only the host keeps the authoritative list, so a client asks it by RPC with the player's
		// view ID.
		if(Network.isServer) {
			AddPlayerServer(playerViewID);
		}
		else {
			networkView.RPC ("AddPlayerServer", RPCMode.Server, playerViewID);
		}
	}
	public void RemovePlayer(NetworkPlayer leavingPlayer) {
		// A peer that leaves before its player is registered has nothing to remove.
		bool registered = false;
		for(int i = 0; i < players.Length; i++) {
			if(players[i].networkView.owner == leavingPlayer) {
				registered = true;
			}
		}
		if(Network.isServer && registered) {
			// Example: with players A, B, C and B leaving, tmp has two slots; A stays at 0 and C
			// moves from 2 to 1, and each new index is sent. The others get the new size first,
			// which clears their array, before the entries arrive.
			PlayerScript[] tmp = new PlayerScript[players.Length - 1];
			networkView.RPC ("SetNumPlayers", RPCMode.Others, tmp.Length);
			
			bool foundPlayer = false;
			for(int i = 0; i < players.Length; i++) {
				if(players[i].networkView.owner == leavingPlayer) {
					foundPlayer = true;
					players[i].KillPlayer();
				}
				else {
					int newIndex = foundPlayer ? i - 1 : i;
					tmp[newIndex] = players[i];
					networkView.RPC ("SetPlayerAtIndex", RPCMode.Others, tmp[newIndex].networkView.viewID, newIndex);
				}
			}
			players = tmp;
			// Sent to all, host included, once the list is complete.
			networkView.RPC ("UpdateAllPlayers", RPCMode.All);
		}
	}
	
	[RPC]
	private void AddPlayerServer(NetworkViewID id) {
		Debug.Log ("Adding a player");
		Debug.Log (id.owner);
		PlayerScript newPlayer = NetworkView.Find(id).GetComponent<PlayerScript>();
		Debug.Log("New player owned by " + newPlayer.networkView.owner);
		PlayerScript[] tmp = new PlayerScript[players.Length + 1];
		
		// Clients get the new size first, which replaces their array with empty slots, so every
		// entry is resent, unchanged ones included.
		networkView.RPC("SetNumPlayers", RPCMode.Others, tmp.Length);
		for(int i = 0; i < tmp.Length; i++) {
			if(i == tmp.Length - 1) {
				tmp[i] = newPlayer;
				// The new player takes the last index, so existing players keep their numbers.
				newPlayer.playerNumber = i;
				Debug.Log("Adding Player number " + i);
			}
			else {
				tmp[i] = players[i];
			}
			networkView.RPC("SetPlayerAtIndex", RPCMode.Others, tmp[i].networkView.viewID, i);
		}

		players = tmp;
		networkView.RPC("UpdateAllPlayers", RPCMode.All);
	}
	
	[RPC]
	private void UpdateAllPlayers() {
		for(int i = 0; i < players.Length; i++) {
			players[i].UpdateInfo(networkView.viewID);
			players[i].UpdateVotes();
		}
	}
	
	[RPC]
	private void SetNumPlayers(int num) {
		if(num < 0) {
			return;
		}
		players = new PlayerScript[num];
		Debug.Log("There are now " + num + " players.");
	}
	
	[RPC]
	private void SetPlayerAtIndex(NetworkViewID id, int index) {
		// Entries outside the array set by SetNumPlayers are dropped.
		if(index < 0 || index >= players.Length) {
			return;
		}
		PlayerScript player = NetworkView.Find(id).GetComponent<PlayerScript>();
		player.playerNumber = index;
		players[index] = player;
		Debug.Log("There is now a player at index " + index + ".");
		Debug.Log("The player's number is " + player.playerNumber + ".");
	}
	
	public Color GetPlayerColour(int playerIndex) {
		return players[playerIndex].playerColour;
	}
	
	//Planet Interface Functions
	//Get the planet
	public int FleetToIndex(HelperClasses.Fleet thisFleet) {
		for(int i = 0; i < fleets.Length; i++) {
			if(fleets[i] == thisFleet) {
				return i;
			}
		}
		// 9999 means not found; the Net RPCs below then ignore it through their range checks.
		return 9999;
	}
	
	public void SetFleetOrders(HelperClasses.Fleet fleetToSet, HelperClasses.FleetItinerary deconstructThis) {
		int fleetIndex = FleetToIndex(fleetToSet);
		// Destinations go as a count, passed to SetRecieving, then one RPC per stop with its
		// position in the route and the star index.
		int[] intDestinations = deconstructThis.GetIntArray();
		networkView.RPC ("NetSetDestinationNum", RPCMode.All, fleetIndex, intDestinations.Length);
		for(int i = 0; i < intDestinations.Length; i++) {
			networkView.RPC ("NetSetDestination", RPCMode.All, fleetIndex, i, intDestinations[i]);
		}
	}
	
	[RPC]
	private void NetSetDestinationNum(int fleet, int num) {
		Debug.Log (fleets.Length);
		if(fleet < 0 || fleet >= fleets.Length) {
			return;
		}
		fleets[fleet].SetRecieving(num);
	}
	
	[RPC]
	private void NetSetDestination(int fleet, int destIndex, int starIndex) {
		if(fleet < 0 || fleet >= fleets.Length) {
			return;
		}
		fleets[fleet].SetIndexN(destIndex, starIndex);
	}
	
	//Planet production networking
	public void AddToPlanetProduction(int index, HelperClasses.BuildingType building) {
		// The enum is sent as its int value (BATTERY is 0) and cast back on arrival.
		int buildingIndex = (int)building;
		networkView.RPC("NetProduction", RPCMode.All, index, buildingIndex);
	}
	[RPC]
	private void NetProduction(int index, int building) {
		stars.GetStarAtIndex(index).AddToProductionQueue((HelperClasses.BuildingType)building);
	}
	
	public void CancelCurrent(int index) {
		// Cancelling the current item means cancelling position 0 of the star's queue.
		networkView.RPC("NetCancel", RPCMode.All, index, 0);
	}
	
	public void CancelAtIndex(int index, int cancel) {
		networkView.RPC("NetCancel", RPCMode.All, index, cancel);
	}
	
	[RPC]
	private void NetCancel(int starIndex, int buildingIndex) {
		stars.GetStarAtIndex(starIndex).CancelProductionAtIndex(buildingIndex);
	}
	
	public void LaunchShips(int index, float ships) {
		networkView.RPC("NetLaunch", RPCMode.All, index, ships);
	}
	[RPC]
	private void NetLaunch(int starIndex, float ships) {
		stars.GetStarAtIndex(starIndex).LaunchFleet(ships);
	}
	
	public void SetPos(int index) {
		cam.SetPos(stars.GetStarAtIndex(index).transform.position);
	}
	
	public void Capture(int index, int ownerIndex) {
		// Every peer runs the combats of a cycle itself; only the host's captures are sent.
		if(Network.isServer) {
			networkView.RPC ("NetCap", RPCMode.All, index, ownerIndex);
		}
	}
	
	[RPC]
	private void NetCap(int index, int ownerIndex) {
		// Owner indices outside the player list are ignored.
		if(ownerIndex < 0 || ownerIndex >= players.Length) {
			return;
		}
		stars.GetStarAtIndex(index).Capture(players[ownerIndex]);
		Debug.Log ("Captured by player " + ownerIndex);
	}
	
	// Use this for initialization
	void Start () {
		votedRules = new HelperClasses.StarRules(rules);
		CheckAttachments();
		starFieldScript = starField.GetComponent<Stars>();
		lineControl = guiCamera.GetComponent<VectorGui>();
		
		viewID = networkView.viewID;
	}
	
	void OnServerInitialized() {
	}
	
	void SetupStarfield() {
		// Rules go to every peer before the host generates the field, and the others fetch the
		// generated stars only after that.
		networkView.RPC ("SetStarRules", RPCMode.All);
		if(Network.isServer) {
			stars = starFieldScript.GenerateStarField();
			networkView.RPC ("RetrieveStars", RPCMode.Others);
		}
	}
	
	[RPC]
	void SetStarRules() {
		starFieldScript.SetRules(rules);
	}
	
	[RPC]
	void RetrieveStars() {
		Debug.Log ("Retrieving stars");
		stars = starFieldScript.RetrieveStars();
	}
	
	[RPC]
	void HeartbeatUpdate() {
		// stars is null until the field is generated or retrieved, so only fleets advance then.
		if(stars != null) {
			stars.CycleUpdate();
		}
		for(int i = 0; i < fleets.Length; i++) {	
			fleets[i].CycleUpdate();
		}
	}

	// Update is called once per frame
	void Update () {
		if(Network.isServer) {
			//Time management
			curCycle += Time.deltaTime;
			if(curCycle >= (rules.cycleTime)) {
				if(stars != null) {
					// The others get the heartbeat first, so that the RPCs of this cycle (a
					// capture's NetCap) reach them after they have run the same cycle.
					networkView.RPC("HeartbeatUpdate", RPCMode.Others);
					stars.CycleUpdate();
					for(int i = 0; i < fleets.Length; i++) {
						fleets[i].CycleUpdate();
					}
				}
				curCycle = 0;
			}
		}
	}
	
	private void RequestGameStart() {
		// The game starts only once every listed player reports ready; an empty list counts as
		// ready.
		bool canStart = true;
		for(int i = 0; i < players.Length; i++) {
			if(!players[i].GetReady()) {
				canStart = false;
			}
		}
		if(canStart) {
			SetupStarfield();
			networkView.RPC("StartGame", RPCMode.All);
			for(int i = 0; i < players.Length; i++) {
				players[i].Begin();
				//assign homeworld
				Capture(i, i);
				// Player i takes the star at index i as homeworld: Capture sends NetCap from the
				// host, then ForceHomeworld marks that star on every peer.
				networkView.RPC ("ForceHomeworld", RPCMode.All, i);
			}
		}
	}
	
	[RPC]
	private void ForceHomeworld(int index) {
		stars.GetStarAtIndex(index).ForceHomeworld();
	}
	
	[RPC]
	private void StartGame() {
		gameStarted = true;
		chatBox.LeaveLobby();
		cam.Begin();
	}
	
	//Validity checker
	void CheckAttachments() {
		if(starField.GetComponent<Stars>() == null) {
			Debug.LogError("Starfield is NULL!!!! Check the script attachments.");
		}
		if(guiCamera.GetComponent<VectorGui>() == null) {
			Debug.LogError("GUI script is NULL!!!! Check the script attachments.");
		}
	}
	
	void OnGUI() {
		if(Network.peerType != NetworkPeerType.Disconnected && !gameStarted) {
			//Start Game Button
			if(Network.isServer) {
				if(GUI.Button(new Rect(Screen.width - 170, Screen.height - 50, 150, 40), "BEGIN")) {
					RequestGameStart();
				}
			}
			//Player list
			GUI.Box(new Rect(20, 20, Screen.width / 5 - 40, Screen.height / 4 - 40), "");
			// The content height grows by 30 per player so the list scrolls once it outgrows the
			// box.
			playerListScrollPos = GUI.BeginScrollView(new Rect(20, 20, Screen.width / 5 - 40, Screen.height / 4 - 40), playerListScrollPos, new Rect(0, 0, Screen.width / 5 - 40, players.Length * 30));
			for(int i = 0; i < players.Length; i++) {				
				GUI.color = players[i].playerColour;
				GUI.Label(new Rect(10, 10 + i * 30, Screen.width / 5 - 60, 30), players[i].playerName);
				GUI.color = Color.white;
				// The toggle only shows a player's ready state; its return value is ignored.
				GUI.Toggle (new Rect(Screen.width / 5 - 65, 15 + i * 30, 20, 20), players[i].GetReady(), "");
			}
			GUI.EndScrollView();
			GUI.color = Color.white;
		}
	}
	
	/// <summary>
	/// Draws one slider per player over the same spot in that player's colour; only the local
	/// player's own can be dragged. Returns the mean preferred diameter, e.g. 100 and 200 give 150.
	/// </summary>
	private float VoteSlider(Rect screenRect, string sliderName, float minvalue, float maxvalue) {
		float returnValue = 0;
		GUI.Label(screenRect, sliderName);
		screenRect.x += screenRect.width;
		
		for(int i = 0; i < players.Length; i++) {
			GUI.color = players[i].playerColour;
			if(players[i].networkView.isMine) {
				GUI.enabled = true;
				players[i].preferredStarfieldDiameter = GUI.HorizontalSlider(screenRect, players[i].preferredStarfieldDiameter, minvalue, maxvalue);
			}
			else {
				GUI.enabled = false;
				GUI.HorizontalSlider(screenRect, players[i].preferredStarfieldDiameter, minvalue, maxvalue, customStyle, GUI.skin.horizontalSliderThumb);
				GUI.enabled = true;
			}
			returnValue = returnValue + players[i].preferredStarfieldDiameter;
		}
		returnValue /= players.Length;
		return returnValue;
	}
	
	/// <summary>
	/// Like CompoundControls.LabelSlider, but the label can be hidden; the slider still moves right
	/// by the rect's width.
	/// </summary>
	private float LabelSlider(bool displayLabel, Rect screenRect, float sliderValue, float sliderMaxValue, string labelText, GUIStyle slider, GUIStyle thumb) {
		if(displayLabel) {
			GUI.Label(screenRect, labelText);
		}
		screenRect.x += screenRect.width;
		sliderValue = GUI.HorizontalSlider(screenRect, sliderValue, 0.0f, sliderMaxValue, slider, thumb);
		return sliderValue;
	}
}
