using UnityEngine;

/// <summary>
/// Drags are clamped per axis, then scaled so the input length is at most 1: a drag of (150, 150)
/// with maxDist 100 clamps to (100, 100), becomes (1, 1), then normalizes to about (0.707, 0.707).
/// Other scripts read input and touchDown.
/// </summary>
public class Joystick : MonoBehaviour
{
    /// <summary>
    /// The dissapear on end, which decides we dissapear onEnd
    /// </summary>
    public bool DissappearOnEnd = true;
    /// <summary>
    /// Where the background returns on release; taken from joyBG in Start.
    /// </summary>
    private Vector3 defaultPosition;
    /// <summary>
    /// The touch down, which checks if the object is currently held
    /// </summary>
    public bool touchDown;
    /// <summary>
    /// The max distance, which sets the maxDist
    /// </summary>
    public float maxDist = 100;
    /// <summary>
    /// The auto config max dist, which decides whether max dist is auto set(Depricated)
    /// </summary>
    public bool autoConfigMaxDist;

    /// <summary>
    /// The input, which refers to the input data
    /// </summary>
    public Vector2 input;
    /// <summary>
    /// The delta position, which is used to get the displacement
    /// </summary>
	private Vector2 deltaPos;
    /// <summary>
    /// The start position, which marks the starting position of the joystick
    /// </summary>
	private Vector2 startPos;
    /// <summary>
    /// The end position, which marks the final position of the joystick
    /// </summary>
	private Vector2 endPos;
    /// <summary>
    /// The joy b g, which is a reference to background of the joystick
    /// </summary>
    public RectTransform joyBG;
    /// <summary>
    /// The joy stick, which is a reference to the actual control stick
    /// </summary>
    public RectTransform joyStick;

    // Start is called before the first frame update
    void Start()
    {
        //The default position is gotted so that we store this properly
        defaultPosition = joyBG.position;
    }

    /// <summary>
    /// Ons the drag, while dragged, this function is executed.
    /// TO use this, we have to have an event trigger on the script, add this function as dragging callback, pass the EventData
    /// </summary>
    /// <param name="pointer">Pointer.</param>
    public void onDrag(UnityEngine.EventSystems.BaseEventData pointer)
    {
        //First, we try converting the event data into a proper pointer event
        UnityEngine.EventSystems.PointerEventData p = pointer as UnityEngine.EventSystems.PointerEventData;
        //Get the end position, which is the current position
        endPos = p.position;
        //Get the delta position
        deltaPos = endPos - startPos;
        //Clamp the value in the range of -max dist and max dist
        deltaPos = new Vector2(Mathf.Clamp(deltaPos.x, -maxDist, maxDist), Mathf.Clamp(deltaPos.y, -maxDist, maxDist));

        //Get the direction in the range from -1, to 1
        Vector2 direction = new Vector2(deltaPos.x/maxDist, deltaPos.y/maxDist); 

        //If the direction is magnitude less than 0.1f, which is like 10px, return
        //No input: the stick goes back to the centre
        if (direction.magnitude < 0.1f)
        {
            // With maxDist 100, a drag of (6, 7) gives (0.06, 0.07), length about 0.092, so it
            // counts as no input.
            input = Vector2.zero;
            joyStick.localPosition = Vector2.zero;
            return;
        }

        //Set the main input to the given direction
        input = direction;


        //Limit the magnitude of the input to 1
        //This ensures that its within -1 and 1
        input = input.magnitude > 1 ? input.normalized : input;

        //Set the position of the joystick
        joyStick.localPosition = new Vector2(
            /*Horizontal position*/input.x * (joyBG.sizeDelta.x / 2),
            /*Vertical position*/input.y * (joyBG.sizeDelta.y / 2));
        

    }
    /// <summary>
    /// Ons the start touch, TO work, this function needs to be added as an event holder trigger on PointerDown
    /// This is the function that is executed when the mouse or finger is down, which starts the joystick
    /// </summary>
    /// <param name="pointer">Pointer.</param>
    public void pointerDown(UnityEngine.EventSystems.BaseEventData pointer)
    {
        //Get the proper data
        UnityEngine.EventSystems.PointerEventData p = pointer as UnityEngine.EventSystems.PointerEventData;
        //Start the joy
        startJoy(p);
     
    }
    /// <summary>
    /// Ons the end touch.
    /// </summary>
    public void pointerUp()
    {
        //Here we end the joy
        endJoy();
    }

    /// <summary>
    /// Starts the joy.
    /// </summary>
    /// <param name="pointer">Pointer.</param>
    private void startJoy (UnityEngine.EventSystems.PointerEventData pointer)
    {

        //set start position
        startPos = pointer.position;
        //show images
        joyBG.gameObject.SetActive(true);
        joyStick.gameObject.SetActive(true);

        //Reset the stick
        joyStick.localPosition = Vector2.zero;

        //Move BG To Mouse location
        joyBG.position = startPos;
        // Set last, after the stick is reset and the background moved under the pointer.
        touchDown = true;
    }
    /// <summary>
    /// Ends the joy.
    /// </summary>
    private void endJoy()
    {
        // Input is zeroed first so the last drag direction does not persist after release.
        input = Vector2.zero;
        joyBG.position = defaultPosition;
        joyStick.localPosition = Vector2.zero;
        // With DissappearOnEnd off, the joystick stays visible at its default position.
        joyBG.gameObject.SetActive(!DissappearOnEnd);
        joyStick.gameObject.SetActive(!DissappearOnEnd);
        touchDown = false;
    }


}
