/*
 * Asks the engine to render at 60 frames per second from start-up.
 */
using UnityEngine;

public class CameraFrameRate : MonoBehaviour
{
    void Start()
    {
        Application.targetFrameRate = 60;
    }
    void Update()
    {
        
    }
}
