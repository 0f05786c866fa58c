using UnityEngine;

public class ProfileMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Only logs; no UI state changes.
    /// </summary>
    public void profileMenuOpen()
    {
        Debug.Log("Open profile menu");
    }
}
