/*
 * Holds one building's level and collection time and draws its outline yellow when the Selector
 * has selected it and grey otherwise. It listens to Selector's change event from Awake until
 * OnDestroy. Upgrade charges coins for the next level, raises the level, stores it and grants that
 * level's XP.
 */
using System;
using UnityEngine;

public class Building : MonoBehaviour
{
    public bool autoGetOutlines = true;
    public BuildingData buildingData;
    public int curLevel = 0;
    public Outline[] outlines;
    public DateTime lastCollected;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        var col = GetComponent<Collider>();
        // Shows the collider bounds in the editor; GetComponent<Collider> must find a collider
        // here.
        Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
    }

    private void Awake()
    {
        // When autoGetOutlines is off, the outlines array set in the inspector is used as it is.
        if (autoGetOutlines) outlines = GetComponentsInChildren<Outline>();
        ToggleOutlines(false);
        Selector.OnSelectedChanged.AddListener(OnSelectedChanged);
        transform.tag = "Building";
    }

    private void OnDestroy()
    {
        Selector.OnSelectedChanged.RemoveListener(OnSelectedChanged);
    }

    void OnSelectedChanged()
    {
        if (Selector.selectedBuilding == null)
        {
            ToggleOutlines(false);
            return;
        }
        // Only the selected building gets a yellow outline; every other one gets grey.
        ToggleOutlines(Selector.selectedBuilding == this);
    }

    void ToggleOutlines(bool value)
    {
        foreach (var o in outlines)
        {
            // Outlines stay enabled in both states; value only picks the colour.
            o.enabled = true;
            o.OutlineColor = value ? Color.yellow : new Color(0.68f,0.68f,0.68f);
            o.OutlineWidth = 5;
        }
    }

    public void ChangeOutlineColor(Color color)
    {
        foreach (var o in outlines)
        {
            o.OutlineColor = color;
        }
    }

    public void Upgrade()
    {
        // With 3 levels, curLevel 2 is the last index, so the method logs and stops.
        if (curLevel >= buildingData.levels.Count - 1)
        {
            Debug.Log("Already max");
            return;
        }
        // The price comes from the next level, read before curLevel is raised.
        var cost = buildingData.levels[curLevel+1].price;
        Debug.Log($"Upgrading {buildingData.buildingName} for {cost} coins");

        switch (curLevel)
        {
            case 0:
                Debug.Log("1 Star");
                break;
            case 1:
                Debug.Log("2 Stars");
                break;
        }


        // Coins are taken without checking the balance first.
        DBmanager.SetCoins(DBmanager.Coins - cost);
        curLevel++;
        DBmanager.UpgradeBuilding(buildingData.buildingName, curLevel);
        // The XP comes from the level just reached, because curLevel was raised above.
        DBmanager.SetXp(DBmanager.Xp + buildingData.levels[curLevel].xpGain);
    }
}
