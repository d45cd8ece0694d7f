/*
 * Keeps a shared chat log of up to ten timed messages and draws it with an entry field, in a
 * scroll box while in the lobby and as an overlay in game. Sending goes through InitChat, which
 * broadcasts an RPC to every peer, the sender included; SendChat on each peer then pushes the
 * message onto the front of ChatBuffer. Update counts each message's time down and drops it at
 * zero, and OnGUI fades it out over its last ten seconds.
 */
using UnityEngine;

public class ChatGUI : MonoBehaviour {
	public class ChatMessage {
		public string message;
		public float time;
		public Color colour;
	}
	private string PlayerName;
	private ChatMessage[] ChatBuffer;
	private bool entering;
	private string newChat;
	public GUIStyle ChatFont;
	private Color chatColour;
	private bool inLobby;
	
	private Vector2 lobbyChatWindowLoc;
	// Use this for initialization
	void Start () {
		ChatBuffer = new ChatMessage[0];
		newChat = "";
		inLobby = true;
	}
	
	// Update is called once per frame
	void Update () {
		// In the lobby the field is always shown, so the key sends at once; in game the first
		// press opens the field and the second sends.
		if(Input.GetButtonDown("chat")) {
			if(inLobby) {
				InitChat();
			}
			else if(entering) {
				InitChat();
			}
			else {
				entering = true;
			}
		}
		// Losing the connection closes any open entry field.
		if(Network.peerType == NetworkPeerType.Disconnected) {
			entering = false;
		}
		// Removing shifts later messages down one slot, so i is stepped back to read the one that
		// moved into it.
		for(int i = 0; i < ChatBuffer.Length; i++) {
			ChatBuffer[i].time -= Time.deltaTime;
			if(ChatBuffer[i].time <= 0) {
				RemoveElements(i);
				i--;
			}
		}
	}
	
	public void LeaveLobby() {
		inLobby = false;
	}
	
	public void SetPrefs(HelperClasses.ChatInfo info) {
		PlayerName = info.name;
		chatColour = info.colour;
	}
	
	private void InitChat() {
		entering = false;
		// Empty text sends nothing; the colour goes as three components, so its alpha is not sent
		// and arrives as 1.
		if(newChat != "") {
			networkView.RPC("SendChat", RPCMode.All, PlayerName + ": " + newChat, chatColour.r, chatColour.g, chatColour.b);
			newChat = "";
		}
	}
	
	[RPC]
	private void SendChat(string message, float r, float g, float b) {
		ChatMessage newMessage = new ChatMessage();
		newMessage.message = message;
		newMessage.colour = new Color(r, g, b);
		// Shown fully for 10 seconds, then fading out over the last 10.
		newMessage.time = 20.0f;
		AddElements(newMessage);
	}
	
	private void AddElements(ChatMessage newMessage) {
		ChatMessage[] tmp;
		// The newest message always sits at index 0; once ten are held, the oldest at the end
		// falls off.
		if(ChatBuffer.Length < 10) {
			tmp = new ChatMessage[ChatBuffer.Length + 1];
			for(int i = 0; i < tmp.Length; i++) {
				if(i == 0) {
					tmp[i] = newMessage;
				}
				else {
					tmp[i] = ChatBuffer[i - 1];
				}
			}
		}
		else {
			tmp = new ChatMessage[ChatBuffer.Length];
			for(int i = 0; i < tmp.Length; i++) {
				if(i == 0) {
					tmp[i] = newMessage;
				}
				else {
					tmp[i] = ChatBuffer[i - 1];
				}
			}
		}
		ChatBuffer = tmp;
	}
	
	private void RemoveElements(int index) {
		ChatMessage[] tmp = new ChatMessage[ChatBuffer.Length - 1];
		for(int i = 0; i < tmp.Length; i++) {
			if(i < index) {
				tmp[i] = ChatBuffer[i];
			}
			else {
				tmp[i] = ChatBuffer[i + 1];
			}
		}
		ChatBuffer = tmp;
	}
	
	void OnGUI() {
		if(inLobby && Network.peerType != NetworkPeerType.Disconnected) {
			GUI.Box(new Rect(Screen.width/2, 15, (Screen.width/2)-15, Screen.height/3), "");
			lobbyChatWindowLoc = GUI.BeginScrollView(new Rect(Screen.width/2, 15, (Screen.width/2)-15, Screen.height/3), lobbyChatWindowLoc, new Rect(0, 0, (Screen.width/2) - 50, 30 * ChatBuffer.Length));
			for(int i = 0; i < ChatBuffer.Length; i++) {
				// Alpha follows time left: at 4 seconds it is 0.4, reaching 0 as the message
				// expires.
				if(ChatBuffer[i].time < 10.0f) {
					Color col = new Color(ChatBuffer[i].colour.r, ChatBuffer[i].colour.g, ChatBuffer[i].colour.b, (ChatBuffer[i].time/10.0f));
					GUI.color = col;
				}
				else {
					GUI.color = ChatBuffer[i].colour;
				}
				// Index 0 takes the lowest row, so the newest message sits at the bottom of the
				// box and older ones rise above it.
				GUI.Label(new Rect(10, (Screen.height/3) - 30 - (i * 30), (Screen.width/2)- 30, 30), ChatBuffer[i].message, ChatFont);
				GUI.color = Color.white;
			}
			GUI.EndScrollView();
			GUI.BeginGroup(new Rect(Screen.width - 515, Screen.height/3 + 40, 500, 80));
			GUI.Box(new Rect(10, 20, 400, 40), "");
			GUI.SetNextControlName("ChatField");
			newChat = GUI.TextField(new Rect(10, 20, 400, 40), newChat, ChatFont);
			if(GUI.Button(new Rect(420, 30, 60, 30), "Send")) {
				InitChat();
			}
			GUI.EndGroup();
		}
		else {
			if(entering) {
				GUI.BeginGroup(new Rect((Screen.width/2) - 250, (Screen.height/2) + 70, 500, 80));
				GUI.Box(new Rect(10, 20, 400, 40), "");
				GUI.SetNextControlName("ChatField");
				newChat = GUI.TextField(new Rect(10, 20, 400, 40), newChat, ChatFont);
				if(GUI.Button(new Rect(420, 30, 60, 30), "Send")) {
					InitChat();
				}
				// Focus is forced every frame while the field is open, so typing goes straight
				// into it.
				GUI.FocusControl("ChatField");
				GUI.EndGroup();
			}
			for(int i = 0; i < ChatBuffer.Length; i++) {
				if(ChatBuffer[i].time < 10.0f) {
					Color col = new Color(ChatBuffer[i].colour.r, ChatBuffer[i].colour.g, ChatBuffer[i].colour.b, (ChatBuffer[i].time/10.0f));
					GUI.color = col;
				}
				else {
					GUI.color = ChatBuffer[i].colour;
				}
				// Here rows run downward from y 160, newest on top.
				GUI.Label(new Rect(Screen.width - 1010, 160 + (i * 30), 1000, 30), ChatBuffer[i].message, ChatFont);
				GUI.color = Color.white;
			}
		}
	}
}
