/*
 * Shows or hides a group of objects for one selectable character and fires OnInteraction or
 * OnClose to match. It listens to Selector.OnSelectedChanged, opening when Selector.selectedHuman
 * is this object and closing otherwise, and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class HumanInteractor : MonoBehaviour
{
    public GameObject[] showingObjects;
    bool showing;
	[SerializeField]public bool Showing => showing;
    public UnityEvent OnInteraction;
    public UnityEvent OnClose;

	void Start()
	{
		Selector.OnSelectedChanged.AddListener(OnSelectionChanged);

		// Applies the initial hidden state, so OnClose fires once at start.
		Refresh();
	}
	void OnDestroy()
	{
		Selector.OnSelectedChanged.RemoveListener(OnSelectionChanged);
	}
	void OnSelectionChanged()
	{
		Toggle(Selector.selectedHuman == this);
	}

	public void Toggle()
	{
		showing = !showing;
		Refresh();
	}
    public void Toggle(bool value)
	{
		showing = value;
		Refresh();
	}
	public void Refresh()
	{
		foreach(GameObject go  in showingObjects)
		{
			go.SetActive(showing);
		}
		if(!showing)
		{
			OnClose.Invoke();
			return;
		}
		OnInteraction.Invoke();
	}

}
