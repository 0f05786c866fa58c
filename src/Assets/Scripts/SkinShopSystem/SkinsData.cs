/*
 * Asset holding the shop's skin list, created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkinsData", menuName = "dorvavio/SkinsData", order = 0)]
public class  SkinsData : ScriptableObject
{
    [SerializeField]
    public SkinShopItemData[] skins;


}
