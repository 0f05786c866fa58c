/*
 * Opens or closes the currency menu by flipping the animator's "Open" bool each time
 * OpenCurrencyMenu is called.
 */
using UnityEngine;

public class CurrenciesAnim : MonoBehaviour
{
    public Animator anim;

    void Start()
    {

    }

    void Update()
    {
        
    }

    public void OpenCurrencyMenu()
    {
        if(anim != null)
        {
            var openValue = anim.GetBool("Open");

            anim.SetBool("Open", !openValue);
        }
    }

}
