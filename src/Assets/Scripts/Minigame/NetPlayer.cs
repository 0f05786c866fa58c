/*
 * Each frame the local player sends its joystick input to the server, which stores it in a SyncVar
 * replicated to clients.
 */
using UnityEngine;
using Mirror;

public class NetPlayer : NetworkBehaviour {
    public SpaceshipController localPlayerController;
    [SyncVar] public Vector2 joyInput;

    void Start () {

    }

    void Update () {
        if (isLocalPlayer) {
            CmdSetJoyInput(localPlayerController.joystick.input);
        }
    }

    [Command]
    void CmdSetJoyInput (Vector2 input) {
        joyInput = input;
    }
}
