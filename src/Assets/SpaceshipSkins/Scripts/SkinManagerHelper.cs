/*
 * Returns the sprite of the first skin in data whose name matches, or null if none matches.
 */
using UnityEngine;

public static class SkinManagerHelper
{
    public static Sprite getSkinSprite(string name, SkinsData data)
    {
        foreach (var skinData in data.skins)
        {
            if (skinData.name == name)
            {
                return skinData.image;
            }
        }

        return null;
    }
}
