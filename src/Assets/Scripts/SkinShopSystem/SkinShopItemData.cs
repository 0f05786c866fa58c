/*
 * Serializable description of one shop skin, editable in the Unity Inspector.
 */
using UnityEngine;

[System.Serializable]
public class SkinShopItemData 
{
    public string name;
    public Sprite image;
    public int price;
    public SkinType skinType;
}
