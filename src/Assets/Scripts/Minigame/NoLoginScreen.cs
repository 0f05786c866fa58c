/*
 * Entry gate asking for a username: a stored non-empty name skips straight to sceneName, otherwise
 * the screen waits for input and saves it to PlayerPrefs before loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NoLoginScreen : MonoBehaviour
{
    public GameObject loadingScreen;
    public string sceneName;
    public InputField usernameInput;
    public Button goBtn;

    void Start () {
        if (!HasUsername()) {
            loadingScreen.SetActive(false);
        } else {
            SceneManager.LoadScene(sceneName);
        }

        // setup input
        goBtn.interactable = false;
        usernameInput.onValueChange.AddListener(OnInputChange);
        goBtn.onClick.AddListener(LetsGo);
    }

    void OnInputChange (string newVal) {
        // Go is enabled only for names of three or more characters.
        goBtn.interactable = usernameInput.text.Length > 2;
    }

    public void LetsGo () {
        // HasUsername reads this same key on later launches.
        PlayerPrefs.SetString("username", usernameInput.text);
        loadingScreen.SetActive(true);
        SceneManager.LoadScene(sceneName);
    }

    bool HasUsername () {
        if (!PlayerPrefs.HasKey("username")) {
            return false;
        }
        if (PlayerPrefs.GetString("username").Length < 1) {
            return false;
        }
        return true;
    }
}
