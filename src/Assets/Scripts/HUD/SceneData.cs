/*
 * Static registry that scene components fill in at startup, giving other scripts direct access to
 * the local player, HUD holder, minigame manager and boost events.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public static class SceneData
{
    public static GameObject localPlayer;
    public static SceneDataHolder holder;
    public static MinigameManager minigameManager;
    public static UnityEvent OnBoostDown = new UnityEvent();
    public static UnityEvent OnBoostUp = new UnityEvent();

    public static void SetTimerTxt(double seconds) {
        holder.timerTxt.text = SecondsToText(seconds);
    }

    /// <summary>
    /// Minutes are floored and seconds truncated then zero-padded, so 125.7 seconds gives 2:05.
    /// </summary>
    public static string SecondsToText(double seconds) {
        int secs = (int)(seconds % 60);
        return Mathf.FloorToInt((float)(seconds / 60)).ToString() + ":" + secs.ToString("00");
    }
}
