/*
 * Holds the signed-in player's profile as static state (xp and level, currencies, trophies, kill
 * records, exp-pass claims, skins, buildings, inventory) and keeps it in step with PHP endpoints
 * under phpRoot. Each write posts a form whose "name" field is the current username and treats a
 * response body of exactly "0" as success; a justOffline flag changes only the local copy. Most
 * writes then call GameManager.Refresh and fire OnStateChanged so listening UI can redraw.
 * Buildings and inventory are edited locally and then uploaded whole as JSON, while comma lists
 * and JSON from the server are loaded through the methods that take raw strings. GetNetworkTime
 * supplies UTC timestamps for building collection and falls back to NTP when the server time is
 * unusable.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Every member is static, so the profile is shared process-wide and does not depend on any
/// instance of this component.
/// </summary>
public class DBmanager : MonoBehaviour
{
    /// <summary>
    /// phpRoot is the URL prefix under which the php files of our database middleware are stored
    /// </summary>
    public static string phpRoot = "http://gameserver.example/upf/";
    /// <summary>
    /// A null value means logged out, as LoggedIn shows; every request sends this as its "name"
    /// field.
    /// </summary>
    public static string username = null;

    private static int doubleKills = 0;
    private static int tripleKills = 0;
    private static int quadKills = 0;


    /// <summary>
    /// These are read-only views of the cached values; changes go through the Set methods so that
    /// the server and listeners stay in step.
    /// </summary>
    public static int Xp { get { return xp; } }
    public static int Coins { get { return coins; } }
    public static int Gems { get { return gems; } }
    public static int Metal { get { return metal; } }
    public static int Trophies { get { return trophies; } }
    public static int MostTime { get { return mostTime; } }
    public static int DoubleKills { get { return doubleKills; } }
    public static int TripleKills { get { return tripleKills; } }
    public static int QuadKills { get { return quadKills; } }
    public static int PentaKills { get { return pentaKills; } }
    public static float Level { get { return level; } }

    /// <summary>
    /// Kept as a float so that SetXp can hold it just below a whole number; LevelInt rounds it up.
    /// </summary>
    private static float level = 0;
    private static int xp = 0;
    private static int coins = 0;
    private static int gems = 0;
    private static int metal = 0;
    private static int trophies = 0;
    private static int mostTime = 0;
    private static int pentaKills = 0;
    private static List<int> expPassCollected = new List<int>();

    /// <summary>
    /// Rounds up, so a level of 1.58 reads as 2 and a level of 1.9 also reads as 2.
    /// </summary>
    public static int LevelInt { get { return Mathf.CeilToInt(level); } }
    public static List<int> ExpPassCollected { get { return expPassCollected; } }
    private static List<InventoryEntry> inventory;
    public static List<InventoryEntry> Inventory { get { return inventory; } }

    private static List<string> skinsPurchased = new List<string>();
    public static List<string> SkinsPurchased { get { return skinsPurchased; } }
    public static List<BuildingState> buildingStates = new List<BuildingState>();
    /// <summary>
    /// Listeners such as ExpPass subscribe here; it fires after local state changes, whether or not
    /// the server accepted them.
    /// </summary>
    public static UnityEvent OnStateChanged = new UnityEvent();


    public static bool LoggedIn { get { return username != null; } }

    public static void LogOut()
    {
        username = null;
    }

    /// <summary>
    /// The server's get_time.php is tried first; its body must parse as a positive Unix-seconds
    /// integer. The loop yields instead of blocking the thread until the request completes.
    /// </summary>
    public static async Task<DateTime> GetNetworkTime()
    {
        int unixTime = 0;
        using (UnityWebRequest www = UnityWebRequest.Get(phpRoot + "get_time.php"))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            try
            {
                // A parse failure leaves unixTime at 0, which sends control to the NTP path below.
                unixTime = int.Parse(www.downloadHandler.text);
            }
            catch {
                Debug.Log("Invalid response from server : " + www.downloadHandler.text);
            }
        }

        // Zero and negative values count as unusable, so a "0" or error body also falls through to
        // NTP.
        if( unixTime > 0 )
        {
            DateTime dateTime = DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
            return dateTime;
        }

        // Don't worry, this runs only if our server is down
        const string NtpServer = "time.windows.com";
        // NTP message size - 16 bytes of the digest (RFC 2030)
        byte[] ntpData = new byte[48];

        //Setting the Leap Indicator, Version Number and Mode values
        ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

        // Only the first resolved address is used; the socket below is IPv4, so that address must
        // be an IPv4 address.
        var addresses = Dns.GetHostEntry(NtpServer).AddressList;

        //The UDP port number assigned to NTP is 123
        var ipEndPoint = new IPEndPoint(addresses[0], 123);
        //NTP uses UDP

        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            // Connect on a UDP socket only fixes the default peer for Send and Receive; no
            // handshake takes place.
            socket.Connect(ipEndPoint);
            //Stops code hang if NTP is blocked
            socket.ReceiveTimeout = 3000;

            // The same 48-byte buffer is reused for the reply, so the offsets below read the
            // server's answer. Receive throws a SocketException if nothing arrives within the 3000
            // ms timeout, and that exception leaves this method.
            socket.Send(ntpData);
            socket.Receive(ntpData);
            socket.Close();
        }

        //Offset to get to the "Transmit Timestamp" field (time at which the reply 
        //departed the server for the client, in 64-bit timestamp format."
        const byte serverReplyTime = 40;

        //Get the seconds part
        ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

        //Get the seconds fraction
        ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

        //Convert From big-endian to little-endian
        intPart = SwapEndianness(intPart);
        fractPart = SwapEndianness(fractPart);

        // The fraction field counts 1/2^32 of a second, so a fraction of 0x80000000 adds 500 ms;
        // seconds 3,900,000,000 with that fraction give 3,900,000,000,500 ms since 1900-01-01 UTC.
        var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

        //**UTC** time
        var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

        return networkDateTime;
    }

    /// <summary>
    /// Only the low 32 bits are used: 0x11223344 becomes 0x44332211. The parameter is a ulong so
    /// that the masks and shifts stay within 64 bits.
    /// </summary>
    static uint SwapEndianness(ulong x)
    {
        return (uint)(((x & 0x000000ff) << 24) +
                       ((x & 0x0000ff00) << 8) +
                       ((x & 0x00ff0000) >> 8) +
                       ((x & 0xff000000) >> 24));
    }


    /// <summary>
    /// The justOffline path sets the local value without a request, but unlike the other setters it
    /// still recomputes the level, refreshes and raises the event.
    /// </summary>
    public static async Task SetXp(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("xp", newValue);
        
        if (justOffline)
        {
            xp = newValue;
        } else
        {
            using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_xp.php", form))
            {
                var operation = www.SendWebRequest();
                while (!operation.isDone)
                    await Task.Yield();

                // When the server rejects the value, xp keeps its old value, but the level below
                // is still recomputed from it.
                if (www.downloadHandler.text == "0")   // Success
                {
                    xp = newValue;
                }
                else
                {
                    Debug.Log("Response : " + www.downloadHandler.text);
                    Debug.LogWarning("Failed to set xp to " + newValue);
                }
            }
        }

        //Get Level
        level = Mathf.Sqrt(Mathf.Clamp(xp, 100, float.PositiveInfinity) / 100);
        // Level is sqrt(max(xp,100)/100): xp 250 gives 1.58 (LevelInt 2). When this lands on a
        // whole number, e.g. xp 400 gives 2.0, it drops to 1.9 so that LevelInt stays 2 rather
        // than rising to the next level. Xp below 100 is clamped, so level is never less than 0.9.
        if (level == LevelInt) level -= 0.1f;

        Debug.Log("Level : " + (xp/100f) + " : " + level + " : " + LevelInt);

        GameManager.Refresh();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Squares the rounded-up level: level 1.58 gives 2*2*100 = 400 xp.
    /// </summary>
    public static int XpForNextLevel()
    {
        var next_level = Mathf.CeilToInt(level);
        return next_level * next_level * 100;
    }

    /// <summary>
    /// The justOffline path returns early, so neither GameManager.Refresh nor OnStateChanged runs
    /// for it.
    /// </summary>
    public static async Task SetCoins(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("coins", newValue);
        
        if (justOffline)
        {
            coins = newValue;
            return;
        }

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_coins.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            // The local value changes only after the server confirms; on failure it stays as
            // before, but refresh and the event still run.
            if (www.downloadHandler.text == "0")   // Success
            {
                coins = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set coins to " + newValue);
            }
        }

        GameManager.Refresh();
        OnStateChanged.Invoke();
    }

    public static async Task SetGems(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("gems", newValue);

        if (justOffline)
        {
            gems = newValue;
            return;
        }

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_gems.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                gems = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set gems to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    /// <summary>
    /// Follows the same confirm-then-store pattern as SetCoins; callers cannot await it, so the
    /// local metal value changes some frames after the call returns.
    /// </summary>
    public static async void SetMetal(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("metal", newValue);

        if(justOffline)
        {
            metal = newValue;
            return;
        }

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_metal.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                metal = newValue;
                Debug.Log("Metal updated on " + username);
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set metal to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    public static async void SetTrophies(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("trophies", newValue);

        if(justOffline)
        {
            trophies = newValue;
            return;
        }

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_trophies.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                trophies = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set trophies to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    
    /// <summary>
    /// Unlike the currency setters, this sets the value before sending and restores oldValue if the
    /// server does not answer "0". The kill-count setters below follow the same pattern.
    /// </summary>
    public static async void SetMostTime(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("mostTime", newValue);
        int oldValue = mostTime;
        mostTime = newValue;

        if (justOffline) return;

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_mostTime.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                mostTime = oldValue;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set most time to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// The count goes in a field named "value"; the endpoint alone tells which kill count is meant.
    /// </summary>
    public static async void SetDoubleKills(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("value", newValue);
        var oldValue = doubleKills;
        doubleKills = newValue;

        if (justOffline) return;

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_double_kills.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                doubleKills = oldValue;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set double kills to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    
    public static async void SetTripleKills(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("value", newValue);
        var oldValue = tripleKills;
        tripleKills = newValue;

        if (justOffline) return;

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_triple_kills.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                tripleKills = oldValue;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set triple kills to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    
    public static async void SetQuadKills(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("value", newValue);
        var oldValue = quadKills;
        quadKills = newValue;
        
        if (justOffline) return;

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_quad_kills.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                quadKills = oldValue;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set quad kills to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }
    
    public static async void SetPentaKills(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("value", newValue);
        var oldValue = pentaKills;
        pentaKills = newValue;
        if (justOffline) return;


        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_penta_kills.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                pentaKills = oldValue;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set penta kills to " + newValue);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }




    /// <summary>
    /// Entries that fail to parse are skipped: "10,20,,x" gives [10, 20]. The list is replaced only
    /// after Split succeeds, so a null rawData throws there, is swallowed by the outer catch, and
    /// leaves the previous list and listeners untouched.
    /// </summary>
    public static void SetExpPassCollected(string rawData, bool justOffline = false)
    {
        try
        {
            var str_levels = rawData.Split(',');
            expPassCollected = new List<int>();
            foreach(var str_level in str_levels)
            {
                try
                {
                    int level = int.Parse(str_level);
                    expPassCollected.Add(level);
                } catch
                {
                    continue;
                }
            }

            GameManager.Refresh();
            OnStateChanged.Invoke();

        } catch { }
    }

    /// <summary>
    /// The list is replaced, not merged. An empty string yields one empty entry, which
    /// UpdatePurchasedSkins drops when it serializes.
    /// </summary>
    public static void SetPurchasedSkins(string data)
    {
        skinsPurchased = new List<string>();
        foreach (var skin in data.Split(','))
            skinsPurchased.Add(skin);
    }

    /// <summary>
    /// The affordability check uses the local metal value. SetMetal is not awaited, so AddSkin adds
    /// and uploads the skin straight away, and the metal deduction takes effect locally only once
    /// the server confirms it.
    /// </summary>
    public static void PurchaseSkin(SkinShopItemData data)
    {
        if (metal < data.price) return;
        SetMetal(metal - data.price);
        AddSkin(data);
    }

    public static void AddSkin(SkinShopItemData data)
    {
        skinsPurchased.Add(data.name);
        UpdatePurchasedSkins();
    }

    /// <summary>
    /// Joins non-empty names with commas and trims the trailing comma: ["", "a", "b"] becomes
    /// "a,b". The whole list is sent each time, and the local list is kept whatever the response.
    /// </summary>
    public static async void UpdatePurchasedSkins()
    {
        var output = "";
        foreach (var item in skinsPurchased)
            if(item.Length > 0)
                output += item + ",";

        if (output.Length > 0) output = output.Substring(0, output.Length - 1);

        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("skins", output);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_skins_purchased.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                Debug.Log("Success updating PurchasedSkins");
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set PurchasedSkins to " + output);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }


    /// <summary>
    /// The level is appended before the request and is kept locally even if the server rejects it;
    /// the full list is then sent comma-joined, e.g. [10, 20] plus 30 gives "10,20,30".
    /// </summary>
    public static async void AddCollectedExpPass(int newPassLevel)
    {
        expPassCollected.Add(newPassLevel);
        string output = "";
        for(int i=0;i < expPassCollected.Count; i++)
        {
            output += expPassCollected[i].ToString();
            if(i < expPassCollected.Count - 1)
            {
                output += ",";
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("expPass", output);


        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_expPassCollected.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                Debug.Log("Success updating ExpPassCollected");
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set exp_pass_collected to " + output);
            }
        }
        GameManager.Refresh();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Replaces the whole list with the parsed JSON; a body that parses to null, such as "null",
    /// becomes an empty list. It returns true on every path that completes.
    /// </summary>
    public static bool GetBuildingStates(string rawData)
    {
        buildingStates = JsonConvert.DeserializeObject<List<BuildingState>>(rawData);

        Debug.Log("Updating buildings data, isNull: " + (buildingStates == null));
        if (buildingStates == null)
            buildingStates = new List<BuildingState>();

        OnStateChanged.Invoke();
        return true;
    }

    /// <summary>
    /// Ids must be unique: a building whose name is already present is refused. The new entry
    /// starts at level 0 at the origin with a local UtcNow timestamp, which is replaced by network
    /// time before the upload.
    /// </summary>
    public static async Task AddBuilding(BuildingData buildingData)
    {
        foreach (var building in buildingStates)
        {
            if (building.id == buildingData.buildingName)
            {
                Debug.LogError("Building already exists. Cannot add " + building.id);
                return;
            }
        }

        Debug.Log("adding new building " + buildingData.buildingName);
        var state = new BuildingState(buildingData.buildingName, 0, Vector3.zero, DateTime.UtcNow);
        buildingStates.Add(state);
        state.lastCollectedTimestamp = await GetNetworkTime();

        Debug.Log("Added new building " + buildingData.buildingName);

        await UpdateBuildingsToServer();

        OnStateChanged.Invoke();
        // The xp reward comes from the first level entry of the building data; SetXp is not
        // awaited, so the reward lands after this method returns.
        SetXp(xp + buildingData.levels[0].xpGain);
    }

    /// <summary>
    /// Only the first entry with a matching id changes. If no id matches, the unchanged list is
    /// still uploaded and the event still fires.
    /// </summary>
    public static async Task UpgradeBuilding(string id, int newLevel)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].level = newLevel;
                Debug.Log("Upgrading " + id + " to " + newLevel);
                break;
            }
        }

        await UpdateBuildingsToServer();

        OnStateChanged.Invoke();
    }

    /// <summary>
    /// The network time fetch can fall back to NTP, so this can block for up to the socket timeout
    /// before the upload.
    /// </summary>
    public static async Task CollectBuilding(string id)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].lastCollectedTimestamp = await GetNetworkTime();
                Debug.Log("Setting " + id + " last collected to " + buildingStates[i].lastCollectedTimestamp.ToString());
                break;
            }
        }

        await UpdateBuildingsToServer();

        OnStateChanged.Invoke();
    }

    /// <summary>
    /// There is no break here, so every entry with this id moves, not only the first.
    /// </summary>
    public static async Task RelocateBuilding(string id, Vector3 newPosition)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].position = newPosition;
                Debug.Log("Relocating " + id + " to " + newPosition);
            }
        }

        Debug.Log("Going to update to server" + JsonConvert.SerializeObject(buildingStates));

        await UpdateBuildingsToServer();

        OnStateChanged.Invoke();
    }





    /// <summary>
    /// Sends the whole list as JSON and overwrites the server copy. A rejection is only logged:
    /// local state is not rolled back, and callers raise OnStateChanged themselves.
    /// </summary>
    public static async Task UpdateBuildingsToServer()
    {
        var buildingsJson = JsonConvert.SerializeObject(buildingStates);
        Debug.Log(buildingsJson);

        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("buildings", buildingsJson);

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_buildings.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set buildings to " + buildingsJson);
            }
        }
    }




    /// <summary>
    /// The same null-to-empty rule as GetBuildingStates applies, and it always returns true; no
    /// event is fired here.
    /// </summary>
    public static bool GetInventoryFromServer(string rawJson)
    {
        inventory = JsonConvert.DeserializeObject<List<InventoryEntry>>(rawJson);
        if (inventory == null)
        {
            Debug.Log("Failed to set inventory, server said : " + rawJson);
            inventory = new List<InventoryEntry>();
        }
        return true;
    }

    /// <summary>
    /// Entries are keyed by item name: a match has its count raised by one, otherwise a new entry
    /// with count 1 is appended. The list is created on first use if the server never sent one.
    /// </summary>
    public static async void AddInventoryItem(InventoryItem item)
    {
        bool added = false;
        if (inventory == null)
            inventory = new List<InventoryEntry>();

        foreach (var inventoryItem in inventory)
            if (inventoryItem.Item == item.itemName)
            {
                inventoryItem.Count++;
                added = true;
                break;
            }

        if (!added)
            inventory.Add(new InventoryEntry(item.itemName, 1));

        await UpdateInventoryToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// The list is rebuilt so that every entry for the item loses one unit and an entry at count 1
    /// is dropped: [{A,3},{B,1}] minus B becomes [{A,3}]. Matching entries above 1 are replaced
    /// with new objects rather than edited in place.
    /// </summary>
    public static async void RemoveInventoryItem(string item)
    {
        var oldInventory = inventory;
        inventory = new List<InventoryEntry>();
        foreach( var entry in oldInventory)
            if (entry.Item != item)
                inventory.Add(entry);
            else if (entry.Count > 1)
                inventory.Add(new InventoryEntry(entry.Item, entry.Count - 1));

        // Equal totals before and after mean nothing matched; the list is still uploaded.
        if (inventory.Sum(e => e.Count) == oldInventory.Sum(e => e.Count))
            Debug.LogError("No item was removed from inventory");

        await UpdateInventoryToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Sends the whole inventory as JSON; on rejection it only logs, so the local copy and the
    /// server copy can differ.
    /// </summary>
    public static async Task UpdateInventoryToServer()
    {
        var inventoryJson = JsonConvert.SerializeObject(inventory);
        Debug.Log(inventoryJson);

        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("inventory", inventoryJson);

        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_inventory.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set inventory to " + inventoryJson);
            }
        }
    }





    /// <summary>
    /// The item leaves the local inventory only when the trade is accepted; RemoveInventoryItem
    /// then uploads the reduced inventory itself. OnStateChanged fires on both outcomes.
    /// </summary>
    public static async Task SellItem(string item, int coins_amount, int gems_amount, int metals_amount, int oxygen_amount)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("item", item);
        form.AddField("coins", coins_amount);
        form.AddField("gems", gems_amount);
        form.AddField("metals", metals_amount);
        form.AddField("oxygen", oxygen_amount);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "add_trade.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")   // Success
            {
                RemoveInventoryItem(item);
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to add trade entry");
            }
        }
        OnStateChanged.Invoke();
    }



    /// <summary>
    /// Posts an empty form. The body is split on "&lt;td&gt;" markers, and each non-empty piece
    /// must be one JSON object. Any failure stops parsing but keeps the rows read so far, so a
    /// partial or empty list can come back.
    /// </summary>
    public static async Task<List<LeaderboardUserData>> GetLeaderboard()
    {
        WWWForm form = new WWWForm();

        List<LeaderboardUserData> leaderboard = new List<LeaderboardUserData>();
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "get_leaderboard.php", form))
        {
            var operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            try
            {
                var row = www.downloadHandler.text.Split(new string[] { "<td>" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var text in row)
                {
                    leaderboard.Add(JsonConvert.DeserializeObject<LeaderboardUserData>(text));
                }
            }
            catch {
                Debug.Log("Failed fetching Leaderboard");
                Debug.Log("Response : " + www.downloadHandler.text);
            }
        }

        return leaderboard;
    }

}

/// <summary>
/// Filled by JSON deserialization, which matches these field names to the keys of each leaderboard
/// row.
/// </summary>
public class LeaderboardUserData
{
    public string username;
    public int trophies;
    public int position;
}
