using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 rotationVector;
    // Update is called once per frame
    void Update()
    {
        // Rotates by rotationVector every frame, so the speed depends on the frame rate.
        transform.Rotate(rotationVector);
    }
}
