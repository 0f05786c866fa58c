/*
 * Defines shop item data as ScriptableObject assets, a serializable name-and-count pair for owned
 * items, and a lookup that finds an item asset by its itemName among the assets under
 * Resources/ScriptableObjects/ShopItems.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InventoryItem", menuName = "GameData/InventoryItem", order = 1)]
[System.Serializable]
public class InventoryItem : ScriptableObject
{
	public string itemName;
	public int price;
	public int gems;
	public int stat;
	public Sprite image;
}
[System.Serializable]
public class InventoryEntry
{
	public string Item;
	public int Count;

	public InventoryEntry(string item, int count)
	{
		Item = item;
		Count = count;
	}
}

public static class Inventory
{
	/// <summary>
	/// Each call loads the whole folder and returns the first asset whose itemName matches exactly,
	/// or null when none does.
	/// </summary>
	public static InventoryItem GetInventoryItem(string itemName)
	{
		//Load all items from the resource folder and check their name
		foreach(var i in Resources.LoadAll("ScriptableObjects/ShopItems"))
		{
			var itm = i as InventoryItem;
			if (itm.itemName == itemName)
				return itm;
		}
		return null;
	}
}
