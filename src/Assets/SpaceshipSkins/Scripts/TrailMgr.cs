/*
 * Keeps one pooled collider object on each point of the TrailRenderer so the trail can register
 * hits. Each Update copies the trail's points and grows the pool with new trailColliderObj
 * instances under trailPoolParent when there are more points than objects. It then places and
 * activates one object per point and deactivates the rest; the pool never shrinks. Each new
 * TrailCollider is given this manager, and its hits reach controller.TrailCollided through
 * OnColliderHit.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailMgr : MonoBehaviour
{
    public SpaceshipController controller;
    public TrailRenderer trail;
    public Vector3[] positions;

    public Transform trailPoolParent;
    public GameObject trailColliderObj;
    public List<GameObject> trailsPool;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The array is rebuilt each frame at the trail's current size.
        positions = new Vector3[trail.positionCount];
        
        int trailCount = trail.GetPositions(positions);

        if (trailCount > trailsPool.Count)
        {
            // For example, 12 trail points with 10 pooled objects creates 2 more.
            int count = trailCount - trailsPool.Count;

            for (int i = 0; i < count; i++)
            {
                GameObject newTrail = Instantiate(trailColliderObj, trailPoolParent);
                newTrail.GetComponent<TrailCollider>().trailMgr = this;
                trailsPool.Add(newTrail);
            }
        }

        for (int i = 0; i < trailsPool.Count; i++)
        {
            if(i < trailCount)
            {
                //move and activate
                trailsPool[i].SetActive(true);
                // Pool entry i always follows trail point i.
                trailsPool[i].transform.position = positions[i];
            }
            else
            {
                //deactivate
                trailsPool[i].SetActive(false);
            }
        }
    }

    public void OnColliderHit(Collider2D hit)
    {
        controller.TrailCollided(hit);
        Debug.Log("Got hit:" + hit.name);
    }


    private void OnValidate()
    {
        // In the editor, a missing controller is taken from this object.
        if (controller == null)
        {
            controller = GetComponent<SpaceshipController>();
        }
    }
}
