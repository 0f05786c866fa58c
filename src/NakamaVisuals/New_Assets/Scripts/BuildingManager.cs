/*
 * Matches the Building objects in the scene with the stored building states. It registers
 * buildings that have no state yet, then copies level and collection time from the stored states
 * onto the matching objects. This runs on Start and again whenever DBmanager raises its
 * state-changed event.
 */
using UnityEngine;
using UnityEngine.Events;

public class BuildingManager : MonoBehaviour
{
    public Building[] buildings;

    [EasyButtons.Button]
    void GetAllBuildings()
    {
        // Run from an inspector button to fill the array with the Building components found in the
        // loaded scenes.
        buildings = FindObjectsOfType<Building>();
    }

    private void Start()
    {
        DBmanager.OnStateChanged.AddListener(UpdateBuildings);
        UpdateBuildings();
    }

    private void OnDestroy()
    {
        DBmanager.OnStateChanged.RemoveListener(UpdateBuildings);
    }

    public async void UpdateBuildings()
    {
        foreach (var building in buildings)
        {
            // Inactive buildings are not registered here, but the second loop still turns them on
            // if a stored state exists.
            if (!building.gameObject.activeSelf) continue;
            bool exists = false;
            foreach (var s in DBmanager.buildingStates)
            {
                if (s.id == building.buildingData.buildingName)
                    exists = true;
            }
            // Each add is awaited before the next building is checked.
            if (!exists) await DBmanager.AddBuilding(building.buildingData); //only add once for first time
        }

        foreach (var building in buildings)
        {
            foreach (var s in DBmanager.buildingStates)
            {
                // States are matched by building name, so two buildings sharing a name get the
                // same state.
                if (s.id == building.buildingData.buildingName)
                {
                    building.gameObject.SetActive(true);
                    building.curLevel = s.level;
                    building.lastCollected = s.lastCollectedTimestamp;
                    break;
                }
            }
        }
    }

    public void OnClickBuyBuilding(BuildingData buildingData )
    {
        // The add is not awaited.
        DBmanager.AddBuilding(buildingData);
    }
}
