/*
 * Empty component: both Unity callbacks have no body, so it adds no behaviour.
 */
using UnityEngine;

public class GemsManager : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
