/*
 * A shop entry for one building. It hides once DBmanager's building states contain that building;
 * otherwise it shows the first level's price and is clickable only while coins cover it. Start
 * subscribes refresh to DBmanager.OnStateChanged and runs it once, and OnDestroy unsubscribes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopBuildingButton : MonoBehaviour
{
    public BuildingData buildingData;
    public Button btn;
    public TMP_Text txt;

    // Start is called before the first frame update
    void Start()
    {
        DBmanager.OnStateChanged.AddListener(refresh);
        refresh();

        btn.onClick.AddListener(OnClick);
    }

    void OnDestroy()
    {
        DBmanager.OnStateChanged.RemoveListener(refresh);
    }

    void OnClick()
    {
        // A click only disables the button, and the next refresh sets it again from the coin
        // balance.
        btn.interactable = false;
    }

    void OnValidate()
    {
        // In the editor, missing references are filled from this object and its children.
        if(btn == null)
        {
            btn = GetComponent<Button>();
        }

        if(txt == null)
        {
            txt = GetComponentInChildren<TMP_Text>();
        }
    }

    public void refresh()
    {
        bool hasBuilding = false;
        foreach (var building in DBmanager.buildingStates)
        {
            // A building state counts as owned when its id equals the building's display name.
            if(building.id == buildingData.buildingName)
            {
                hasBuilding = true;
                break;
            }
        }

        gameObject.SetActive(!hasBuilding);
        btn.interactable = DBmanager.Coins >= buildingData.levels[0].price;
        txt.text = buildingData.levels[0].price.ToString();
    }
}
