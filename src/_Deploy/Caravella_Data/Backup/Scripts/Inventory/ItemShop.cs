/*
 * Shows one InventoryItem in the shop panel and buys it. SelectShopItem fills the labels and
 * enables the buy button only when DBmanager's coins and gems cover both costs. BuySelected
 * subtracts both costs through DBmanager and adds the item to the inventory. It then calls
 * SelectShopItem again so the button reflects the new balances.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemShop : MonoBehaviour
{
	public InventoryItem selectedItem;

	public Image itemImage;
	public TMP_Text itemTxt;
	public TMP_Text levelTxt;
	public TMP_Text statTxt;
	public TMP_Text priceTxt;
	public TMP_Text gemTxt;

	public Button buyBtn;

	void Start()
	{
		SelectShopItem(selectedItem);
	}

	public void SelectShopItem(InventoryItem selected)
	{
		selectedItem = selected;
		if (selectedItem == null)
		{
			Debug.LogError("Null shop item selected, Please check this");
			return;
		}

		itemImage.sprite = selectedItem.image;
		itemTxt.text = selectedItem.itemName;
		statTxt.text = selectedItem.stat.ToString();
		priceTxt.text = selectedItem.price.ToString();
		gemTxt.text = selectedItem.gems.ToString();


		// Example: price 100 and gems 5 against 120 coins and 4 gems leaves the button disabled,
		// because the gem check fails.
		buyBtn.interactable = (selectedItem.price <= DBmanager.Coins) && (selectedItem.gems <= DBmanager.Gems);

	}
	public async void BuySelected()
	{
		if(selectedItem == null)
		{
			Debug.LogError("Cant buy, No item is selected");
			return;
		}
		// Disabled before the awaits so the same button cannot start a second purchase while this
		// one runs.
		buyBtn.interactable = false;

		await DBmanager.SetCoins(DBmanager.Coins - selectedItem.price, false);
		await DBmanager.SetGems(DBmanager.Gems - selectedItem.gems, false);

		DBmanager.AddInventoryItem(selectedItem);
		SelectShopItem(selectedItem);
	}
}
