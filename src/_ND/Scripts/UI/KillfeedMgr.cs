using System.Collections.Generic;
using UnityEngine;

public class KillfeedMgr : MonoBehaviour
{
    public static KillfeedMgr instance;
    public GameObject prefab;
    /// <summary>
    /// The pool.
    /// </summary>
    public List<KillFeedEntry> pool = new List<KillFeedEntry>();
    public float entryAliveTime = 1;
    public Transform entryParent;
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Safe at Start because instance is set in Awake.
        AddNewEntry("Welcome to UPF Minigame 1.2");
	}

    /// <summary>
    /// Adds the new entry.
    /// </summary>
    /// <param name="message">Message.</param>
    public void AddNewEntry (string message)
    {

        // The first inactive entry is reused, and the pool grows only when every entry is busy, so
        // its size follows the most entries ever shown at once.
        for (int i = 0; i < pool.Count; i++)
        {
            //If the element is inactive
            if(!pool[i].gameObject.activeSelf)
            {
                //Set the entry
                pool[i].SetEntry(message, entryAliveTime);
                return;
            }
		}
        //Instantiate a new entry
        GameObject newEntry = Object.Instantiate(prefab, entryParent);
        //Add its instance to the pool
        pool.Add(newEntry.GetComponent<KillFeedEntry>());
        newEntry.GetComponent<KillFeedEntry>().SetEntry(message, entryAliveTime);

    }
}
