/*
 * Shows a shop list built from the SkinsData asset and lets the player buy or equip ship skins.
 * Populate grants the free skins when nothing is owned, rebuilds one list item per skin, then
 * reapplies the static selection. SelectItem chooses whether the Buy or Equip button shows and
 * tells every item the selected name. Ownership and currency come from DBmanager, while the
 * equipped skin name is kept in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class SkinShopManager : MonoBehaviour
{
    public static SkinShopManager instance;

    public SkinsData skinsData;
    public GameObject popup;
    public GameObject listItemPrefab;
    public Transform listItemsParent;

    public Button btn_Equip;
    public Button btn_Buy;

    List<SkinShopItem> skinShopItems = new List<SkinShopItem>();

    /// <summary>
    /// Static, so the selection outlives each Populate rebuild and is reapplied after it.
    /// </summary>
    public static SkinShopItemData selectedSkin;

    private void Awake()
    {
        instance = this;
    }
    void Start()
    {
        Populate();


        btn_Equip.onClick.AddListener(onEquip);
        btn_Buy.onClick.AddListener(onBuy);
    }
    public void Show()
    {
        popup.SetActive(true);
        Populate();
    }
    public void Populate()
    {
        // When no skin is owned, every zero-price skin is granted through DBmanager.
        if (DBmanager.SkinsPurchased.Count <= 0)
        {
            foreach (SkinShopItemData skin in skinsData.skins)
            {
                if (skin.price == 0)
                {
                    DBmanager.PurchaseSkin(skin);

                    if (GetEquipedSkin().Length <= 0)
                    {
                        EquipSkin(skin.name);
                    }
                }
            }
        }

        // Destroy is deferred until the frame ends, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < listItemsParent.childCount; i++)
        {
            Destroy(listItemsParent.GetChild(i).gameObject);
        }

        skinShopItems = new List<SkinShopItem>();
        for (int i = 0; i < skinsData.skins.Length; i++)
        {
            SkinShopItem skinShopItem = Instantiate(listItemPrefab, listItemsParent).GetComponent<SkinShopItem>();
            skinShopItem.Set(skinsData.skins[i]);
            skinShopItems.Add(skinShopItem);
        }

        SelectItem(selectedSkin);
    }
    public void SelectItem(SkinShopItemData data)
    {
        selectedSkin = data;

        // With no selection both buttons are hidden, so the click handlers only run with a skin
        // selected.
        if (data == null)
        {
            btn_Equip.gameObject.SetActive(false);
            btn_Buy.gameObject.SetActive(false);

            return;
        }


        if (DBmanager.SkinsPurchased.Contains(data.name))
        {
            btn_Equip.gameObject.SetActive(true);
            btn_Buy.gameObject.SetActive(false);

            // Equip is disabled when this skin is already the equipped one.
            btn_Equip.interactable = GetEquipedSkin() != data.name;
        }
        else
        {
            btn_Buy.gameObject.SetActive(true);
            btn_Equip.gameObject.SetActive(false);

            // For example, a price of 500 with 300 Metal leaves Buy visible but disabled.
            btn_Buy.interactable = DBmanager.Metal >= data.price;
            btn_Buy.GetComponentInChildren<TMP_Text>(true).text = data.price.ToString();
        }



        foreach (SkinShopItem skinShopItem in skinShopItems)
        {
            skinShopItem.OnSelectionChanged(data.name);
        }

       
    }

    void onEquip()
    {
        EquipSkin(selectedSkin.name);
        Populate();

    }
    void onBuy()
    {
        DBmanager.PurchaseSkin(selectedSkin);
        instance.Populate();
    }

    public static void EquipSkin(string skin)
    {
        // Stored under the "shipSkin" key, and Save writes it to disk right away.
        PlayerPrefs.SetString("shipSkin", skin);
        PlayerPrefs.Save();
    }
    public static string GetEquipedSkin()
    {
        if (PlayerPrefs.HasKey("shipSkin"))
        {
            return PlayerPrefs.GetString("shipSkin");
        }
        else
        {
            return "Default";
        }
    }

}
