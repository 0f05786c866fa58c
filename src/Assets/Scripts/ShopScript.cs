/*
 * Opens and closes the coin, gem and build panels, and sells coin packs paid for in gems using
 * DBmanager's balances. openShop takes the name of the UI object the event system reports as
 * selected, and checkButton picks the panel to show from that name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopScript : MonoBehaviour
{
    public GameObject CoinMenu;
    public GameObject GemsMenu;
    public GameObject BuildMenu;

    public string shopButtonName;

    public void OnClickBuyCoins(int packNumber)
    {
        int coinAmount = 0;
        int gemsCost = 0;

        // Pack numbers map to fixed deals; for example, pack 1 gives 6300 coins for 60 gems. Any
        // other number leaves both at 0, so the purchase below writes back the current balances.
        switch (packNumber)
        {
            case 0:
                coinAmount = 1000;
                gemsCost = 10;
                break;
            case 1:
                coinAmount = 6300;
                gemsCost = 60;
                break;
            case 2:
                coinAmount = 27600;
                gemsCost = 120;
                break;
            case 3:
                coinAmount = 57600;
                gemsCost = 250;
                break;
        }

        // A balance equal to the cost is enough; for example, 10 gems buys pack 0.
        if (gemsCost > DBmanager.Gems)
        {
            Debug.Log("Not enough gems!");
            return;
        }

        DBmanager.SetCoins(DBmanager.Coins + coinAmount, false);
        DBmanager.SetGems(DBmanager.Gems - gemsCost, false);
    }

    public void CheatGems()
    {
        // Adds 1000 gems at no cost.
        DBmanager.SetGems(DBmanager.Gems + 1000, false);
    }

    public void openShop()
    {
        shopButtonName = EventSystem.current.currentSelectedGameObject.name;
        checkButton();
    }

    public void openBuildingShop()
    {
        BuildMenu.SetActive(true);
    }

    public void closeBuildingShop()
    {
        BuildMenu.SetActive(false);
    }

    public void checkButton()
    {
        // Button_Shop opens the coin panel and leaves the gem panel as it is; a name not listed
        // changes nothing.
        switch(shopButtonName)
        {
            case "Button_Shop":
                CoinMenu.SetActive(true);
                break;
            case "Coin":
                CoinMenu.SetActive(true);
                GemsMenu.SetActive(false);
                break;
            case "Gem":
                GemsMenu.SetActive(true);
                CoinMenu.SetActive(false);
                break;
        }
    }

    public void closeShop()
    {
        CoinMenu.SetActive(false);
        GemsMenu.SetActive(false);
    }
}
