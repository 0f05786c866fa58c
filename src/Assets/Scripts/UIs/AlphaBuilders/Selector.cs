/*
 * Holds the global selection and building-move state shared by input handlers and UI, invoking
 * OnSelectedChanged after each select or move call. Buildings can be selected only outside the
 * hall and humans only inside it. A move begins with setMoving, which remembers the start
 * position, and ends with resetMoving, which saves the new position through DBmanager when
 * movingPointValid is set, or else puts the building back.
 */
using UnityEngine;
using UnityEngine.Events;

public static class Selector
{
	public static UnityEvent OnSelectedChanged = new UnityEvent();

	public static bool movingPointValid = false;

	public static bool insideHall = false;

	public static Building movingBuilding;

	public static Building selectedBuilding;

	public static HumanInteractor selectedHuman;

	static Vector3 movingStartedPosition;

	public static bool isMovingBuilding
	{
		get
		{
			return movingBuilding != null;
		}
	}

	public static BuildingData selectedData
	{
		get
		{
			return selectedBuilding.buildingData;
		}
	}

	public static void selectBuilding(Building e)
	{
		selectedBuilding = e;
		if(insideHall)
		{
			selectedBuilding = null;
		}

		OnSelectedChanged.Invoke();
	}

	public static void selectHuman(HumanInteractor e)
	{
		selectedHuman = e;
		if(!insideHall)
		{
			selectedHuman = null;
		}
		OnSelectedChanged.Invoke();
		
	}

	public static void resetMoving()
	{
		if(movingBuilding!=null)
		{
			if(movingPointValid)
			{
				DBmanager.RelocateBuilding(movingBuilding.buildingData.buildingName, movingBuilding.transform.position);
			}
			else
			{
				movingBuilding.transform.position = movingStartedPosition;
			}
		}
		movingBuilding = null;
		refresh();

	}

	public static void setMoving(Building e)
	{
		movingBuilding = e;

		if(e!=null)
		{
			movingStartedPosition = e.transform.position;
		}

		refresh();
	}

	public static void refresh()
	{
		OnSelectedChanged.Invoke();
	}
}
