/*
 * A modal message box shown and hidden only through its CanvasGroup, not by activating the
 * GameObject, so it stays enabled and reachable through the static instance set in Start.
 * ShowDialog fills the title and message and shows the box, and the action button hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(CanvasGroup))]
public class MessageDialog : MonoBehaviour
{
	static MessageDialog m_instance;

    public TMP_Text titleTxt;
    public TMP_Text messageTxt;

    public Button actionBtn;

    void Start()
    {
		m_instance = this;
        actionBtn.onClick.AddListener(OnAction);

		SetActive(false);
    }

	public static MessageDialog instance { get { return m_instance; } }
	/// <summary>
	/// Whether the dialog is up is read from blocksRaycasts, which SetActive keeps in step with
	/// alpha and interactable.
	/// </summary>
	public bool showing { get { return GetComponent<CanvasGroup>().blocksRaycasts; } }

    void OnAction()
    {
        if (showing)
            SetActive(false);
    }

    public void ShowDialog(string title, string message)
	{
        titleTxt.text = title;
        messageTxt.text = message;

		SetActive(true);
    }

    public void SetActive(bool value)
    {
        GetComponent<CanvasGroup>().blocksRaycasts = value;
        GetComponent<CanvasGroup>().interactable = value;
        GetComponent<CanvasGroup>().alpha = value?1:0;
    }
}
