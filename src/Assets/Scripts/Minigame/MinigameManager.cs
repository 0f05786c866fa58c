/*
 * Runs the minigame arena: it registers itself as the shared manager, keeps the server stocked
 * with moon and star pickups, kills ships that leave the circular map, and handles respawning and
 * returning to base. Pickups move between active lists and pools: spawning takes from a pool or
 * instantiates and network-spawns a new object, and DeactivatePickupItem, called from PickupItem,
 * returns an item to its pool. The metal counter follows DBmanager through its state-changed
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;

public class MinigameManager : NetworkBehaviour {
    public static MinigameManager instance;
    public bool isRanked;
    public bool RankedGameStarted;
    public GameObject waitingScreen;

    public float mapRadius;
    public int maxMoons;
    public int maxStars = 100;
    public Transform pickupItemsParent;

    public GameObject moon;
    public GameObject star;

    public GameObject loadingScreen;

    [Header("Materials")]
    public TMP_Text metalTxt;

    /// <summary>
    /// Active lists count what is on the map; HandlePickupSpawn tops them up to maxMoons and
    /// maxStars.
    /// </summary>
    List<PickupItem> ActiveMoons = new List<PickupItem>();
    List<PickupItem> ActiveStars = new List<PickupItem>();

    // object pool
    List<PickupItem> MoonPool = new List<PickupItem>();
    List<PickupItem> StarsPool = new List<PickupItem>();

    void Awake () {
        SceneData.minigameManager = this;
        instance = this;
        // Subscribing to a static event means OnDestroy must remove this listener, or it would
        // keep running after this object is destroyed.
        DBmanager.OnStateChanged.AddListener(UpdateMaterialValues);
        UpdateMaterialValues();
    }

    void OnDestroy () {
        DBmanager.OnStateChanged.RemoveListener(UpdateMaterialValues);
    }

    void Update () {

        if (isRanked) {
            // Runs on every instance before the server check, so each client shows the waiting
            // screen until at least two ships exist.
            RankedGameStarted = FindObjectsOfType<SpaceshipController>().Length >= 2;
            waitingScreen.SetActive(!RankedGameStarted);
        }

        if (!isServer) {
            return;
        }

        HandlePickupSpawn();
        KillOutOfBoundsPlayers();

    }

    void KillOutOfBoundsPlayers () {
        SpaceshipController[] players = FindObjectsOfType<SpaceshipController>();

        foreach (var player in players) {
            if (Vector3.Distance(player.transform.position, Vector3.zero) > mapRadius) {
                player.Die("Playzone");
            }
        }
    }

    void HandlePickupSpawn () {
        // spawn moons and stars
        int moonsToSpawn = maxMoons - ActiveMoons.Count;
        // The count goes negative when leftover stars push ActiveStars above maxStars; then no
        // stars spawn until enough are collected.
        int starsToSpawn = maxStars - ActiveStars.Count;
        if (moonsToSpawn > 0) {
            SpawnMoons(moonsToSpawn);
        }
        if (starsToSpawn > 0) {
            SpawnStars(starsToSpawn);
        }
    }

    /// <summary>
    /// Scatters stars within 10 units of a position; they join ActiveStars, so they count toward
    /// the maxStars cap.
    /// </summary>
    public void SpawnLeftoverPickups (Vector3 position, int amount) {
        SpawnStars(amount, position);
    }

    void SpawnStars (int amount, Vector3? focusedPosition = null) {
        for (int i = 0; i < amount; i++) {

            Vector3 p = focusedPosition == null ? getRandomPositionOnMap() : getRandomPointInCircle(focusedPosition.Value, 10f);

            // Reused items are taken from the front of the pool and repositioned, which also
            // reactivates them on the server and on clients.
            if (StarsPool.Count > 0) {
                // use object pool
                PickupItem pickup = StarsPool[0];
                pickup.Reposition(p);
                ActiveStars.Add(pickup);
                StarsPool.RemoveAt(0);

            } else {
                // NetworkServer.Spawn comes before Reposition so the reposition RPC targets an
                // object that clients already know.
                GameObject star_obj = Instantiate(star, pickupItemsParent);
                NetworkServer.Spawn(star_obj);
                star_obj.GetComponent<PickupItem>().Reposition(p);
                ActiveStars.Add(star_obj.GetComponent<PickupItem>());
            }
        }
    }

    void SpawnMoons (int amount) {
        for (int i = 0; i < amount; i++) {
            if (MoonPool.Count > 0) {
                // use object pool
                PickupItem pickup = MoonPool[0];
                pickup.Reposition(getRandomPositionOnMap());
                ActiveMoons.Add(pickup);
                MoonPool.RemoveAt(0);

            } else {
                GameObject moon_obj = Instantiate(moon, pickupItemsParent);
                NetworkServer.Spawn(moon_obj);
                moon_obj.GetComponent<PickupItem>().Reposition(getRandomPositionOnMap());
                ActiveMoons.Add(moon_obj.GetComponent<PickupItem>());
            }

        }
    }

    public void DeactivatePickupItem (PickupItem item) {
        if (item.type == PickupItem.PickupType.Moon) {
            ActiveMoons.Remove(item);
            MoonPool.Add(item);
        } else if (item.type == PickupItem.PickupType.Star) {
            ActiveStars.Remove(item);
            StarsPool.Add(item);
        }
    }

    public void SetRespawn (GameObject player) {
        StartCoroutine(setRespawn(player));
    }

    /// <summary>
    /// restart only the client sided stuff, can only be done locally because NetworkClient.localPlayer refers to the player of new scene
    /// </summary>
    public void Restart () {
        // Only a dead local player may respawn; otherwise an error is logged and nothing changes.
        if (SceneData.localPlayer.GetComponent<SpaceshipController>().dead) {
            SetRespawn(SceneData.localPlayer);
        } else {
            Debug.LogError("You aren't dead, you can't restart unless you are dead.");
        }
    }

    IEnumerator setRespawn (GameObject player) {
        // Picks a random registered start position; Random.Range with ints excludes the upper
        // bound, so every index is valid.
        Vector3 pos = NetworkManager.startPositions[Random.Range(0, NetworkManager.startPositions.Count)].position;

        player.GetComponent<SpaceshipController>().Respawn(pos);

        yield return new WaitForSeconds(1f);
    }

    Vector3 getRandomPositionOnMap () {
        return getRandomPointInCircle(Vector3.zero, mapRadius);
    }


    Vector3 getRandomPointInCircle (Vector3 center, float radius) {
        // random point in circle algorithm
        float r = radius * Mathf.Sqrt(Random.Range(0f, 1f));
        float theta = Random.Range(0f, 1f) * 2 * Mathf.PI;
        float x = center.x + r * Mathf.Cos(theta);
        float y = center.y + r * Mathf.Sin(theta);

        // z is always zero because the map lies in the XY plane.
        return new Vector3(x, y);
    }

    private void OnDrawGizmos () {
        Gizmos.DrawWireSphere(transform.position, mapRadius);
    }

    public async void BackToBase () {
        LoadingScreen.instance.LoadLevel("GameScene");
        NetworkManager.singleton.StopClient();
    }

    public void GainMetals (int amount) {
        DBmanager.SetMetal(DBmanager.Metal + amount, false);
    }

    public void UpdateMaterialValues () {
        metalTxt.text = DBmanager.Metal.ToString();
    }
}
