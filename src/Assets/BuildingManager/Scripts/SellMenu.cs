/*
 * Builds a sell offer from one inventory item and the amounts of coins, gems, metal and oxygen
 * asked for it, then sends the offer through DBmanager.SellItem. Refresh does all the redrawing:
 * it updates the header labels, binds each inventory slot button to its item, packs the requested
 * resources into the first slots of resourceIconsParent and sets whether selling is allowed. Every
 * change of state ends in Refresh, whether it comes from picking an item, setting amounts or
 * Clear. Clear resets the offer and runs on open, on close and after a sale.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SellMenu : MonoBehaviour
{
    [Header("Labels")]
    public TMP_Text usernameTxt;
    public TMP_Text coinsTxt;
    public TMP_Text gemsTxt;

    [Header("Content")]
    public Transform inventoryParent;
    public Sprite emptySlotImage;
    public Image selectedItemImg;
    /// <summary>
    /// Name of the chosen item. Clear empties it and shows addIcon in selectedItemImg, which is how
    /// Refresh tells that no item is chosen.
    /// </summary>
    public string selectedItem;
    public Button sellBtn;

    [Header("Your Request Material Setter")]
    public GameObject yourReqPopup;
    public TMP_InputField coinsInput;
    public TMP_InputField gemsInput;
    public TMP_InputField oxygenInput;
    public TMP_InputField metalInput;

    /// <summary>
    /// Requested amounts; any value not above zero counts as not asked for and is shown as an add
    /// slot.
    /// </summary>
    public int coinsAmount;
    public int gemsAmount;
    public int oxygenAmount;
    public int metalAmount;

    public Sprite coinsIcon;
    public Sprite gemsIcon;
    public Sprite metalsIcon;
    public Sprite oxygenIcon;
    public Sprite addIcon;
    public Transform resourceIconsParent;

    void Start()
    {
        Refresh();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Refresh()
    {
        usernameTxt.text = DBmanager.username;
        coinsTxt.text = DBmanager.Coins.ToString();
        gemsTxt.text = DBmanager.Gems.ToString();

        // The slot buttons are read from the hierarchy each time, and their order is matched index
        // by index to DBmanager.Inventory.
        var btns = inventoryParent.GetComponentsInChildren<Button>();

        // The labels above still update before the inventory loads; returning here leaves the
        // slots, the request row and the sell button as they were.
        if(DBmanager.Inventory == null)
        {
            Debug.Log("DBmanager isn't inited yet");
            return;
        }

        // With fewer slots than items, nothing below is redrawn, including the request row and the
        // sell button.
        if (btns.Length < DBmanager.Inventory.Count)
        {
            Debug.LogError("NEED MORE SLOTS!!!");
            return;
        }

        for (int i = 0; i < btns.Length; i++)
        {
            if (i < DBmanager.Inventory.Count)
            {
                InventoryItem itemData = Inventory.GetInventoryItem(DBmanager.Inventory[i].Item);
                if (itemData == null)
                {
                    Debug.LogError("Couldn't find data for " + DBmanager.Inventory[i].Item);
                    // An item with no data is shown as an empty, disabled slot.
                    btns[i].transform.GetChild(0).GetComponent<Image>().sprite = emptySlotImage;
                    btns[i].interactable = false;
                    continue;
                }

                btns[i].transform.GetChild(0).GetComponent<Image>().sprite = itemData.image;
                btns[i].interactable = true;

                // The old listeners are removed first so repeated Refresh calls do not stack
                // handlers. itemData is declared inside the loop, so each lambda captures its own
                // item.
                btns[i].onClick.RemoveAllListeners();
                btns[i].onClick.AddListener(() => { selectInventoryItem(itemData); });
            }
            else
            {
                btns[i].transform.GetChild(0).GetComponent<Image>().sprite = emptySlotImage;
                btns[i].interactable = false;
            }
        }

        //sell
        if (resourceIconsParent.childCount < 4)
        {
            Debug.LogError("Not enough buttons for your req section!");
            return;
        }

        // insertedIndex is the next free slot, and non-zero resources are packed from slot 0 in
        // the order coins, gems, metal, oxygen. For example, with coins 0, gems 5, metal 0 and
        // oxygen 3, slot 0 ends as gems "5" and slot 1 as oxygen "3". Slot 0 first gets addIcon
        // from coins, and a later resource overwrites it.
        int insertedIndex = 0;
        if (coinsAmount > 0)
        {
            SetResourceSlot(insertedIndex, coinsIcon, coinsAmount.ToString());
            insertedIndex++;
        }
        else
        {
            SetResourceSlot(insertedIndex, addIcon, "");
        }

        if (gemsAmount > 0)
        {
            SetResourceSlot(insertedIndex, gemsIcon, gemsAmount.ToString());
            insertedIndex++;
        }
        else
        {
            SetResourceSlot(insertedIndex, addIcon, "");
        }

        if (metalAmount > 0)
        {
            SetResourceSlot(insertedIndex, metalsIcon, metalAmount.ToString());
            insertedIndex++;
        }
        else
        {
            SetResourceSlot(insertedIndex, addIcon, "");
        }

        if (oxygenAmount > 0)
        {
            SetResourceSlot(insertedIndex, oxygenIcon, oxygenAmount.ToString());
            insertedIndex++;
        }
        else
        {
            SetResourceSlot(insertedIndex, addIcon, "");
        }

        // The remaining slots all show the add icon.
        for (int i = insertedIndex; i < 4; i++)
        {
            SetResourceSlot(i, addIcon, "");
        }

        // Selling needs at least one requested resource and a chosen item, that is, an item image
        // other than addIcon.
        sellBtn.interactable = insertedIndex > 0 && selectedItemImg.sprite != addIcon;
    }

    private void SetResourceSlot(int btnIndex, Sprite icon, string text)
    {
        resourceIconsParent.GetChild(btnIndex).GetChild(0).GetComponent<Image>().sprite = icon;
        resourceIconsParent.GetChild(btnIndex).GetComponentInChildren<TMP_Text>(true).text = text;
        // The text is found even when it is inactive, because includeInactive is true; it is
        // hidden whenever the slot has no amount.
        resourceIconsParent.GetChild(btnIndex).GetComponentInChildren<TMP_Text>(true).gameObject.SetActive(text.Length > 0);
    }


    /// <summary>
    /// The inputs are filled with the current amounts so that Set keeps any value the player leaves
    /// alone.
    /// </summary>
    public void ShowMaterialAmountSetter()
    {
        metalInput.text = metalAmount.ToString();
        oxygenInput.text = oxygenAmount.ToString();
        coinsInput.text = coinsAmount.ToString();
        gemsInput.text = gemsAmount.ToString();

        yourReqPopup.gameObject.SetActive(true);
    }

    public void OnSetClicked()
    {
        try
        {
            // The fields parse in order, and the first failure stops the rest. For example, metal
            // "5" with oxygen "abc" sets metal to 5 and leaves oxygen, coins and gems as they
            // were. Negative numbers parse, and they then display as add slots.
            metalAmount = int.Parse(metalInput.text);
            oxygenAmount = int.Parse(oxygenInput.text);
            coinsAmount = int.Parse(coinsInput.text);
            gemsAmount = int.Parse(gemsInput.text);
        }
        catch
        {

        }
        yourReqPopup.gameObject.SetActive(false);
        Refresh();
    }

    public void OpenSellMenu()
    {
        gameObject.SetActive(true);
        // Clear runs after activation and ends in Refresh, so the menu opens on an empty offer.
        Clear();
    }

    public void CloseSellMenu()
    {
        gameObject.SetActive(false);
        Clear();
    }

    public void Clear()
    {
        metalAmount = coinsAmount = oxygenAmount = gemsAmount = 0;
        selectedItemImg.sprite = addIcon;
        selectedItem = "";

        Refresh();
    }

    public void selectInventoryItem(InventoryItem item)
    {
        selectedItemImg.sprite = item.image;
        selectedItem = item.itemName;

        Refresh();
    }

    public async void Sell()
    {
        // Clear runs only once SellItem's task completes; if the task throws, the offer stays as
        // it is.
        await DBmanager.SellItem(selectedItem, coinsAmount, gemsAmount, metalAmount, oxygenAmount);

        Clear();
    }
}
