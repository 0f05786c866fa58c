/*
 * Switches between two panels: each method shows one of them and hides the other.
 */
using UnityEngine;

public class OtherUIbuttons : MonoBehaviour
{
    public GameObject Re;
    public GameObject AuthError;
    public void forgotPass()
    {
        Re.SetActive(true);
        AuthError.SetActive(false);
    }

    public void ErrorAuth()
    {
        AuthError.SetActive(true);
        Re.SetActive(false);
    }
}
