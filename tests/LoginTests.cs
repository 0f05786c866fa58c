using UnityEngine;
using Xunit;

// Register, log in, maintenance, login panels, regions, scene loading.
public class LoginTests : GameTest
{
    [Fact]
    public void RegisterCreatesTheAccountWithItsMainHallAndRefusesATakenName()
    {
        Load("Login");
        Run("type reg_username bob", "type reg_password secret1", "click regBtn", "wait 1.5");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal("bob", DBmanager.username);
        Assert.Contains("\"id\":\"Main Hall\"", Account("bob")[5]);

        // Deleting the saved username keeps a remembered name from carrying the second load past
        // the form.
        PlayerPrefs.DeleteKey("username");
        Load("Login");
        Run("type reg_username bob", "type reg_password secret2", "click regBtn", "wait 1");
        Assert.Equal("Login", Engine.ActiveScene);
        Assert.Equal("Sorry, We couldn't Register you,\n Error: name already taken", Text("MessageDialog/messageTxt"));
    }

    [Fact]
    public void LoginRefusesAWrongPasswordThenRemembersTheRightOne()
    {
        Post("register.php", "name=ann&password=secret1");
        Load("Login");
        Run("type login_username ann", "type login_password wrong12", "click loginBtn", "wait 1");
        Assert.Equal("Login", Engine.ActiveScene);
        Assert.Equal("Sorry, We couldn't log you in,\n Error: wrong password", Text("MessageDialog/messageTxt"));
        // After a refused login the button is usable again, so the next attempt can be clicked.
        Assert.True(Find("loginBtn").GetComponent<UnityEngine.UI.Button>().interactable);

        Run("type login_password secret1", "toggle rememberMe on", "click loginBtn", "wait 1");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal("ann", PlayerPrefs.GetString("username"));

        // With the username remembered, a fresh Login scene logs back in by itself and reaches
        // GameScene within a second.
        DBmanager.LogOut();
        Load("Login");
        Run("wait 1");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.True(DBmanager.LoggedIn);

        DBmanager.LogOut();
        // With the backend gone, the button must still be usable 0.2 s after the scene loads.
        backend.Dispose();
        Load("Login");
        Assert.True(Find("loginBtn").GetComponent<UnityEngine.UI.Button>().interactable);
    }

    [Fact]
    public void MaintenanceStatusSendsThePlayerToTheMaintenanceScene()
    {
        // A 503 status from the backend sends the game to the maintenance scene within 2 s and
        // logs that the servers are not ready.
        backend.Status = "503";
        Load("Login");
        Run("wait 2");
        Assert.Equal("Maintaince", Engine.ActiveScene);
        Assert.Contains("Servers are not ready", Log);
    }

    [Fact]
    public void LoginPanelsSwapBetweenForgottenPasswordAndAuthError()
    {
        Load("Login");
        Run("click ForgotPassword");
        Assert.True(Shown("Panels/Re"));
        Assert.False(Shown("Panels/AuthError"));
        Run("click AuthHelp");
        Assert.False(Shown("Panels/Re"));
        Assert.True(Shown("Panels/AuthError"));
    }

    [Fact]
    public void RegionsArePingedAndPickedAutomaticallyOrByOverride()
    {
        Load("Login");
        Run("wait 1");
        Assert.True(int.Parse(Text("LocalPing").Split(' ')[0]) >= 0);
        Assert.Equal("Auto - Local", Text("SelectedRegion"));
        Assert.Equal("Local", RegionManager.selectedServer.name);

        // Choosing a server by hand shows its bare name, stores it under regionOverride and
        // disables its button; clicking Auto removes the key again.
        Run("click Local");
        Assert.Equal("Local", Text("SelectedRegion"));
        Assert.Equal("Local", PlayerPrefs.GetString("regionOverride"));
        Assert.False(Find("Local").GetComponent<UnityEngine.UI.Button>().interactable);

        Run("click Auto");
        Assert.Equal("Auto - Local", Text("SelectedRegion"));
        Assert.False(PlayerPrefs.HasKey("regionOverride"));
    }

    [Fact]
    public void ASavedRegionIsUsedFromTheStartAndAnUnreachableServerIsNeverTheFastest()
    {
        PlayerPrefs.SetString("regionOverride", "Local");
        RegionManager regions = null;
        Engine.Invoke(() =>
        {
            // AddComponent on an inactive object defers Awake and OnEnable until SetActive(true),
            // so the servers, buttons and texts are in place before the manager starts.
            var go = new GameObject("Regions");
            go.SetActive(false);
            regions = go.AddComponent<RegionManager>();
            // The .invalid top-level domain is reserved and never resolves, so the Down server
            // cannot answer a ping.
            foreach (var (name, ip) in new[] { ("Down", "unreachable.invalid"), ("Local", "127.0.0.1") })
                regions.servers.Add(new RegionServerData { name = name, ip = ip, pingTxts = new[] { new GameObject(name + "Ping").AddComponent<TMPro.TMP_Text>() },
                    btn_select = new GameObject(name).AddComponent<UnityEngine.UI.Button>() });
            regions.btn_auto = new GameObject("Auto").AddComponent<UnityEngine.UI.Button>();
            regions.selectedServerTxts = new TMPro.TMP_Text[0];
            go.SetActive(true);
        });
        Run("wait 1");
        Assert.Equal("Local", RegionManager.selectedServer.name);
        // Even under Auto, after 3 s of pinging, the reachable Local server stays chosen and the
        // unreachable one's ping text turns red.
        Run("click Auto", "wait 3");
        Assert.Equal("Local", RegionManager.selectedServer.name);
        Assert.Equal(Color.red, regions.servers[0].pingTxts[0].color);
    }

    [Fact]
    public void LoadingScreenFadesInLoadsTheSceneAndFadesOutThenQuitCloses()
    {
        Load("Login");
        var loading = Find("Persistent").GetComponent<LoadingScreen>();
        // Half a second after QuickPlay the scene has not changed yet, but the loading screen is
        // already more than half faded in.
        Run("wait 0.5", "click QuickPlay", "wait 0.5");
        Assert.Equal("Login", Engine.ActiveScene);
        Assert.True(loading.GetComponent<CanvasGroup>().alpha > 0.5f);
        Run("wait 2");
        Assert.Equal("NoLogin", Engine.ActiveScene);
        Assert.True(loading != null && loading.GetComponent<CanvasGroup>().alpha <= 0);
        // Two seconds later NoLogin is active, the screen has faded out fully, and the progress
        // bar was left at 0.9.
        Assert.Equal(0.9f, loading.loadingProgress.value);

        Load("Login");
        Run("click Quit");
        Assert.True(Engine.QuitRequested);
    }
}
