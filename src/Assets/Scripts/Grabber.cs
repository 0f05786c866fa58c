/*
 * Handles a click-to-pick, click-to-drop move for objects tagged "Drag". The first click raycasts
 * under the mouse and holds the hit object with the cursor hidden. While it is held, the object
 * follows the mouse each frame slightly raised, and a right click turns it 90 degrees. The next
 * left click puts it down at ground height.
 */
using UnityEngine;

public class Grabber : MonoBehaviour
{
    private GameObject selectedObject;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))                                                        //if mouse button is clicked
        {
            if (selectedObject == null)                                                         //if there is no select object
            {
                RaycastHit hit = CastRay();

                if (hit.collider != null)                                                       //if you hit something
                {
                    if(!hit.collider.CompareTag("Drag"))                                        //if the object it not tagged "Drag"
                    {
                        return;
                    }
                    selectedObject = hit.collider.gameObject;
                    Cursor.visible = false;
                }
            }

            else
            {
                // The object's own screen depth is used so the mouse maps to a world point at the
                // object's distance from the camera.
                Vector3 mousePoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.WorldToScreenPoint(selectedObject.transform.position).z);
                Vector3 mousePosition = Camera.main.ScreenToWorldPoint(mousePoint);

                // Dropping puts it at y = 0, below the 0.25 height it is held at while moving.
                selectedObject.transform.position = new Vector3(mousePosition.x, 0, mousePosition.z);

                // Clearing it here means the follow block below is skipped in the same frame, so
                // the drop position stays as set.
                selectedObject = null;
                Cursor.visible = true;
            }
        }


        // This also runs in the same frame as a pick, so the object rises to 0.25 at once.
        if (selectedObject != null)
        {
            Vector3 mousePoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.WorldToScreenPoint(selectedObject.transform.position).z);
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(mousePoint);

            selectedObject.transform.position = new Vector3(mousePosition.x, 0.25f, mousePosition.z);

            if(Input.GetMouseButtonDown(1))
            {
                // Adds 90 degrees to yaw only, keeping pitch and roll.
                selectedObject.transform.rotation = Quaternion.Euler(selectedObject.transform.rotation.eulerAngles.x, selectedObject.transform.rotation.eulerAngles.y + 90, selectedObject.transform.rotation.eulerAngles.z);
            }
        }
    }

    private RaycastHit CastRay()
    {
        // Builds a ray through the mouse from the near clip plane toward the far clip plane. If
        // nothing is hit, the returned hit has a null collider, which Update checks.
        Vector3 screenMouseFar = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.farClipPlane);
        Vector3 screenMouseNear = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.nearClipPlane);

        Vector3 worldMouseFar = Camera.main.ScreenToWorldPoint(screenMouseFar);
        Vector3 worldMouseNear = Camera.main.ScreenToWorldPoint(screenMouseNear);

        Physics.Raycast(worldMouseNear, worldMouseFar - worldMouseNear, out RaycastHit hit);
        
        return hit;
       }
    
}
