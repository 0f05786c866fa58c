/*
 * Rotates this transform while the left mouse button is held, unless the pointer is over UI. The
 * axes setting picks yaw and pitch together, yaw only or pitch only. Pitch is tracked in rotationY
 * and clamped between minimumY and maximumY.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveCamera : MonoBehaviour
{
    public enum RotationAxes
    {
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }

    public RotationAxes axes = RotationAxes.MouseXAndY;
    public float sensitivityX = 2f;
    public float sensitivityY = 2f;

    public float minimumY = -90f;
    public float maximumY = 90f;
    /// <summary>
    /// Starts at -60, so the first pitch drag sets an x angle near 60.
    /// </summary>
    private float rotationY = -60f;

    void Update()
    {
        MouseInput();
    }

    void MouseInput()
    {
        // if the mouse is over UI, stop
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        // if "mouse left click"
        if (Input.GetMouseButton(0))
        {
            MouseLeftClick();
        }
    }

    void MouseLeftClick()
    {
        if (axes == RotationAxes.MouseXAndY)
        {
            // Yaw builds on the current angle, but pitch uses the stored rotationY so clamping
            // works in -90..90 rather than in Euler angles that wrap at 0..360.
            float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
            
            rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);

            // Pitch is negated so that moving the mouse up tilts the view upward.
            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
        }
        else if (axes == RotationAxes.MouseX)
        {
            // Rotate adds the yaw step on top of the current rotation without clamping.
            transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
        }
        else
        {
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            // Keeps the current yaw and changes only the pitch.
            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
        }
    }
}
