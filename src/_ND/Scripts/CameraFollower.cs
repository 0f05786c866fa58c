/*
 * Each physics step, moves an orthographic camera smoothly toward a target and widens the view as
 * the target grows.
 */
using UnityEngine;
public class CameraFollower : MonoBehaviour
{
    public Transform target;
    public bool autoOffset = true;
    public float minFOV = 11;
    public float FOVmultiplier = 5;
    public float smoothness = 0.1f;

    void Start()
    {
    }
    void FixedUpdate()
    {
        if(target == null )
            return;

        // Targets more than 1000 units from the origin on x or y are not followed.
        if (Mathf.Abs(target.position.x) > 1000 || Mathf.Abs(target.position.y) > 1000)
            return;

        transform.position = Vector3.Lerp(transform.position,
            new Vector3(target.position.x, target.position.y, -10),
                smoothness * Time.deltaTime);


        // Size grows with the target's x scale. With the defaults, scale 1 gives 11 and scale 2
        // gives 16.
        GetComponent<Camera>().orthographicSize = minFOV + (target.localScale.x - 1) * FOVmultiplier;
    }

    public void SetTarget(Transform Target)
    {
        target = Target;
    }
}
