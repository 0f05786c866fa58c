/*
 * Most tests enter the arena through EnterArena, which logs in an account owning every base
 * building, clicks Play and steps frames until the local player exists. The Local, Up and Killfeed
 * helpers read the player's ship, its heading and the kill feed, and the tests compare these with
 * the HUD and the backend's stored account fields. Other players come from the host's join command
 * or, for ranked play, a post to matchmake.php.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The minigame session, pickups, kills, death, ranked matchmaking and games, the dedicated
// server, quick play without login, trail validation and the position log.
public class MinigameTests : GameTest
{
    static SpaceshipController Local { get { return SceneData.localPlayer.GetComponent<SpaceshipController>(); } }
    static Vector3 Up(Transform t) { return t.rotation * Vector3.up; }
    static string[] Killfeed { get { return KillfeedMgr.instance.pool.Select(e => e.txt.text).ToArray(); } }

    void EnterArena(string name)
    {
        LoginAs(name, "buildings=" + Owned);
        Run("click Play");
        // The loop runs at most 300 frames, or 5 s at 1/60 s each, and stops as soon as both the
        // scene and the player are ready.
        for (int i = 0; i < 300 && (Engine.ActiveScene != "Minigame" || SceneData.localPlayer == null); i++) Host.Frame();
        Run("wait 0.1");
    }

    [Fact]
    public void SessionSpawnsTheShipAndPickupsAndTheJoystickAndBoostFlyIt()
    {
        EnterArena("flyer");
        Assert.Equal("flyer", Local.pname);
        Assert.Equal(new[] { 5, 20 }, new[] { PickupItem.PickupType.Moon, PickupItem.PickupType.Star }
            .Select(t => Object.FindObjectsOfType<PickupItem>().Count(p => p.type == t)));
        // A drag from (100,100) to (200,100) points right, so after 1 s the x part of the heading
        // should exceed 0.9.
        Run("call Joystick Joystick.pointerDown 100,100", "call Joystick Joystick.onDrag 200,100", "wait 1");
        Assert.True(Up(Local.transform).x > 0.9f);
        // A drag only 5 px from the press leaves the input at zero, a dead zone around the centre.
        Run("call Joystick Joystick.onDrag 105,100");
        Assert.Equal(Vector2.zero, Find("Joystick").GetComponent<Joystick>().input);
        Run("key F", "wait 0.1");
        Assert.True(Shown("boostBtn"));
        Run("call HUD SceneDataHolder.OnBoostDown", "wait 0.1");
        Assert.True(Local.boosting);
        Assert.Equal(1, Local.scaleMultiplier);
        Assert.False(Shown("boostBtn"));
        Run("wait 1");
        Assert.True(Vector2.Distance(Camera.main.transform.position, Local.transform.position) < 5);
        Assert.Equal("0:02", Text("timerTxt"));
        Assert.Equal("2", Account("flyer")[10]);
        Assert.Equal("1. flyer", Text("Row1"));
        Assert.EndsWith(" FPS", Text("fpsTxt"));
    }

    [Fact]
    public void AMoonLengthensTheTrailAndGivesMetal()
    {
        EnterArena("collector");
        var moon = Object.FindObjectsOfType<PickupItem>().First(p => p.type == PickupItem.PickupType.Moon);
        // Placing a moon 1.5 units ahead along the heading puts it in the ship's path. One moon is
        // expected to bring the trail's time to 1.5 and give at least 30 metal, with the same
        // amount saved and shown.
        Engine.Invoke(() => moon.Reposition(Local.transform.position + Up(Local.transform) * 1.5f));
        Run("wait 1");
        Assert.Equal(1, Local.moonsCollected);
        Assert.Equal(1.5f, Local.trailMgr.trail.time);
        Assert.True(DBmanager.Metal >= 30);
        Assert.Equal(DBmanager.Metal.ToString(), Account("collector")[3]);
        Assert.Equal(DBmanager.Metal.ToString(), Text("metal"));
    }

    [Fact]
    public void AShipFlyingIntoTheTrailDiesAndTheKillsCount()
    {
        EnterArena("hunter");
        // The joined guest dies in the hunter's trail within 1.5 s and is removed, which leaves
        // one ship.
        Run("join", "wait 1.5");
        Assert.Contains("<b>Guest</b> was killed by <b>hunter</b>", Killfeed);
        Assert.Equal(1, Local.Kills);
        Assert.Single(Object.FindObjectsOfType<SpaceshipController>());
        Run("key F", "wait 0.5");
        Assert.Equal("Double Kill!", Text("txtKills"));
        Assert.Equal("1", Account("hunter")[11]);
    }

    [Fact]
    public void LeavingThePlayzoneKillsAndTheDeadScreenRestartsOrGoesBack()
    {
        EnterArena("faller");
        Run("wait 3");
        // A map radius of 3 puts the ship outside the playzone after 3 s of flight, so it dies
        // within the next second with the playzone as its killer.
        MinigameManager.instance.mapRadius = 3;
        Run("wait 1");
        Assert.True(Local.dead);
        Assert.True(Shown("DeadScreen"));
        Assert.Equal("0:03", Text("DeadScreen/survivalTime"));
        Assert.Contains("<b>faller</b> was killed by <b>Playzone</b>", Killfeed);
        Run("click Restart", "wait 0.1");
        Assert.False(Local.dead);
        Assert.True(Local.gameObject.activeSelf);
        Assert.False(Shown("DeadScreen"));
        Run("wait 1", "click BackToBase", "wait 2");
        Assert.Equal("GameScene", Engine.ActiveScene);
    }

    [Fact]
    public void MatchmakingCanBeCancelledAndStartsARankedGameWhenARivalAsks()
    {
        LoginAs("ranker", "buildings=" + Owned);
        Run("click Ranked", "wait 2");
        Assert.Equal("MinigameMatchmaking", Engine.ActiveScene);
        Run("click btn_cancel", "wait 2");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Run("click Ranked", "wait 2");
        Post("matchmake.php", "name=rival&region=Local");
        Run("wait 3");
        Assert.Equal("MinigameRanked", Engine.ActiveScene);
        Assert.Equal(7777, AutoConnect.serverPort);
        Assert.Contains("Client connecting to 127.0.0.1:7777", Log);
    }

    [Fact]
    public void RankedGameWaitsForASecondPlayer()
    {
        LoginAs("waiter", "buildings=" + Owned);
        Load("MinigameRanked");
        Run("wait 1");
        Assert.True(Shown("WaitingForPlayers"));
        Assert.Equal(Vector3.zero, Local.transform.position);
        Run("join", "wait 0.5");
        Assert.False(Shown("WaitingForPlayers"));
        Assert.True(Local.transform.position.y > 1);
        Assert.Equal("0.0 %", Text("Row1/score"));
    }

    [Fact]
    public void DedicatedServerRunsWithoutPlayersAndQuitsAfterThirtySecondsEmpty()
    {
        Engine.Reset();
        // Registering the scenes with dedicatedServer set, after a reset, makes the ranked scene
        // start as a server on port 7777, with 25 pickups and no players.
        Scenes.Register(dedicatedServer: true);
        Load("MinigameRanked");
        Assert.Contains("Setting port to 7777", Log);
        Assert.Contains("Server started on port 7777", Log);
        Assert.Equal(25, Object.FindObjectsOfType<PickupItem>().Length);
        // With nobody joining, the server is still running after 29 s and has asked to quit by 31
        // s.
        Run("wait 29");
        Assert.False(Engine.QuitRequested);
        Run("wait 2");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void QuickPlayWithoutLoginTakesANameAndStartsTheMinigame()
    {
        Load("NoLogin");
        Run("wait 1");
        Assert.False(Find("goBtn").GetComponent<Button>().interactable);
        Run("type usernameInput zed");
        Assert.True(Find("goBtn").GetComponent<Button>().interactable);
        Run("click goBtn", "wait 1");
        Assert.Equal("Minigame", Engine.ActiveScene);
        Assert.Equal("zed", Local.pname);
        Assert.Equal("zed", PlayerPrefs.GetString("username"));
    }

    [Fact]
    public void TrailIsValidatedAndThePositionLoggedAndTheJoystickSent()
    {
        EnterArena("tracer");
        // Dragging straight up gives joystick input (0,1), which the NetPlayer component must hold
        // as well.
        Run("call Joystick Joystick.pointerDown 100,100", "call Joystick Joystick.onDrag 100,200", "wait 1");
        var network = Local.GetComponent<NetworkTrail>();
        Assert.True(network.positions.Length > 5);
        Assert.Equal(Local.trailMgr.positions, network.positions);
        Assert.True(network.Detours <= network.maxDetourPoints);
        // The position log sits in the test's data folder, named after the player, and a second of
        // flight should write more than 10 lines that begin with time.
        Assert.True(File.ReadAllLines(Path.Combine(data, "tracer.log")).Count(l => l.StartsWith("time: ")) > 10);
        Assert.Equal(new Vector2(0, 1), Local.GetComponent<NetPlayer>().joyInput);
    }
}
