/*
 * Matchmaking screen that shows the elapsed waiting time every frame and, once per second, posts
 * the player's name and region to matchmake.php. A numeric reply above 5000 is taken as a server
 * port, stored in AutoConnect.serverPort, and the ranked scene is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class MatchMaker : MonoBehaviour {
    public TMP_Text timerTxt;
    public Button btn_cancel;

    float timer = 0;
    float t;
    float connectTimeout;
    bool loadedScene;

    void Start () {
        if (!DBmanager.LoggedIn) {
            SceneManager.LoadScene(0);
        }

        btn_cancel.onClick.AddListener(Cancel);
    }

    void OnClientConnected () {
        Debug.Log("Hey look someone connected!");
    }

    void Update () {
        timer += Time.deltaTime;
        timerTxt.text = SceneData.SecondsToText(timer);
        
        // loadedScene stops further polling once a port has been accepted.
        if (t < 1 || loadedScene) {
            t += Time.deltaTime;
            return;
        }

        t = 0;
        StartCoroutine(FetchMatchmake());
    }

    IEnumerator FetchMatchmake () {
        WWWForm form = new WWWForm();
        form.AddField("name", DBmanager.username);
        form.AddField("region", RegionManager.selectedServer.name);
        WWW req = new WWW(DBmanager.phpRoot + "matchmake.php", form);
        yield return req;

        Debug.Log(req.text);
        // A reply that is not an integer makes int.Parse throw and is ignored, so the next poll
        // simply tries again.
        try {
            int port = int.Parse(req.text);
            if (port > 5000) {
                Debug.Log("Got the port, Lets go!");
                AutoConnect.serverPort = port;
                loadedScene = true;
                LoadingScreen.instance.LoadLevel("MinigameRanked");
            }
        } catch {
            
        }
        req.Dispose();
    }

    void Cancel () {
        LoadingScreen.instance.LoadLevel("GameScene");
    }
}
