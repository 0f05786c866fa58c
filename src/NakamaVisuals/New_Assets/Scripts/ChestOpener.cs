/*
 * Rolls a chest reward of gold, sometimes gems and sometimes a skin the player does not own, shows
 * it in a popup and plays the open animation. It grants the rewards and shows the OK button only
 * after the animation has finished. The static instance points to whichever ChestOpener ran Awake
 * last.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.UI;

public class ChestOpener : MonoBehaviour
{
    public static ChestOpener instance;
    public GameObject chestOpenPopup;
    public Animator chestAnim;
    public GameObject gemsDrop;
    public GameObject goldDrop;
    public GameObject skinDrop;
    public ParticleSystem skinBgParticle;
    public SkinsData skins;

    public GameObject okButton;

    private void Awake()
    {
        instance = this;   
    }

    public async void OpenChest()
    {
        chestOpenPopup.SetActive(true);
        okButton.SetActive(false);
        // This gives 0 to 99; every reward below is derived from this one roll.
        int rand = Random.Range(0, 100);

        var common = new List<SkinShopItemData>();
        var rare = new List<SkinShopItemData>();
        var legendary = new List<SkinShopItemData>();
        SkinShopItemData selectedSkin = null;

        int gemsCount = 0;
        int goldCount = 0;

        // Only rolls above 70 can give a skin, and only from skins not yet purchased.
        if (rand > 70)
        {
            foreach (var s in skins.skins)
            {
                if (!DBmanager.SkinsPurchased.Contains(s.name))
                {
                    switch (s.skinType)
                    {
                        case SkinType.Base:
                            common.Add(s);
                            break;
                        case SkinType.Rare:
                            rare.Add(s);
                            break;
                        case SkinType.Legendary:
                            legendary.Add(s);
                            break;
                    }
                }
            }

            // If the tier the roll reaches is empty, it falls through: a roll of 97 with no
            // legendary skins left tries rare and then common.
            if (rand > 95 && legendary.Count > 0)
            {
                selectedSkin = legendary[Random.Range(0, legendary.Count)];
            }
            else if (rand > 85 && rare.Count > 0)
            {
                selectedSkin = rare[Random.Range(0, rare.Count)];
            }
            else if(common.Count > 0)
            {
                selectedSkin = common[Random.Range(0, common.Count)];
            }
        }
        
        if(rand > 50)
        {
            // For example, 51 gives ceil(2.55) = 3, so 30 gems, and 99 gives 5, so 50 gems.
            gemsCount = Mathf.CeilToInt(rand / 20f)*10;
        }
        // For example, 1 gives 1000 gold and 99 gives 10,000; only a roll of 0 gives no gold,
        // which hides the gold drop.
        goldCount = Mathf.CeilToInt(rand / 10f) * 1000;

        goldDrop.SetActive(goldCount > 0);
        gemsDrop.SetActive(gemsCount > 0);
        skinDrop.SetActive(selectedSkin != null);

        goldDrop.transform.GetComponentInChildren<TMP_Text>(true).text = $"{goldCount:0,000}";
        gemsDrop.transform.GetComponentInChildren<TMP_Text>(true).text = $"{gemsCount}";

        if (selectedSkin != null)
        {
            skinDrop.transform.GetChild(1).GetComponent<Image>().sprite = selectedSkin.image;

            // Green marks common, cyan marks rare and red marks legendary; the particle keeps its
            // own alpha.
            var color = new Color(0, 1, 0);
            if (rare.Contains(selectedSkin))
            {
                color = new Color(0, 1, 1);
            }
            else if (legendary.Contains(selectedSkin))
            {
                color = new Color(1, 0, 0);
            }

            skinBgParticle.startColor = new Color(color.r, color.g, color.b, skinBgParticle.startColor.a);
        }

        chestAnim.CrossFadeInFixedTime("openAnim", 0.1f);

        // The crossfade does not switch state at once, so this first waits for the state to become
        // openAnim.
        while (!chestAnim.GetCurrentAnimatorStateInfo(0).IsName("openAnim"))
        {
            await Task.Delay(10);
        }

        // Then it waits until the animation has left that state before granting anything.
        while (chestAnim.GetCurrentAnimatorStateInfo(0).IsName("openAnim"))
        {
            await Task.Delay(10);
        }

        DBmanager.SetGems(DBmanager.Gems + gemsCount);
        DBmanager.SetCoins(DBmanager.Coins + goldCount);

        if (selectedSkin != null)
        {
            DBmanager.AddSkin(selectedSkin);
        }

        // The OK button appears only after the rewards have been added.
        okButton.SetActive(true);
    }
}
