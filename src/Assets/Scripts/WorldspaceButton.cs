using UnityEngine;
using UnityEngine.Events;

public class WorldspaceButton : MonoBehaviour
{
	public UnityEvent OnClick;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

	/// <summary>
	/// Lets world raycast hits fire listeners set in the inspector.
	/// </summary>
	public void Click()
	{
		OnClick.Invoke();
	}
}
