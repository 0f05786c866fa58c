/*
 * Collectible pickup synchronised with Mirror: the server checks each frame for a ship overlapping
 * its radius, credits it through CollectPickup and deactivates itself. Reposition and Deactivate
 * follow one pattern: on the server they apply locally and broadcast an RPC, and on a client they
 * send a Command so the server does both.
 */
using UnityEngine;
using Mirror;

public class PickupItem : NetworkBehaviour {
    public enum PickupType {
        Star,
        Moon,
        XPpill,
        Metalpill
    }

    public PickupType type;
    public float radius = 1f;
    public Color gizmoColor = Color.green;

    public bool active = true;

    void Update () {
        // check for collision with player
        if (!isServer) {
            return;
        }

        if (!active) {
            return;
        }

        // Only the single collider returned by OverlapCircle is tested for a ship.
        Collider2D hit = Physics2D.OverlapCircle(transform.position, radius);
        if (hit != null && hit.GetComponent<SpaceshipController>() != null) {
            hit.GetComponent<SpaceshipController>().CollectPickup(type);
            active = false;
            Deactivate();
        }
    }

    public void Reposition (Vector3 newPosition) {
        if (isServer) {
            reposition(newPosition);
            RpcReposition(newPosition);
        } else {
            CmdReposition(newPosition);
        }
    }

    [Command] void CmdReposition (Vector3 newPosition) {
        reposition(newPosition);
        RpcReposition(newPosition);
    }

    [ClientRpc] void RpcReposition (Vector3 newPosition) {
        reposition(newPosition);
    }

    void reposition (Vector3 newPosition) {
        // Resetting active here lets a pooled pickup be collected again once it is repositioned.
        active = true;
        transform.position = newPosition;
        gameObject.SetActive(true);
    }

    public void Deactivate () {
        if (isServer) {
            deactivate();
            RpcDeactivate();
        } else {
            CmdDeactivate();
        }
    }

    void deactivate () {
        active = false;
        gameObject.SetActive(false);
        // Runs on the server and on every client, so each side's manager moves the item back into
        // its pool.
        SceneData.minigameManager.DeactivatePickupItem(this);
    }

    [Command] void CmdDeactivate () {
        deactivate();
        RpcDeactivate();
    }

    [ClientRpc] void RpcDeactivate () {
        deactivate();
    }

    private void OnDrawGizmos () {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
