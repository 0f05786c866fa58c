/*
 * Each frame, checks a circle of the given radius around this object for a 2D collider and passes
 * the hit to trailMgr. The gizmo draws that circle in the editor.
 */
using UnityEngine;

public class TrailCollider : MonoBehaviour
{
    public TrailMgr trailMgr;
    public float radius;
    // Update is called once per frame
    void Update()
    {
        Collider2D hit = Physics2D.OverlapCircle(transform.position, radius);
        if(hit != null)
        {
            // OverlapCircle returns a single collider; when it sits under the manager's own root,
            // nothing is reported that frame.
            if(hit.transform.root == trailMgr.transform)
            {
                return;
            }

            trailMgr.OnColliderHit(hit);
        }
    }

    public Color gizmoColor = Color.red;
    private void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
