// Stand-in for two asset-store plugins (not available here):
// EasyButtons' [Button] attribute (an inspector button, nothing at run time) and QuickOutline's Outline component.
using UnityEngine;

namespace EasyButtons
{
    public class ButtonAttribute : System.Attribute { }
}

public class Outline : MonoBehaviour
{
    public Color OutlineColor = Color.white;
    public float OutlineWidth = 2f;
}
