/*
 * Scene component holding HUD references that registers itself as SceneData.holder on Awake, so
 * SceneData.SetTimerTxt works only after that runs. Boost button presses are relayed to
 * SceneData's static events, and the death screen is filled from the results of a run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class SceneDataHolder : MonoBehaviour
{
    public Transform trailCollidersParent;

    [Header("Deadscreen")]
    public GameObject deadScreen;
    public GameObject xpEarnings;
    public GameObject metalEarnings;
    public TMP_Text survivalTimeTxt;
    public TMP_Text mostTimeTxt;

    public EventTrigger boostBtn;

    public TMP_Text timerTxt;


    void Awake () {
        SceneData.holder = this;
    }

    /// <summary>
    /// Called by button
    /// </summary>
    public void OnBoostUp () {
        SceneData.OnBoostUp.Invoke();
    }

    /// <summary>
    /// Called by button
    /// </summary>
    public void OnBoostDown () {
        SceneData.OnBoostDown.Invoke();
    }

    /// <summary>
    /// Earning panels show only for amounts above zero, but their texts are still set; the true
    /// argument lets GetComponentInChildren find the text inside a hidden panel.
    /// </summary>
    public void ShowDeadscreen (int xpEarned, int metalEarned, double survivalTime) {
        deadScreen.SetActive(true);
        xpEarnings.SetActive(xpEarned > 0);
        metalEarnings.SetActive(metalEarned > 0);
        xpEarnings.GetComponentInChildren<TMP_Text>(true).text = xpEarned.ToString();
        metalEarnings.GetComponentInChildren<TMP_Text>(true).text = metalEarned.ToString();

        survivalTimeTxt.text = SceneData.SecondsToText(survivalTime);
        mostTimeTxt.text = SceneData.SecondsToText(DBmanager.MostTime);
    }
}
