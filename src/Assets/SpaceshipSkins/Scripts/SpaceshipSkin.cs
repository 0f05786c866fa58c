/*
 * An empty MonoBehaviour that holds no fields and does nothing itself.
 */
using UnityEngine;

public class SpaceshipSkin : MonoBehaviour
{
    
}
