/*
 * Keeps exactly one camera of the cameras array active and cycles through them in order each time
 * C is pressed. Start leaves only the first one on, and ChangeCam turns the current one off before
 * turning the next one on, wrapping back to the first.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    public Camera[] cameras;

    private int currentCameraIndex;
    
    void Start()
    {
        currentCameraIndex = 0;

        // Starts at 1 because the first camera is the one that stays on.
        for (int i = 1; i < cameras.Length; i ++)
        {
            cameras[i].gameObject.SetActive(false);
        }

        if (cameras.Length > 0)
        {
            cameras[0].gameObject.SetActive(true); 
        }

    } 

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.C))
        {
            Transition();
        }
    }

    public void Transition()
    {
        
            ChangeCam();
        
    }

    public void ChangeCam()
    {
        currentCameraIndex ++;

        // With 3 cameras, going from index 2 to 3 fails this test, so the else branch turns off
        // camera 2 and wraps to camera 0.
        if(currentCameraIndex < cameras.Length)
        {
            cameras[currentCameraIndex - 1].gameObject.SetActive(false);
            cameras[currentCameraIndex].gameObject.SetActive(true);
        }

        else

        {
            cameras[currentCameraIndex - 1].gameObject.SetActive(false);
            currentCameraIndex = 0;
            cameras[currentCameraIndex].gameObject.SetActive (true);
        }
    }
}
