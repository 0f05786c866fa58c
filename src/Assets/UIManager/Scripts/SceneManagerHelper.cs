/*
 * Button-facing helpers that quit the application or pass a scene name to LoadingScreen's instance
 * to load.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SceneManagerHelper : MonoBehaviour
{
    public void CloseGame()
    {
        Application.Quit();
    }

    public void LoadLevel(string sceneName)
    {
        LoadingScreen.instance.LoadLevel(sceneName);
    }
}
