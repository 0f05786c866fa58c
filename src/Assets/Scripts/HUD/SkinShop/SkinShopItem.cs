/*
 * One tile in the skin shop: Set binds a skin's data, sprite and rarity banner, UpdateFrame
 * reflects equipped and purchased state, and clicks pass the skin to
 * SkinShopManager.instance.SelectItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinShopItem : MonoBehaviour {
    public Image spaceshipImg;
    [Tooltip("In order of: normal, rare, legendary. 3 items required")]
    public GameObject[] banners;
    public Image frame; // for when shop is open and spaceship "equiped" was changed, it should update
    public GameObject notPurchasedIndicator;
    public SkinShopItemData skinData;

    public void Set (SkinShopItemData data) {
        skinData = data;
        spaceshipImg.sprite = data.image;

        UpdateFrame();
        
        // Exactly one banner stays active, matched by index to Base, Rare and Legendary, so
        // banners must hold three entries.
        banners[0].SetActive(data.skinType == SkinType.Base);
        banners[1].SetActive(data.skinType == SkinType.Rare);
        banners[2].SetActive(data.skinType == SkinType.Legendary);
    }

    public void UpdateFrame () {
        if (SkinShopManager.GetEquipedSkin() == skinData.name) {
            frame.enabled = true;
            frame.color = Color.cyan;
        } else {
            frame.enabled = false;
        }

        // This check runs after the equip check, so an unpurchased item gets a red frame colour
        // that replaces cyan, and shows the not-purchased marker.
        if (DBmanager.SkinsPurchased.Contains(skinData.name) == false) {
            frame.color = Color.red;
            notPurchasedIndicator.SetActive(true);
        } else {
            notPurchasedIndicator.SetActive(false);
        }
    }

    public void OnClick () {
        SkinShopManager.instance.SelectItem(skinData);
    }

    /// <summary>
    /// Every item receives the new selection name; the frame shows on the selected skin and stays
    /// on the equipped one.
    /// </summary>
    public void OnSelectionChanged (string selectedItem) {
        // this will update when any skin has been chnaged
        if (selectedItem == skinData.name) {
            frame.enabled = true;
        } else {
            frame.enabled = false;
        }

        // if equiped, update it
        if (SkinShopManager.GetEquipedSkin() == skinData.name) {
            frame.enabled = true;
        }
    }
}
