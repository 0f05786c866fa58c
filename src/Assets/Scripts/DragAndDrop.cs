/*
 * Lets the player drag this object with the mouse so it follows the cursor at the same screen
 * depth, keeping its offset from the cursor.
 */
using UnityEngine;

public class DragAndDrop : MonoBehaviour
{
    private float zCoord;
    private Vector3 mouseOffset;
    

    void OnMouseDown()
    {
        zCoord = Camera.main.WorldToScreenPoint(transform.position).z;
        // Saving the offset stops the object from jumping so that its centre sits under the cursor
        // on the first drag frame.
        mouseOffset = transform.position - mouseWorldPos();
    }

    void OnMouseDrag()
    {
        transform.position = mouseWorldPos() + mouseOffset;
    }

    private Vector3 mouseWorldPos()
    {
        Vector3 mousePoint= Input.mousePosition;
        // Setting the stored depth makes ScreenToWorldPoint return a point at the object's
        // distance from the camera instead of on the camera.
        mousePoint.z = zCoord;
        return Camera.main.ScreenToWorldPoint(mousePoint);
    }
}
