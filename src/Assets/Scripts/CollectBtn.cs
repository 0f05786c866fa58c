/*
 * Shows how much of one resource a building has produced since it was last collected, and adds
 * that amount to the player's stored totals when the button is clicked. Set must run first to fill
 * in the building, timestamp, rate and resource type.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class CollectBtn : MonoBehaviour
{
    public DateTime lastCollected;
    public string buildingId;
    /// <summary>
    /// Units produced per hour; Update divides it by 3600 to get a per-second rate.
    /// </summary>
    public float productionRate;
    public double collectableAmount;
    public Button btn;
    public TMP_Text txt;
    public CollectablesData.ResourceType resourceType;

    void Start()
    {
        btn.onClick.AddListener(OnClick);
    }

    void Update()
    {
        // For example, 360 per hour and 100 seconds since the last collection give 100 × 0.1 = 10.
        collectableAmount = (DateTime.UtcNow - lastCollected).TotalSeconds * (productionRate / 60f / 60f);
        txt.text = ((int)collectableAmount).ToString();
        // Strictly greater than 1, so the button stays disabled until at least 2 whole units are
        // shown.
        btn.interactable = collectableAmount > 1;
    }

    public void Set(string id, DateTime _lastCollected, float _productionRate, CollectablesData.ResourceType _resourceType)
    {
        buildingId = id;
        lastCollected = _lastCollected;
        productionRate = _productionRate;
        resourceType = _resourceType;
    }

    async void OnClick()
    {
        // Computed again at click time so the amount matches this moment rather than the last
        // frame.
        collectableAmount = (DateTime.UtcNow - lastCollected).TotalSeconds * (productionRate / 60f / 60f);
        var amount = (int)collectableAmount;
        lastCollected = DateTime.UtcNow; // while the network time is awaited, a second click finds nothing to collect
        lastCollected = await DBmanager.GetNetworkTime();

        // Only Metal and Gold change a balance; any other type adds nothing but still reaches
        // CollectBuilding.
        switch(resourceType)
        {
            case CollectablesData.ResourceType.Metal:
                DBmanager.SetMetal(DBmanager.Metal + amount);
                break;
            case CollectablesData.ResourceType.Gold:
                DBmanager.SetCoins(DBmanager.Coins + amount);
                break;
        }
        DBmanager.CollectBuilding(buildingId);
    }
}
