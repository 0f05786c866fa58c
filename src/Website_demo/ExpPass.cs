/*
 * Drives the exp-pass reward rows: child row i stands for pass level (i+1)*10 and pays (i+1)*5
 * gems. The rows are redrawn from DBmanager state on Start and on every OnStateChanged; the
 * subscription made in Start is removed in OnDestroy.
 */
using EasyButtons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExpPass : MonoBehaviour
{
    public Transform[] items;
    public Transform itemsParent;

    /// <summary>
    /// An editor button that fills items from the children of itemsParent in hierarchy order, which
    /// sets the level of each row.
    /// </summary>
    [Button]
    void GetItems()
    {
        items = new Transform[itemsParent.childCount];
        for (int i = 0; i < items.Length; i++)
            items[i] = itemsParent.GetChild(i);
    }

    private void Start()
    {
        DBmanager.OnStateChanged.AddListener(RefreshData);
        RefreshData();
    }

    private void OnDestroy()
    {
        DBmanager.OnStateChanged.RemoveListener(RefreshData);
    }

    void RefreshData()
    {
        for (int i=0;i < items.Length; i++)
        {
            // The lambda below captures this copy, because the loop variable i itself would read
            // as items.Length by the time a click runs.
            int curIndex = i;

            int curLevel = (i + 1) * 10;

            Transform t = items[i];
            
            //Update Pass Level Text
            t.GetChild(1).GetComponent<TMP_Text>().text = "Reach Level " + curLevel;

            //Update Progress Slider
            Slider x = t.GetComponentInChildren<Slider>(true);
            x.GetComponentInChildren<TMP_Text>(true).text = DBmanager.LevelInt + " / " + curLevel;
            x.minValue = 0;
            x.maxValue = curLevel;
            x.value = DBmanager.LevelInt;

            //Add Listener and Button State
            t.GetComponentInChildren<Button>(true).interactable = (curLevel <= DBmanager.LevelInt);
            // A reached level hides its button once the level has been claimed. An unreached row
            // keeps its button visible but disabled.
            if(curLevel <= DBmanager.LevelInt)
                t.GetComponentInChildren<Button>(true).gameObject.SetActive(!DBmanager.ExpPassCollected.Contains(curLevel));
                
            // Without the includeInactive flag, hidden buttons are not found, so the
            // null-conditional skips collected rows.
            t.GetComponentInChildren<Button>()?.onClick.RemoveAllListeners();
            t.GetComponentInChildren<Button>()?.onClick.AddListener(() => CollectExpPass(curIndex));
        }
    }


    void CollectExpPass(int i)
    {
        Debug.Log("Collecting Exp Pass (index: " + i + ")");

        // Index 2 gives pass level 30 and 15 gems.
        var passLevel = (i + 1) * 10;
        var gemsToGive = (i + 1) * 5;

        if(passLevel > DBmanager.LevelInt)
        {
            Debug.LogError("Cannot collect, Not enough XP, This should be illegal");
            return;
        }

        DBmanager.AddCollectedExpPass(passLevel);
        DBmanager.SetGems(DBmanager.Gems + gemsToGive);

        items[i].GetComponentInChildren<Button>().gameObject.SetActive(false);
    }
}
