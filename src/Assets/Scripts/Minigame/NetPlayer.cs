using UnityEngine;
using Mirror;

public class NetPlayer : NetworkBehaviour {
    public SpaceshipController localPlayerController;
    [SyncVar] public Vector2 joyInput;

    void Start () {

    }

    void Update () {
        if (isLocalPlayer) {
            joyInput = localPlayerController.joystick.input;
        }
    }
}
