using TMPro;
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// Current fps as a whole number.
    /// </summary>
    public int fps;
    public TMP_Text fpsTxt;

    /// <summary>
    /// Seconds of scaled game time since the text last changed; it is reset to 0 after each
    /// refresh.
    /// </summary>
    private float t;

    // Update is called once per frame
    public void Update()
    {
        //Calculates fps 
        fps = (int) (1 / Time.unscaledDeltaTime);

        //every 0.2 sec determined by this it updates
        if (t < 0.2)
        {
            t += Time.deltaTime;
            return;
        }

        //then updates the text
        fpsTxt.text = fps.ToString() + " FPS";
        //pauses it for 0.2 sec before running it again
        t = 0;

    }
}
