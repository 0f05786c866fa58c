/*
 * Deducts a displayed price from a displayed gem count, working only on the text of two labels.
 * getPrice parses both, writes the remainder into the gem label when the gems cover the price, and
 * otherwise only logs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GetPrice : MonoBehaviour
{
    public TMP_Text mytext;
    public TMP_Text gemsText;
    private float gemsAmount;
    private float updatedPrice;
    private float price;
    void Start()
    {
        updatedPrice = gemsAmount - price;
    }

    void Update()
    {
    }
    public void getPrice()
    {
        // float.Parse throws on text that is not a number, so both labels must hold plain numbers.
        price = float.Parse(mytext.text);
        gemsAmount = float.Parse(gemsText.text);
        if(gemsAmount >= price)
        {
            updatedPrice = gemsAmount - price;
            gemsText.text = updatedPrice.ToString();
            return;
        }
        Debug.Log("Not enough gems");
    }
}
