/*
 * Runs a lobby on Unity's legacy networking API. While disconnected, OnGUI draws a logo and Host
 * and Join controls. Host starts a server, and Join connects to the typed address. When the server
 * comes up or the client connects, Unity's callbacks spawn a networked player object, give it the
 * engine and the name and colour read from PlayerPrefs in Start, and register it with the engine.
 * The disconnect callbacks clear the connected flag or tell the engine to remove the player.
 */
using UnityEngine;

//This is a giant messy mess of a mess.
public class NetworkControl : MonoBehaviour {

    bool serverUp;

    public GameObject Player;

    ConnectionTesterStatus connectiontest;
    public string IPString;

    bool connected;

    string PlayerName;
    Color chatColour;

    public GameEngine engine;

    public Texture2D logoTex;

	// Use this for initialization
	void Start () {
        string testname = PlayerPrefs.GetString("Player Name");
        chatColour.r = PlayerPrefs.GetFloat("ChatColourR");
        chatColour.g = PlayerPrefs.GetFloat("ChatColourG");
        chatColour.b = PlayerPrefs.GetFloat("ChatColourB");
        // GetString returns an empty string when no name was saved, so PlayerName then stays
        // unset.
        if (testname != "")
        {
            PlayerName = testname;
        }
        // GetFloat returns 0 for missing keys, so an unsaved or all-black colour falls back to
        // white.
        if(chatColour.r == 0 && chatColour.g == 0 && chatColour.b == 0)
        {
            chatColour = Color.white;
        }
        Network.useNat = false;

	}
	
    void StartServer()
    {
        // serverUp is only set in OnServerInitialized, so this check blocks a second start only
        // after the first has finished.
        if (!serverUp)
        {
            Network.InitializeServer(32, 25000);
        }
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        Debug.Log("Player connected from " + player.ipAddress + ":" + player.port);
    }

    void OnServerInitialized()
    {
        Debug.Log("Starting a Server");
        serverUp = true;
        GameObject playerObject = (GameObject)Network.Instantiate(Player, Vector3.zero, Quaternion.identity, 0);
        playerObject.GetComponent<PlayerScript>().SetEngine(engine);
        playerObject.GetComponent<PlayerScript>().SetInfo(PlayerName, chatColour);
        //grab the number of players and send them to the gameplay stuff
        //this happens after setting the meta info of the player
        engine.AddPlayer(playerObject);
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log("Clean up after player " + player);
        engine.RemovePlayer(player);
    }

    public bool ConnectClient(string ipAdd)
    {
        // When already connected this returns true without reconnecting.
        if (!connected)
        {
            NetworkConnectionError error;
            error = Network.Connect(ipAdd, 25000);
            if (error != NetworkConnectionError.NoError)
            {
                // False means Network.Connect failed at once. Failures that happen later arrive
                // through OnFailedToConnect instead.
                return false;
            }
            return true;
        }
        return true;
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        Debug.Log("Could not connect to server: " + error);

    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        connected = false;
    }

    void OnConnectedToServer()
    {
        Debug.Log("Connected to server");
        connected = true;
        // This mirrors OnServerInitialized, so the host and each client spawn their own player
        // through Network.Instantiate.
        GameObject playerObject = (GameObject)Network.Instantiate(Player, Vector3.zero, Quaternion.identity, 0);
        playerObject.GetComponent<PlayerScript>().SetEngine(engine);
        playerObject.GetComponent<PlayerScript>().SetInfo(PlayerName, chatColour);
        engine.AddPlayer(playerObject);
    }

    void OnGUI()
    {
        // The menu is drawn only while disconnected, so it disappears once hosting or connected.
        // Each rect is offset from the screen centre, e.g. the 800x400 logo uses half its size as
        // the offset.
        if (Network.peerType == NetworkPeerType.Disconnected)
        {
            Rect labelSize= new Rect(Screen.width/2 - 400, Screen.height/2 - 200, 800,400);
            GUI.Label(labelSize, logoTex);
            Rect button1Size = new Rect(Screen.width/2 - 50, Screen.height/2 + 150, 100, 40);
            if (GUI.Button(button1Size, "Host"))
            {
                StartServer();
            }

            Rect ipHolderLabelSize = new Rect(Screen.width / 2 - 50, Screen.height / 2 + 200, 100, 20);

            GUI.Label(ipHolderLabelSize, "Connect to IP...");

            Rect ipHolderSize = new Rect(Screen.width / 2 - 50, Screen.height / 2 + 230, 100, 30);
            // TextField returns the edited text each frame, and storing it back keeps the edit.
            IPString = GUI.TextField(ipHolderSize, IPString);
            Rect buttonHolderSize = new Rect(Screen.width / 2 - 50, Screen.height / 2 + 270, 100, 40);

            if (GUI.Button(buttonHolderSize, "Join"))
            {
                ConnectClient(IPString);
            }
        }
    }

}
