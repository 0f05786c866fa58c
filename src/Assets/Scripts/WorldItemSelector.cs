/*
 * Turns pointer events into world selection and building drag-and-drop. A press records the start
 * position and starts a timer; if after dragDelay seconds the pointer is still within
 * moveThreshold of it, the building under the press is selected and moving starts through
 * Selector. While moving, each pointer move raycasts the ground, places the building there, marks
 * the spot invalid when its bounds overlap another Building or Obstacle, and tints the outline
 * green or red. Release ends moving and, if near the start point, selects what lies under the
 * pointer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldItemSelector : MonoBehaviour
{
	/// <summary>
	/// Screen distance in pixels from the press point; at or beyond it the pointer counts as moved.
	/// </summary>
	public float moveThreshold = 10;

	public float dragDelay = 0.85f;

	public LayerMask layerMask;

	public LayerMask gndMask;

	/// <summary>
	/// Press position of the current gesture; null when no pointer is down.
	/// </summary>
	private Vector2? startedPos;

	bool holdingPointer=false;
	long pointerDownTimestamp;

	public void SelectScreenPoint(Vector2 screenPoint)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPoint);
		RaycastHit hit = new RaycastHit();

		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
		{

			Selector.selectBuilding(hit.collider.GetComponent<Building>());
			if (Selector.insideHall)
			{
				Selector.selectHuman(hit.collider.GetComponent<HumanInteractor>());
				WorldspaceButton button = hit.collider.GetComponent<WorldspaceButton>();
				if (button!=null)
				{
					button.Click();
				}
			}

		}
		else
		{
			Selector.selectBuilding(null);
		}
	}

	public Vector3? GetTouchingWorldPoint(Vector2 screenPoint)
	{
		

		Ray ray = Camera.main.ScreenPointToRay(screenPoint);
		RaycastHit hit = new RaycastHit();

		if (Physics.Raycast(ray, out hit, Mathf.Infinity, gndMask))
		{
			return hit.point;
		}
		return null;

		
	}


	bool isPointerDown => startedPos.HasValue;


	public void OnPointerDown(UnityEngine.EventSystems.BaseEventData e)
	{
		
		var data = (UnityEngine.EventSystems.PointerEventData)e;
		startedPos = data.position;
		holdingPointer = true;
		Debug.Log($"Pointer timestamp : {pointerDownTimestamp}");
		// Stop a timer left from an earlier press so only this press can start a drag.
		StopAllCoroutines();
		StartCoroutine(startDragCheck());


	}

	IEnumerator startDragCheck()
	{
		yield return new WaitForSeconds(dragDelay);
		if(holdingPointer)
		{
			Debug.Log("Initiating Drag");
			SelectScreenPoint(startedPos??Vector2.zero);
			Selector.setMoving(Selector.selectedBuilding);
			

		}
	}

	public void OnPointerMove(UnityEngine.EventSystems.BaseEventData e)
	{
		
		
		var data = (UnityEngine.EventSystems.PointerEventData)e;

		if(isPointerDown)
		{

			float dist = Vector2.Distance(data.position, startedPos??Vector2.zero);
			// Recomputed on every move, so returning within the threshold before the delay ends
			// allows the drag again.
			holdingPointer = dist < moveThreshold;
			if (Selector.isMovingBuilding)
			{
				// If the ground isn't hit, the building stays where it is.
				var ver = GetTouchingWorldPoint(data.position)??Selector.movingBuilding.transform.position;


				Selector.movingBuilding.transform.position = ver;
				Selector.movingPointValid = true;

				foreach (var c in Physics.OverlapBox(Selector.movingBuilding.GetComponent<Collider>().bounds.center, Selector.movingBuilding.GetComponent<Collider>().bounds.extents))
				{

					if (c.tag == "Building" || c.tag=="Obstacle")
					{

						// The moving building's own collider also falls inside the box, so it is
						// excluded by transform.
						if(c.transform != Selector.movingBuilding.transform)
						{
							Selector.movingPointValid = false;
						}
					}
				}

				Selector.movingBuilding.ChangeOutlineColor(Selector.movingPointValid?Color.green : Color.red);



			}

		}
		
	}

	public void OnPointerUp(UnityEngine.EventSystems.BaseEventData e)
	{
		

		Selector.resetMoving();

		var data = (UnityEngine.EventSystems.PointerEventData)e;
		// Only a release within moveThreshold of the press counts as a tap and selects.
		if (Vector2.Distance(data.position, startedPos??Vector2.zero)< moveThreshold)
		{
			SelectScreenPoint(data.position);
		}
		

		startedPos = null;

		holdingPointer = false;

		Selector.refresh();
	}
}
