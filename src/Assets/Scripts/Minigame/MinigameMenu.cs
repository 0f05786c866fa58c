/*
 * Menu buttons that load the Minigame scene directly or return to GameScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MinigameMenu : MonoBehaviour {
    public void OnPlay () {
        // start a game instantly

        SceneManager.LoadScene("Minigame");

    }

    public void OnBack () {
        SceneManager.LoadScene("GameScene");
    }
}
