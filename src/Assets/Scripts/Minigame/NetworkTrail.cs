/*
 * The server streams its trail points to clients every frame. Each client draws them on a separate
 * line and compares them against its own trail, replacing its trail with the server points when
 * too many of them have no nearby local match.
 */
using UnityEngine;
using Mirror;

public class NetworkTrail : NetworkBehaviour {
    public TrailRenderer trail;
    public LineRenderer line;

    public bool enableValidation = true;
    public int maxDetourPoints = 1;
    public float DetourThreshold = 1f;

    public int Detours;
    public Vector3[] positions;

    void Start () {
        // The line is client-only, unparented and placed at the origin so ship movement does not
        // shift the drawn points.
        line.gameObject.SetActive(!isServer);
        line.transform.parent = null;
        line.transform.position = Vector3.zero;
    }

    void Update () {
        if (isServer) {
            positions = new Vector3[trail.positionCount];
            trail.GetPositions(positions);
            RpcUpdatePositions(positions);
        }

    }

    [ClientRpc] void RpcUpdatePositions (Vector3[] Positions) {
        if (!enableValidation) {
            return;
        }
        positions = Positions;
        line.positionCount = positions.Length;
        line.SetPositions(positions);

        Vector3[] ClientPositions = new Vector3[trail.positionCount];
        trail.GetPositions(ClientPositions);



        Detours = 0;
        for (int i = 0; i < Positions.Length; i++) {
            bool isPointInPath = false;
            // A server point counts as on the path if a local point one or two indices away lies
            // within DetourThreshold.
            for (int j = 1; j < 3; j++) {
                try {
                    if (i + j < ClientPositions.Length && isCloseEnough(Positions[i], ClientPositions[i + j])) {
                        isPointInPath = true;
                        break;
                    } else if (i - j >= 0 && isCloseEnough(Positions[i], ClientPositions[i - j])) {
                        isPointInPath = true;
                        break;
                    }
                } catch {
                    // if out of range
                }

            }

            if (!isPointInPath) {
                Detours++;
            }
        }

        // With maxDetourPoints 1, two unmatched points trigger the overwrite and one does not.
        if (Detours > maxDetourPoints) {
            trail.SetPositions(Positions);
        }
    }

    bool isCloseEnough (Vector3 a, Vector3 b) {
        return Vector3.Distance(a, b) < DetourThreshold;
    }
}
