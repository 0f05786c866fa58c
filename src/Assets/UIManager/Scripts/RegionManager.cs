/*
 * Measures the ping to each listed server and picks a region, either the lowest-ping server
 * automatically or one the player fixes, which is saved under "regionOverride" in PlayerPrefs.
 * Start applies a saved override, starts the ping coroutine, draws the selection and wires each
 * server button and the auto button. The coroutine pings the servers one at a time, colours their
 * labels and updates the static selectedServer. It then waits two seconds and starts itself again,
 * so it repeats while this object runs. UpdateSelectedRegion redraws the buttons and labels from
 * PlayerPrefs and selectedServer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RegionManager : MonoBehaviour
{
    public static RegionManager instance;

    [SerializeField]
    public List<RegionServerData> servers = new List<RegionServerData>();

    [SerializeField]
    public static RegionServerData selectedServer;
    public Button btn_auto;
    public TMP_Text[] selectedServerTxts;

    void Start()
    {
        if (PlayerPrefs.HasKey("regionOverride")) SetRegionOverride(PlayerPrefs.GetString("regionOverride"));
        UpdateServerData();
        UpdateSelectedRegion();

        foreach (var server in servers)
        {
            // Each foreach iteration captures its own server, so every button passes its own name.
            server.btn_select.onClick.AddListener(() =>
            {
                SetRegionOverride(server.name);
            });
        }
        btn_auto.onClick.AddListener(() =>
        {
            SetRegionOverride("");
        });
    }

    public void UpdateServerData()
    {
        StartCoroutine(updatePing());
    }

    private IEnumerator updatePing()
    {
        for (int i = 0; i < servers.Count; i++)
        {
            var secs = new WaitForSeconds(0.05f);

            Ping ping = new Ping(servers[i].ip);
            while (!ping.isDone)
            {
                // The ping is polled every 0.05 seconds until it completes.
                yield return secs;
            }

            servers[i].ping = ping.time;
            foreach (var pingTxt in servers[i].pingTxts)
            {
                pingTxt.text = ping.time.ToString() + " ms";
                // A negative time is treated as no answer and shown red. Otherwise the label is
                // green below 90 ms, yellow from 90 to 139 ms and red from 140 ms up.
                pingTxt.color = ping.time < 0 ? Color.red : ping.time < 90 ? Color.green :
                    ping.time < 140 ? Color.yellow : Color.red;
            }

            // The first server pinged fills an empty selection whatever its ping and whether or
            // not an override is set.
            if (selectedServer == null)
            {
                selectedServer = servers[i];
            }
            else
            {
                // An automatic switch needs no override and a server that answered, and it happens
                // when the current choice did not answer or is slower. For example, current 120 ms
                // and this 80 ms switches; current -1 and this 200 ms also switches.
                if (!PlayerPrefs.HasKey("regionOverride") && ping.time >= 0 && (selectedServer.ping < 0 || selectedServer.ping > ping.time))
                {
                    selectedServer = servers[i];
                }
            }
        }

        yield return new WaitForSeconds(2);
        // A fresh coroutine starts each round. The redraw after it shows the round's automatic
        // pick.
        StartCoroutine(updatePing());
        UpdateSelectedRegion();
    }

    public void SetRegionOverride(string region)
    {
        Debug.Log("Setting region override to " + region);

        foreach (RegionServerData server in servers)
        {
            // A matching name saves the override and selects that server. A name that matches no
            // server clears the override and leaves selectedServer for the next ping round to
            // replace.
            if(server.name == region)
            {
                // selected server.
                PlayerPrefs.SetString("regionOverride", region);
                PlayerPrefs.Save();

                selectedServer = server;
                UpdateSelectedRegion();

                return;
            }
        }

        //auto server applicable
        PlayerPrefs.DeleteKey("regionOverride");
        PlayerPrefs.Save();
        UpdateSelectedRegion();
    }

    private void UpdateSelectedRegion()
    {
        // The auto button is usable only while an override is saved.
        btn_auto.interactable = PlayerPrefs.HasKey("regionOverride");

        foreach (var server in servers)
        {
            // With an override, only that server's button is disabled; in auto mode every button
            // is enabled.
            server.btn_select.interactable = PlayerPrefs.HasKey("regionOverride") ? 
                server.name != PlayerPrefs.GetString("regionOverride") : true;
        }

        foreach (var txt in selectedServerTxts)
        {
            // Shows the override's name, or "Auto - " with the selected server's name, or "/" when
            // nothing is selected yet.
            txt.text = PlayerPrefs.HasKey("regionOverride") ? PlayerPrefs.GetString("regionOverride") : "Auto - " +
                (selectedServer == null ? "/" : selectedServer.name);
        }
    }
}

/// <summary>
/// Settings for one server: name is both its label and the override key, ip is pinged, and ping
/// holds the last result in ms (negative when there was no answer).
/// </summary>
[System.Serializable]
public class RegionServerData
{
    public string name;

    public string ip;
    public int ping;

    public TMP_Text[] pingTxts;
    public Button btn_select;
}
