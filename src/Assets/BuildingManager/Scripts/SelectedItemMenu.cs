/*
 * Shows action buttons for the building held by Selector and fills an info panel and an upgrade
 * panel on request. Start subscribes to Selector's selection event and wires the button clicks,
 * and OnDestroy removes the selection listener. On each selection change, the selected
 * BuildingData decides which buttons show, from its level count, its collectable flag and whether
 * it is the rocket repair asset, and both panels close. The panel handlers read
 * Selector.selectedBuilding and selectedData directly, so they rely on a building still being
 * selected when clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectedItemMenu : MonoBehaviour
{
    public UnityEngine.UI.Text nameTxt;

    public Button upgradeMenuBtn;
    public Button infoBtn;
    public CollectBtn collectBtn;
    public Button repairRocketsBtn;

    [Header("info menu")]
    public GameObject infoMenu;
    public GameObject[] tierIndicators;
    public TMP_Text buildingName;
    public TMP_Text descriptionTxt;

    [Header("upgrade menu")]
    public GameObject upgradeMenu;
    public Transform upgrade_statParent;
    public GameObject[] upgrade_tierIndicators;
    public TMP_Text upgrade_buildingName;
    public Button upgradeBtn;

    [Header("Special buildings")]
    public BuildingData mainHall;
    public BuildingData rocketRepair;

    // Start is called before the first frame update
    void Start()
    {
        // OnSelectedChanged is reached through the type, so it outlives this object; the matching
        // RemoveListener in OnDestroy keeps a destroyed menu from being called.
        Selector.OnSelectedChanged.AddListener(OnSelectionChanged);

        upgradeMenuBtn.onClick.AddListener(OnUpgradeMenuClicked);
        infoBtn.onClick.AddListener(OnInfoClicked);
        upgradeBtn.onClick.AddListener(OnUpgrade);
        collectBtn.btn.onClick.AddListener(OnCollect);
        repairRocketsBtn.onClick.AddListener(OpenSkinMenu);
    }

    void OnDestroy()
    {
        Selector.OnSelectedChanged.RemoveListener(OnSelectionChanged);
    }

    void OnSelectionChanged()
    {
        if (Selector.selectedBuilding != null)
        {
            infoBtn.gameObject.SetActive(true);
            // With one level, or none, there is nothing to upgrade to, so the upgrade button
            // hides.
            if (Selector.selectedData.levels.Count <= 1)
            {
                upgradeMenuBtn.gameObject.SetActive(false);
            }
            else
            {
                upgradeMenuBtn.gameObject.SetActive(true);
            }

            if (Selector.selectedData.collectable)
            {
                collectBtn.gameObject.SetActive(true);
                Debug.Log("Last collected : " + Selector.selectedBuilding.lastCollected.ToString());
                // The rate is indexed by curLevel, so productinoRates needs at least curLevel + 1
                // entries for this building.
                collectBtn.Set(Selector.selectedData.buildingName, Selector.selectedBuilding.lastCollected,
                    Selector.selectedData.productinoRates[Selector.selectedBuilding.curLevel], Selector.selectedData.resourceType);
            }
            else
            {
                collectBtn.gameObject.SetActive(false);
            }

            // This compares asset references, so the repair button shows only when the selected
            // data is the very asset assigned to rocketRepair.
            repairRocketsBtn.gameObject.SetActive(Selector.selectedData == rocketRepair);
        }
        else
        {
            upgradeMenuBtn.gameObject.SetActive(false);
            infoBtn.gameObject.SetActive(false);
            collectBtn.gameObject.SetActive(false);
            repairRocketsBtn.gameObject.SetActive(false);
        }

        // Every selection change, including a change to nothing, closes both panels so they never
        // show data from the previous building.
        upgradeMenu.SetActive(false);
        infoMenu.SetActive(false);
    }

    void OnUpgradeMenuClicked()
    {
        upgradeMenu.SetActive(true);
        upgrade_buildingName.text = Selector.selectedBuilding.buildingData.buildingName;


        // Only the indicator whose index equals curLevel lights up; for example, curLevel 2 lights
        // indicator 2, and a level past the array's end lights none.
        for (int i = 0; i < upgrade_tierIndicators.Length; i++)
        {
            upgrade_tierIndicators[i].SetActive(Selector.selectedBuilding.curLevel == i);
        }

        // A next level exists while curLevel < Count - 1. For example, with 3 levels and curLevel
        // 1, the button shows levels[2].price and is clickable only if the coins are at least that
        // price; at curLevel 2 it shows MAX! and stays disabled.
        if (Selector.selectedBuilding.curLevel < Selector.selectedData.levels.Count - 1)
        {
            upgradeBtn.interactable = Selector.selectedData.levels[Selector.selectedBuilding.curLevel + 1].price <= DBmanager.Coins;
            upgradeBtn.GetComponentInChildren<TMP_Text>().text = Selector.selectedData.levels[Selector.selectedBuilding.curLevel + 1].price.ToString();
        }
        else
        {
            upgradeBtn.interactable = false;
            upgradeBtn.GetComponentInChildren<TMP_Text>().text = "MAX!";
            Debug.Log("Already max");
        }

        // The stats listed belong to the current level, not to the level being bought.
        var building = Selector.selectedBuilding.buildingData.levels[Selector.selectedBuilding.curLevel];
        List<BuildingStat> stats = building.stats;

        // Each slot needs a name text as child 0, a value text as child 1 and an icon Image as
        // child 2; slots beyond stats.Count are hidden.
        for (int i = 0; i < upgrade_statParent.childCount; i++)
        {
            bool hasStat = i < stats.Count;
            upgrade_statParent.GetChild(i).gameObject.SetActive(hasStat);
            if (hasStat)
            {
                upgrade_statParent.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text = stats[i].name;
                upgrade_statParent.GetChild(i).GetChild(1).GetComponent<TMP_Text>().text = stats[i].value;
                upgrade_statParent.GetChild(i).GetChild(2).GetComponent<Image>().sprite = stats[i].image;
            }
        }

        // Stats that do not fit in the slots are not shown and are only logged.
        if (upgrade_statParent.childCount < stats.Count)
        {
            Debug.LogError("Please add another slot for stats in upgrade menu.\nSlots not enough for " + Selector.selectedBuilding.buildingData.name +
                " , " + upgrade_statParent.childCount.ToString() + " slots for " + stats.Count.ToString() + " stats");
        }
    }

    void OnUpgrade()
    {
        upgradeBtn.interactable = false;
        // The upgrade runs before the rebuild below, so the rebuild reads the new curLevel and
        // sets interactable again from the next price, or to false at max.
        Selector.selectedBuilding.Upgrade();
        OnUpgradeMenuClicked();
    }

    void OnInfoClicked()
    {
        // The log uses the asset's name, while the panel below shows buildingName.
        Debug.Log("Opening Info Menu for : " + Selector.selectedBuilding.buildingData.name);
        infoMenu.SetActive(true);

        buildingName.text = Selector.selectedBuilding.buildingData.buildingName;
        for (int i = 0; i < tierIndicators.Length; i++)
        {
            tierIndicators[i].SetActive(Selector.selectedBuilding.curLevel == i);
        }

        descriptionTxt.text = Selector.selectedBuilding.buildingData.description;
    }

    void OpenSkinMenu()
    {
        SkinShopManager.instance.Show();
    }

    void OnCollect()
    {
        // Collecting only logs here; no resources change.
        Debug.Log("Collecting from : " + Selector.selectedData.buildingName);
    }
}
