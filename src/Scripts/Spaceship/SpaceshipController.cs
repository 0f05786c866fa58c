/*
 * Runs one networked spaceship under Mirror, covering movement, steering, boosting, kills,
 * pickups, death and respawn. The owning client steers from a joystick and simulates its own ship
 * each fixed step. The server runs the same movement for every ship, keeps a time-keyed buffer of
 * each remote ship's states and checks the owner's reports against it. When a report strays too
 * far or lags too much, the server sends a correction that the owner blends in through the Detour
 * offsets instead of snapping, while other clients extrapolate from per-step position broadcasts.
 * Score, kills, scale and trail length live in SyncVars whose hooks update the label, sprite,
 * trail and UI on each client.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using EasyButtons;
using System;

public class SpaceshipController : NetworkBehaviour {
    public SpriteRenderer playerImg;
    public SkinsData skins;

    [SyncVar(hook = nameof(OnSkinChanged))]
    public string skinName;

    [SyncVar(hook = nameof(OnPnameChanged))]
    public string pname;

    [SyncVar(hook = nameof(OnScoresChanged))]
    public int Scores;
    [SyncVar(hook = nameof(OnKillsChanged))]
    public int Kills;

    [SyncVar(hook = nameof(OnTrailTimeChanged))]
    public float trailTime;
    [SyncVar] public int moonsCollected;
    
    [SyncVar] public bool dead;

    /// <summary>
    /// Seconds of trail added per kill and per moon; a metal pill adds half of this.
    /// </summary>
    public float trailIncrementRate = 0.5f;

    /// <summary>
    /// Forward distance per fixed step, written by the server: movingSpeed normally, twice that
    /// while a boost is active.
    /// </summary>
    [SyncVar] public float speed;

    /// <summary>
    /// Grows by 0.05 per kill and is spent by boosting; the transform scale and trail width ease
    /// toward it each step.
    /// </summary>
    [SyncVar(hook = nameof(OnScaleChanged))]
    public float scaleMultiplier = 1f;
    public Text pnameTxt;
    public Transform body;

    public TrailMgr trailMgr;

    public Joystick joystick;

    public Vector2 joyInput;

    public float movingSpeed = 0.1f;
    public float turningSmoothFactor = 0.1f;

    [SyncVar] public bool boosting;

    public bool showDebugHUD = false;

    public float distanceFromCenter = 0f;

    /// <summary>
    /// Server time at which the current life began; while still zero, the timer shows no elapsed
    /// time.
    /// </summary>
    [SyncVar] double startedTime;

    /// <summary>
    /// Last 100 ms bucket for which the owner sent a movement report, so at most one report goes
    /// out per bucket.
    /// </summary>
    int lastClientUpdateTime;
    /// <summary>
    /// Smoothing targets for ships this client does not own; RpcUpdatePosition sets them and
    /// FixedUpdate eases 10% toward them each step.
    /// </summary>
    Vector3 targetPosition;
    Quaternion targetRotation;

    #region ClientSidePrediction
    [Header("Client Prediction")]
    public SortedDictionary<int, StatePayload> serverStateBuffer = new SortedDictionary<int, StatePayload>();
    /// <summary>
    /// Offset subtracted from every received target position and every rubber-band correction.
    /// </summary>
    public Vector3 DetourError = new Vector3(0,0.2f,0);
    /// <summary>
    /// Remaining gap between the owner's simulated ship and the server's corrected state;
    /// FixedUpdate moves part of it into the body each step and keeps the rest.
    /// </summary>
    public Vector3 Detour = Vector3.zero;
    public Quaternion RotationDetour = Quaternion.identity;
    /// <summary>
    /// Base fraction of the Detour applied per step; larger gaps scale it up.
    /// </summary>
    public float DetourCorrectionFactor = 0.5f;
    /// <summary>
    /// Multiplier on the measured network delay before it is turned into steps of extrapolation.
    /// </summary>
    public float timeDelayErrorFix = 1;


    [Command]
    void CmdSetPname(string value){
        this.pname = value;
    }

    void OnPnameChanged(string oldName, string newName){
        this.pnameTxt.text = newName;
    }

    [Command]
    void CmdSetSkin(string newSkin){ this.skinName = newSkin; }

    void OnSkinChanged(string oldSkin, string newSkin){
        ChangeSkin(newSkin);
    }

    void ChangeSkin(string name){
        // Looks the sprite up by name in the assigned skins data; runs on every client through the
        // skinName hook.
        Sprite skin = SkinManagerHelper.getSkinSprite(name, skins);
        playerImg.sprite = skin;
    }

    void OnScoresChanged(int oldScores, int newScores){
        Debug.Log($"Add scores {newScores - oldScores}, (total: {newScores})");
    }

    void OnTrailTimeChanged(float oldValue, float newValue){
        trailMgr.trail.time = newValue;
    }

    /// <summary>
    /// Only the owner reacts; a host writes the SyncVar directly and a remote owner asks the server
    /// through a Command, since SyncVars are written on the server.
    /// </summary>
    void OnBoostDown(){
        if(isLocalPlayer){
            if(isServer)
                this.boosting = true;
            else
                CmdSetBoosting(true);
        }
    }

    void OnBoostUp(){
        if(isLocalPlayer){
            if(isServer)
                this.boosting = false;
            else
                CmdSetBoosting(false);
        }
    }

    void OnScaleChanged(float oldScale, float newScale){
        // The boost button shows only while scale is above 1, the only case in which the server
        // lets boosting raise speed.
        if(isLocalPlayer)
            SceneData.holder.boostBtn.gameObject.SetActive(newScale > 1);
    }

    [Command]
    void CmdSetBoosting(bool value){ this.boosting = value; }

    void ResetStats(){
        // Snapshot of stored XP and metal, so the dead screen can show what this life earned.
        startedXp = DBmanager.Xp;
        startedMetal = DBmanager.Metal;
    }

    private void Start() {
        this.scaleMultiplier = 1f;

        if(isLocalPlayer){

            ResetStats();

            if(joystick == null){
                joystick = FindObjectOfType<Joystick>();
            }

            FindObjectOfType<CameraFollower>().SetTarget(this.transform);

            string pname = PlayerPrefs.GetString("username");
            
            SceneData.localPlayer = this.gameObject;
            
            SceneData.OnBoostDown.AddListener(OnBoostDown);
            SceneData.OnBoostUp.AddListener(OnBoostUp);
            // If am the server, just set it
            if(isServer) {
                this.pname = pname;
            }
            else {
                CmdSetPname(pname);
            }

            // The equipped skin is sent only if it is among the purchased skins; otherwise
            // skinName keeps its current value.
            if(DBmanager.SkinsPurchased.Contains(SkinShopManager.GetEquipedSkin())){
                if(isServer) {
                    this.skinName = SkinShopManager.GetEquipedSkin();
                }
                else {
                    CmdSetSkin(SkinShopManager.GetEquipedSkin());
                }
            }

            this.pnameTxt.text = pname;
            // The owner's own name label is filled but hidden.
            this.pnameTxt.gameObject.SetActive(false);
        }
        if(isServer){
            // The server stamps the start of the first life; Die restamps it for each later life.
            this.startedTime = NetworkTime.time;

        }
    }

    void OnDestroy(){
        SceneData.OnBoostDown.RemoveListener(OnBoostDown);
        SceneData.OnBoostUp.RemoveListener(OnBoostUp);
    }

    int timeInMillis {
        get {
            return (int) (NetworkTime.time * 1000);
        }
    }

    int roundedTime {
        get{
            // Truncates to a 100 ms bucket, e.g. 12345 ms becomes 12300; client reports and server
            // buffer keys share this rounding.
            return Mathf.FloorToInt(timeInMillis / 100f) * 100;
        }
    }

    void FixedUpdate(){
        // In a ranked match nothing moves or ticks until the match has started.
        if(MinigameManager.instance.isRanked && !MinigameManager.instance.RankedGameStarted)
            return;
        distanceFromCenter = Vector3.Distance(this.transform.position, Vector3.zero);
        pnameTxt.rectTransform.rotation = Quaternion.Euler(Vector3.zero);
        this.transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier), 0.1f);
        this.trailMgr.trail.startWidth = Mathf.Lerp(trailMgr.trail.startWidth ,scaleMultiplier, 0.1f);

        // Dead ships still ease scale and trail width but skip movement, timers and networking.
        if(dead) return; // If dead, skip this

        

        if(isLocalPlayer) {
            this.joyInput = joystick.input;
            
            if(Input.GetKeyDown(KeyCode.F))
                CmdCheatKills();
            double time = (startedTime == 0) ? 0 : (NetworkTime.time - startedTime);
            
            // Keeps the stored best survival time, in whole seconds.
            if(DBmanager.MostTime < (int)time){
                DBmanager.SetMostTime((int)time);
            }
            SceneData.SetTimerTxt(time);
        }


        // Owner and server both simulate: move along the body's local up by speed, then turn
        // toward the stick.
        if(isLocalPlayer || isServer){
            this.body.Translate(new Vector3(0,speed), this.body);

            if(joyInput != Vector2.zero){
                Turn(joyInput);
            }
        }

        if(isServer){
            // Boosting doubles speed and drains scaleMultiplier by one unit per second of fixed
            // time, floored at 1; e.g. scale 1.2 after four kills buys 0.2 s of boost.
            if(boosting && scaleMultiplier > 1){
                speed = movingSpeed * 2;
                scaleMultiplier -= Time.deltaTime;
                if(scaleMultiplier < 1)
                    scaleMultiplier = 1;
            }
            else
                speed = movingSpeed;
        }

        if(isLocalPlayer){
            // The stick is sent every step so the server's simulation steers the same way.
            CmdUpdateJoyInput(joyInput);
            // Word Yay, Detour predicition time
            
            Vector3 targetDetourPosition = (body.position + Detour);

            Quaternion targetDetourRotation = body.rotation * RotationDetour;


            // The trail pauses during a large correction so the jump is not drawn as a line.
            if(Detour.magnitude > 0.5f){
                trailMgr.trail.emitting = false;
            }
            else
                trailMgr.trail.emitting = true;
            // Under a 0.2 gap the rate is DetourCorrectionFactor; above it, factor × 2 × gap, so
            // with factor 0.5 a gap of 0.4 closes 40% this step and any gap of 1 or more closes at
            // once, because Lerp clamps t to 1.
            body.position = Vector3.Lerp(body.position, targetDetourPosition, (Mathf.Abs(Detour.magnitude) > 0.2f) ? (DetourCorrectionFactor*2) * Detour.magnitude : DetourCorrectionFactor);
            // Detour keeps whatever gap remains, to be applied on the following steps.
            Detour = targetDetourPosition - body.position;

            // While the stick is touched, rotation corrections run at a tenth of the rate so they
            // do not fight the player's turning.
            this.body.rotation = Quaternion.Lerp(this.body.rotation, targetDetourRotation, DetourCorrectionFactor * ( (joystick.touchDown) ? 0.1f : 1f));

            // RotationDetour becomes the rotation still left between the current transform and the
            // corrected target.
            RotationDetour = Quaternion.Inverse(this.transform.rotation) *  targetDetourRotation;

            
        }

        StatePayload state = new StatePayload(timeInMillis, transform.position, transform.rotation, joyInput);

        // Remote CLients, send data towards to my server tho
        if(isLocalPlayer) {
            // Each report is tagged with its bucket time so the server can find the matching
            // buffered state.
            if(lastClientUpdateTime < roundedTime) {
                CmdValidateMovement(roundedTime, state.Position, state.Rotation, state.Input);
                lastClientUpdateTime = roundedTime;
            }
        }
        else {
            if(isServer){
                // A new entry needs timeInMillis at least 100 above the newest key, and
                // roundedTime is at most 99 below timeInMillis, so each new key exceeds the last
                // and Add never meets a duplicate; with an empty buffer the comparison is against
                // 0.
                int lastElementIndex = (serverStateBuffer.Count > 0) ? serverStateBuffer.Keys.Last() : 0;
                if(timeInMillis >= (lastElementIndex + 100)){
                    serverStateBuffer.Add(roundedTime, state);
                    
                    if(serverStateBuffer.Count > 1024){
                        serverStateBuffer.Remove(serverStateBuffer.Keys.First());
                    }
                }
                // The server broadcasts this ship's state every fixed step, stamped so receivers
                // can estimate the delay.
                RpcUpdatePosition(joyInput, transform.position, transform.rotation ,timeInMillis);
                RpcUpdateTrail(trailMgr.positions);
                // Just send this 
                
            }else{
                // Clients that neither own nor serve this ship ease toward the last extrapolated
                // target.
                transform.position = Vector3.Lerp(transform.position, targetPosition, 0.1f );
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 0.1f );
            }
        }
    }

    void Turn(Vector2 input){
        // The lerp fraction scales with stick magnitude, so a light push turns more slowly than a
        // full one.
        body.rotation = Quaternion.Lerp(body.rotation, getTurnAngle(input), this.turningSmoothFactor * input.magnitude);
    }

    Quaternion getTurnAngle(Vector2 input){
        // Gives a z rotation whose local up points along the stick: (0,1) gives -90 + 90 = 0,
        // facing up; (1,0) gives 180 + 90 = 270, so local up points along +x.
        return Quaternion.AngleAxis(Mathf.Atan2(-input.y, -input.x) * Mathf.Rad2Deg + 90f, Vector3.forward);
    }

    [Command]
    void CmdUpdateJoyInput(Vector2 input){
        joyInput = input;
    }

    [Command] // Client to Server
    void CmdValidateMovement(int time, Vector3 position, Quaternion rotation, Vector2 input){
        // The server compares the owner's report with its own state at the same 100 ms time;
        // nothing is checked until the buffer holds an entry.
        StatePayload myPayload = new StatePayload(time, position, rotation, input);
        if(serverStateBuffer.Count < 1){
            print("still Initiating server buffer");
            return;
        }
        StatePayload lastServerState = serverStateBuffer.Values.Last();
        joyInput = myPayload.Input;
        if(serverStateBuffer.ContainsKey(time)){
            StatePayload serverData = serverStateBuffer[time];
            
            Vector3 diff = serverData.Position - myPayload.Position;
            // A correction goes out when positions differ by 0.2 or more, or the report is at
            // least 500 ms older than the newest buffered state; it carries the newest state, not
            // the compared one.
            if(Mathf.Abs(diff.magnitude) >= 0.2f || (lastServerState.Time - time) >= 500){
                // rubber band that nerd
                RpcRubberBand(joyInput, serverStateBuffer.Values.Last().Position, serverStateBuffer.Values.Last().Rotation, this.trailMgr.positions, timeInMillis);
            }

        }
        else {
            // With no exact key, if the newest state is not older than the report, the scan goes
            // back up to 100 ms, which with rounded keys reaches the previous bucket; e.g. report
            // 12300 missing and 12200 present compares against 12200. Otherwise the newest state
            // is used.
            StatePayload foundStateClosest = lastServerState;
            if(lastServerState.Time >= time ){
                for(int i = 0; i <= 100; i++){
                    if(serverStateBuffer.ContainsKey(time-i)){
                        foundStateClosest = serverStateBuffer[time-i];
                        Debug.Log($"Found closest state at {foundStateClosest.Time}, requested {time}");
                        break;
                    }
                }
            }

            Vector3 diff = foundStateClosest.Position - myPayload.Position;

            if(Mathf.Abs(diff.magnitude) >= 0.2f || (lastServerState.Time - time) >= 500){
                // rubber band that nerd
                RpcRubberBand(joyInput, serverStateBuffer.Values.Last().Position, serverStateBuffer.Values.Last().Rotation, this.trailMgr.positions, timeInMillis);
            }
        }
    }

    #endregion

    #region RPCs
    // Our RPCs, Server to Clients
    [ClientRpc]
    void RpcUpdatePosition(Vector2 input, Vector3 position, Quaternion rotation, double sentTime){
        // The owner and the server simulate this ship themselves, so they ignore the broadcast.
        if(this.isLocalPlayer || this.isServer) return; // Skip me


        // Delay becomes steps: ms difference × timeDelayErrorFix ÷ 1000 × 50, truncated; e.g. sent
        // at 12000 and handled at 12080 with factor 1 gives 4 steps.
        int diff = (int) ( ((timeInMillis - sentTime) * timeDelayErrorFix / 1000.0f) * 50);

        Quaternion toMoveRot = rotation;
        Vector3 forwardMoveDirection = (rotation * Vector3.up).normalized;

        // Position moves forward by speed per step along the received rotation's local up, and the
        // loop repeats Turn's lerp once per step.
        Vector3 toMovePos = position + (forwardMoveDirection * speed * diff);
        // Do the same for rotations with our input, so that way its like we client predicted this peer, good enough solution
        for(int i = 0; i < diff; i++)
            toMoveRot = Quaternion.Lerp(toMoveRot, getTurnAngle(input), this.turningSmoothFactor * input.magnitude);

        // Stored as targets that FixedUpdate eases toward, not applied directly.
        this.targetPosition = toMovePos - DetourError;
        this.targetRotation = toMoveRot;

    }


    /// <summary>
    /// Sent time of the newest correction applied; any correction stamped earlier is dropped.
    /// </summary>
    double lastRubberBandTime;
    [ClientRpc]
    void RpcRubberBand(Vector2 input, Vector3 position, Quaternion rotation, Vector3[] trailPositions, double sentTime){
        if(sentTime < lastRubberBandTime){
            Debug.Log("Old rubber band rpc, ignoree...");
            return;
        }

        // Same extrapolation as RpcUpdatePosition, applied to the server's newest state.
        int diff = (int) ( ((timeInMillis - sentTime) * timeDelayErrorFix / 1000.0f) * 50);

        Quaternion toMoveRot = rotation;
        Vector3 forwardMoveDirection = (rotation * Vector3.up).normalized;

        Vector3 toMovePos = position + (forwardMoveDirection * speed * diff);
        // Do the same for rotations with our input, so that way its like we client predicted this peer, good enough solution
        for(int i = 0; i < diff; i++)
            toMoveRot = Quaternion.Lerp(toMoveRot, getTurnAngle(input), this.turningSmoothFactor * input.magnitude);


        // The correction becomes Detour and RotationDetour, which the owner's FixedUpdate blends
        // in over the following steps.
        this.Detour = (toMovePos) - transform.position - DetourError;
        this.RotationDetour = Quaternion.Inverse(this.transform.rotation) *  toMoveRot;

        
        lastRubberBandTime = sentTime;
    }
    [ClientRpc]
    void RpcUpdateTrail(Vector3[] positions){
    }
    #endregion

    void OnGUI(){
        if(!isLocalPlayer)
            return;

        if(showDebugHUD){
            GUI.Label(new Rect(Screen.width-120, 10, 100, 20), this.transform.position.ToString());
            GUI.Label(new Rect(Screen.width-120, 30, 100, 20), timeInMillis.ToString());
            // Round-trip time converted from seconds to milliseconds.
            GUI.Label(new Rect(Screen.width-100, Screen.height - 30 , 50, 20), (NetworkTime.rtt * 1000 ).ToString() + " ms");
        }
    }

    public float Angle( Vector2 vector2) {
        return 360 - (Mathf.Atan2(vector2.x, vector2.y) * Mathf.Rad2Deg * Mathf.Sign(vector2.x));
    }

    void OnValidate(){
        // Editor defaults: the ship's own transform as body and its own TrailMgr.
        if(body == null)
            body = this.transform;
        if(trailMgr == null)
            trailMgr = this.GetComponent<TrailMgr>();
    }


    // KILLS and TRAIL things
    public void TrailCollided(Collider2D hit){
        // Non-server instances only log, so each kill is resolved once, by the server.
        if(!isServer){
            Debug.Log("Got hit : " + hit.name);
            return;
        }; // Since this is a trigger, it will run for everyone in networkidentities list

        SpaceshipController hitplayer = hit.GetComponent<SpaceshipController>();
        Debug.Log("got hit by player? : " + (hitplayer?.ToString() != null));
        // Already-dead ships are ignored, so one death cannot be credited twice.
        if(hitplayer != null && !hitplayer.dead){
            // Not actually dirty > because we process this on server
            hitplayer.Die(pname);
            Debug.Log(pname + " killed " + hitplayer.pname);
            OnKill();
        }
    }

    /// <summary>
    /// Each kill adds 1 kill, 10 score, 0.05 scale and trailIncrementRate seconds of trail.
    /// </summary>
    void OnKill(){
        Kills = Kills + 1;
        Scores = Scores + 10;
        scaleMultiplier += 0.05f;
        OnScaleChanged(scaleMultiplier, scaleMultiplier) ; // Run it locally for ourselves
        IncreaseTrail(trailIncrementRate);
        RpcOnKill();
    }
    [ClientRpc]
    void RpcOnKill(){
    }

    void OnKillsChanged(int oldVal, int newVal){
        // The kill counter appears only on the owner's screen.
        if(isLocalPlayer) {
            Debug.Log("Show kills for " + newVal);
            KillText.Show(newVal);
        }
    }

    void IncreaseTrail(float rate){

        // The trail grows from its current time; the SyncVar hook copies the value to clients, and
        // the next line applies it on this instance.
        this.trailTime = trailMgr.trail.time + rate;
        trailMgr.trail.time = trailTime;
        Debug.Log("Increasing trail of" + pname);
    }
    #region CHEATS
    [Command]
    void CmdCheatKills(){
        if(!isLocalPlayer) return; // only the host's own player, never a remote client
        OnKill();
    }
    #endregion
    #region Pickups
    /// <summary>
    /// On the server, XP pills change nothing here, metal pills add half the trail rate, and moons
    /// add the full rate and count toward moonsCollected; every client then gets the RPC.
    /// </summary>
    public void CollectPickup(PickupItem.PickupType type){
        if(!isServer) {
            Debug.Log("Server function ran on client. That's illegal!");
        }
        switch(type){
            case PickupItem.PickupType.XPpill:
                // nothing here
            break;
            case PickupItem.PickupType.Metalpill:
                this.IncreaseTrail(trailIncrementRate/2);
            break;
            case PickupItem.PickupType.Moon:
                this.IncreaseTrail(trailIncrementRate);
                this.moonsCollected = moonsCollected + 1;
            break;
        }
        RpcCollectPickup(type);
    }

    [ClientRpc]
    void RpcCollectPickup(PickupItem.PickupType type){
        if(isLocalPlayer)
            MinigameManager.instance.GainMetals(type == PickupItem.PickupType.Metalpill ? 10 : 30);
    }
    #endregion


    #region SetDead

    int startedXp;   // Starting values so that afterwards 
    int startedMetal; // we can them check



    /// <summary>
    /// Leftover pickups are spawned from the score before it is zeroed; scale, kills and trail
    /// length then return to their starting values.
    /// </summary>
    public void Die(string killer){
        MinigameManager.instance.SpawnLeftoverPickups(this.transform.position, Scores);
        Debug.Log("Sending death signal to " + pname + " by " + killer);
        this.OnScaleChanged(scaleMultiplier, 1); // Run it locally for ourselves
        this.scaleMultiplier = 1;
        this.dead = true;
        this.Scores = 0;
        this.Kills = 0;
        this.trailTime = 1;
        this.trailMgr.trail.time = trailTime;
        RpcDie(killer);
        this.startedTime = NetworkTime.time;
        this.gameObject.SetActive(false);
    }


    [ClientRpc]
    public void RpcDie(string killer){
            // Every client adds the kill-feed entry and hides the ship; the owner's dead screen
            // shows XP and metal gained since ResetStats and the time since the life began.
            Debug.Log($"{killer} killed {pname} : isItMe? -> {this.isLocalPlayer}");

            KillfeedMgr.instance.AddNewEntry("<b>" + pname + "</b> was killed by <b>" + killer+ "</b>");
            this.gameObject.SetActive(false);
            
            if(isLocalPlayer)
                SceneData.holder.ShowDeadscreen(DBmanager.Xp - startedXp, DBmanager.Metal - startedMetal, NetworkTime.time - startedTime);
    }
    #endregion

    /// <summary>
    /// A host respawns directly; a client asks the server through CmdRespawn.
    /// </summary>
    public void Respawn(Vector3 respawnPoint){
        Debug.Log("Respawning " + pname);
        if(isServer){
            respawn(respawnPoint);
        }else{
            CmdRespawn(respawnPoint);
        }
    }

    [Command]
    void CmdRespawn(Vector3 respawnPoint){
        // The server respawns only a dead ship, and only at a point matching a registered start
        // position.
        if(!dead || !NetworkManager.startPositions.Exists(t => t.position == respawnPoint)) return;
        respawn(respawnPoint);
    }

    public void respawn(Vector3 respawnPoint){
        // Emitting is off and the trail is cleared around the teleport, so no segment is drawn
        // from the death spot to the respawn point.
        this.dead = false;
        this.trailMgr.trail.emitting = false;
        this.trailMgr.trail.Clear();
        RpcRespawn(respawnPoint);
        transform.position = respawnPoint;
        this.trailMgr.trail.emitting = true;
        this.gameObject.SetActive(true);
    }

    [ClientRpc]
    public void RpcRespawn(Vector3 respawnPoint){
        // NetworkTrail validation is off while the trail is cleared and the ship moved, then
        // turned back on.
        GetComponent<NetworkTrail>().enableValidation = false;
        this.trailMgr.trail.Clear();
        this.trailMgr.positions = new Vector3[0];
        this.trailMgr.trail.emitting = false;
        transform.position = respawnPoint;
        this.trailMgr.trail.emitting = true;
        GetComponent<NetworkTrail>().enableValidation = true;

        this.gameObject.SetActive(true);

        // The owner hides the dead screen and snapshots stats again for the new life.
        if(isLocalPlayer){
            SceneData.holder.deadScreen.SetActive(false);
            ResetStats();
        }
    }
}
