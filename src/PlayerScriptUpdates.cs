using UnityEngine;
using HelperClasses;

/// <summary>
/// The rest of PlayerScript: the notes panel's timing and the lobby info that other peers send.
/// </summary>
public partial class PlayerScript : MonoBehaviour
{
    /// <summary>
    /// Called every frame for the local player: notes count down and go at 0, ease toward their
    /// place, and the notes panel slides open while notesWindowUp and shut otherwise.
    /// </summary>
    void UpdateNotes()
    {
        Notification[] current = notes;
        for (int i = 0; i < current.Length; i++)
        {
            current[i].existTime -= Time.deltaTime;
            current[i].currentYPos = Mathf.Lerp(current[i].currentYPos, current[i].yPos, Time.deltaTime * 5);
            if (current[i].existTime <= 0)
            {
                DeleteNote(current[i]);
            }
        }

        if (notesWindowUp)
        {
            noteWindowTime += Time.deltaTime * 2;
            if (noteWindowTime > 1) { noteWindowTime = 1; }
        }
        else
        {
            noteWindowTime -= Time.deltaTime * 2;
            if (noteWindowTime < 0) { noteWindowTime = 0; }
        }
    }

    /// <summary>
    /// Sent by the player's own peer with its name, colour and READY. The engine is looked up here
    /// too, since a copy made on a peer that joined later never receives SetAllEngines.
    /// </summary>
    [RPC]
    void UpdatePlayerInfo(float r, float g, float b, string newName, bool newReady, NetworkViewID engineID)
    {
        playerColour = new Color(r, g, b);
        playerName = newName;
        ready = newReady;

        engine = NetworkView.Find(engineID).GetComponent<GameEngine>();
        lineControl = engine.GetLines();
    }
}
