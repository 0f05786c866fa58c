/*
 * Adds one gold to a pending counter every refreshTime seconds and shows it. CollectGold moves the
 * pending amount into a running total and starts the pending count again from zero.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MineScript : MonoBehaviour
{
    [HideInInspector]
    public TMP_Text txt;
    [HideInInspector]
    public TMP_Text gold;

    /// <summary>
    /// At 0.2 seconds the coroutine adds 5 gold per second.
    /// </summary>
    public float refreshTime = 0.2f;
    private int goldAmount = 0;
    private int totalAmount = 0;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(GetGoldTimer());
    }

    IEnumerator GetGoldTimer()
    {
        // Loops for the life of the component; it stops only when the object's coroutines stop.
        while (true)
        {
            yield return new WaitForSeconds(refreshTime);
            goldAmount++;
            UpdateGold();
        }
    }

    private void UpdateGold()
    {
        gold.text = goldAmount.ToString();
    }
    public void CollectGold()
    {
        // For example, a total of 10 with 7 pending becomes 17, and the pending count drops to 0.
        totalAmount += goldAmount;
        txt.text = totalAmount.ToString();
        goldAmount = 0;
    }
}
