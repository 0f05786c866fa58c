/*
 * Drives the main menu's profile display. On Start it sends the player to scene 0 unless DBmanager
 * reports a login; otherwise it writes the username once and copies every DBmanager stat into the
 * assigned labels and sliders. Other code calls the static Refresh after changing DBmanager values
 * so the labels catch up. Refresh does nothing until Start has stored the instance. Update polls
 * Application.internetReachability on a timer and shows or hides the network error popup to match.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
	static GameManager _instance;
    public TMP_Text[] usernameTxts;
    public TMP_Text[] coinsTxt;
    public TMP_Text[] gemsTxt;
    public TMP_Text metalTxt;
    public TMP_Text[] trophiesTxts, mostTimeTxts;
    public TMP_Text doubleKillsTxt, tripleKillsTxt, quadKillsTxt, pentaKillsTxt;

    public TMP_Text[] levelTxts;
    public Slider[] levelSliders;

    public TMP_Text[] levelProgressTxts;
    [Header("Profile")]
    public GameObject profilePopup;

    void Start()
    {
        _instance = this;
        if(!DBmanager.LoggedIn)
		{
            // Without a login there is no data to show, so the scene is swapped and the rest of
            // Start is skipped.
            SceneManager.LoadScene(0);
            return;
		}
        foreach(TMP_Text t in usernameTxts)
        {
            t.text = DBmanager.username;
        }
        RefreshData();
	}

    public static GameManager instance{get{return _instance;}}

    public GameObject networkErrorPopup;
    public float NetworkCheckInterval = 3;
    float networkCheckTimer = 0;
    void Update()
    {
        networkCheckTimer += Time.deltaTime;
        // The timer goes back to 0 only after a check, so with the default interval of 3 the popup
        // is updated about every 3 seconds of frame time.
        if(networkCheckTimer > NetworkCheckInterval)
		{
            Debug.Log(Application.internetReachability);
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                networkErrorPopup.SetActive(true);
            }
            else
            {
                networkErrorPopup.SetActive(false);
            }
            networkCheckTimer = 0;
		}
    }


    public static void Refresh()
    {
        if(_instance != null)
        {
            _instance.RefreshData();
        }
	}
    void RefreshData()
    {
        foreach (TMP_Text t in coinsTxt)
        {
            t.text = DBmanager.Coins.ToString();
        }
        foreach (TMP_Text t in gemsTxt)
        {
            t.text = DBmanager.Gems.ToString();
        }
        metalTxt.text = DBmanager.Metal.ToString();
        foreach (TMP_Text t in trophiesTxts)
        {
            t.text = DBmanager.Trophies.ToString();
        }
        foreach (TMP_Text t in mostTimeTxts)
        {
            t.text = SceneData.SecondsToText(DBmanager.MostTime);
        }
        doubleKillsTxt.text = DBmanager.DoubleKills.ToString();
        tripleKillsTxt.text = DBmanager.TripleKills.ToString();
        quadKillsTxt.text = DBmanager.QuadKills.ToString();
        pentaKillsTxt.text = DBmanager.PentaKills.ToString();

        foreach(TMP_Text t in levelTxts)
        {
            // Level is fractional and the label rounds it up: 4.25 shows as 5, while exactly 4.0
            // shows as 4.
            t.text = Mathf.CeilToInt(DBmanager.Level).ToString();
        }

        // The fractional part is the progress within the current level, so 4.25 gives 0.25.
        var SliderProgress = DBmanager.Level - Mathf.FloorToInt(DBmanager.Level);
        Debug.Log("Level : " + DBmanager.Level);
        foreach(Slider s in levelSliders)
        {
            // Progress below 0.1 is drawn as 0.1, so a level fraction of 0 still shows a small
            // fill.
            s.value = Mathf.Clamp(SliderProgress, 0.1f, 1f);
		}

        foreach(TMP_Text t in levelProgressTxts)
        {
            t.text = $"{DBmanager.Xp}/{DBmanager.XpForNextLevel()}";
        }

	}

    public async void LoadMinigame()
    {
        LoadingScreen.instance.LoadLevel("Minigame");
	}
    public void LoadRanked()
    {
        LoadingScreen.instance.LoadLevel("MinigameMatchmaking");
	}
}
