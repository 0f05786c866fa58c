/*
 * Drives the main camera. Pointer drags pan it over the ground, and inside the main hall they
 * rotate it instead. JoinMainHall stores the current pose and moves the camera to the hall target
 * over several frames. LeaveMainHall moves it back to the stored pose. Whether the camera is
 * inside the hall is read from whether the leave button is active, so the button's state is what
 * switches dragging between panning and rotating.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraManager : MonoBehaviour
{
    public Transform cam;
    public float sensitivity;

    public Transform mainHallTarget;
    [Header("Main Hall")]
    public float camTransformSpeed = 0.1f;
    private Vector2 mouseStartPos = Vector2.zero;
    /// <summary>
    /// Position and rotation are captured on press, so each drag is measured from that point rather
    /// than frame by frame.
    /// </summary>
    private Vector3 cameraStartPos = Vector2.zero;
    private Vector3 mainHallCamRotationStart = Vector3.zero;
    private Vector3 defaultPos;
    private Quaternion defaultRot;
    public GameObject leaveHallBtn;
    public GameObject mainHallInterior;
    public bool moving = false;
    public bool isInsideHall { get { return leaveHallBtn.activeSelf; } }

    private void Update()
    {

    }

    public void OnMouseDown(BaseEventData e)
    {
        // The cast expects a pointer event, as an EventTrigger on a UI element sends.
        var mouseE = (PointerEventData)e;
        mouseStartPos = mouseE.position;
        cameraStartPos = cam.transform.position;
        mainHallCamRotationStart = cam.transform.eulerAngles;
        moving = true;
    }

    public void OnMouseUp(BaseEventData e)
    {
        moving = false;
    }

    public void OnMouseMove(BaseEventData e)
    {
        var mouseE = (PointerEventData)e;
        // For example, with sensitivity 0.05 and the pointer 100 px to the right of where it was
        // pressed, delta.x is -5, so the camera sits 5 units lower on x than at the press.
        var delta = (mouseStartPos - mouseE.position) * sensitivity;

        // Panning is blocked while a building is being moved or while the camera is inside the
        // hall.
        if (moving && !Selector.isMovingBuilding && !isInsideHall)
        {
            cam.transform.position = cameraStartPos + new Vector3(delta.x, 0, delta.y);
        }
        else if (isInsideHall)
        {
            // Screen x turns into yaw and screen y into pitch, starting from the rotation saved on
            // press; this branch does not check the moving flag.
            cam.eulerAngles = new Vector3(mainHallCamRotationStart.x - delta.y, mainHallCamRotationStart.y + delta.x);
        }

    }

    public void JoinMainHall()
    {
        Selector.insideHall = true;
        Selector.selectBuilding(null);
        leaveHallBtn.SetActive(true);
        // The pose is saved before moving so that LeaveMainHall can return to it.
        defaultPos = cam.position;
        defaultRot = cam.rotation;
        // Stopping running moves keeps an earlier leave animation from competing with this one.
        StopAllCoroutines();
        StartCoroutine(ToggleMainHallCamera(true));
    }

    public void LeaveMainHall()
    {
        Selector.insideHall = false;
        leaveHallBtn.SetActive(false);
        StopAllCoroutines();
        StartCoroutine(ToggleMainHallCamera(false));
    }

    IEnumerator ToggleMainHallCamera(bool value)
    {
        var targetPos = value ? mainHallTarget.position: defaultPos;
        var targetRot = value ? mainHallTarget.rotation : defaultRot;

        if (value)
        {
            // The interior is shown before flying in but hidden only after flying out, so it is
            // visible during both moves.
            mainHallInterior.SetActive(true);
        }

        // The loop ends within 2 units and 5 degrees of the target; the camera does not snap to
        // the exact pose.
        while (Vector3.Distance(cam.position, targetPos) > 2f || Quaternion.Angle(cam.rotation, targetRot) > 5f)
        {
            // Each frame covers camTransformSpeed of the remaining gap, so at 0.1 a gap of 100
            // units shrinks to 90, then to 81.
            cam.position = Vector3.Lerp(cam.position, targetPos, camTransformSpeed);
            cam.rotation = Quaternion.Lerp(cam.rotation, targetRot, camTransformSpeed);
            yield return new WaitForEndOfFrame();
        }

        if (!value)
        {
            mainHallInterior.SetActive(false);
        }
    }

}
