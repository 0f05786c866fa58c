using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The HUD, buildings (sync, buy, select, upgrade, collect, move) and the main hall.
public class BaseTests : GameTest
{
    [Fact]
    public void HudShowsTheAccountAndItsMenusOpen()
    {
        LoginAs("hud", "coins=150&gems=7&metal=9&trophies=30&xp=500&mostTime=75&buildings=" + Owned);
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal(new[] { "hud", "150", "7", "9", "30", "3", "500/900" },
            new[] { "username", "coins", "gems", "metalTxt", "trophies", "level", "xp" }.Select(Text));
        Run("click ProfileBtn");
        Assert.Contains("Open profile menu", Log);
        // mostTime=75 is a count of seconds shown as minutes and seconds: 75 = 1 × 60 + 15, hence
        // 1:15.
        Assert.Equal("1:15", Text("Profile/mostTime"));
        Run("click CurrenciesBtn");
        Assert.True(Find("Currencies").GetComponent<Animator>().GetBool("Open"));
        Run("wait 3.5");
        Assert.Equal(Application.internetReachability == NetworkReachability.NotReachable, Shown("NetworkError"));
    }

    [Fact]
    public void SceneBuildingsAreSyncedOnceAndTheShopBuysAnother()
    {
        LoginAs("builder", "coins=5000");
        Run("wait 1");
        var ids = DBmanager.buildingStates.Select(b => b.id).ToArray();
        Assert.Equal(new[] { "Main Hall", "Metal Mine", "Rocket Repair" }, ids.OrderBy(i => i));
        // Splitting on the quoted id key yields one more piece than there are matches, so a result
        // of 3 means exactly three entries: each scene building was saved once, with no
        // duplicates.
        Assert.Equal(3, Account("builder")[5].Split("\"id\"").Length - 1);

        Run("click BuildShop", "wait 0.1");
        Assert.False(Shown("BuyMetalMine"));
        Assert.Equal("300", Text("BuyGoldMine/price"));
        Run("click BuyGoldMine", "wait 1");
        Assert.Contains("Gold Mine", Account("builder")[5]);
        Assert.False(Shown("BuyGoldMine"));
        Assert.True(Shown("Gold Mine"));
    }

    [Fact]
    public void SelectingABuildingShowsItsButtonsAndInfo()
    {
        LoginAs("picker");
        Tap("Metal Mine");
        Assert.True(Shown("infoBtn") && Shown("upgradeMenuBtn") && Shown("collectBtn"));
        Assert.False(Shown("repairRocketsBtn"));
        Run("click infoBtn");
        Assert.Equal("Metal Mine", Text("infoMenu/buildingName"));
        Assert.Equal("Mines metal over time.", Text("infoMenu/description"));
        Assert.True(Shown("infoMenu/Tier1"));
        Assert.False(Shown("infoMenu/Tier2"));

        // A press that travels far at the same distance from the corner is neither a hold nor a tap.
        var at = Point(Find("Metal Mine").GetComponent<BoxCollider>().bounds.center).Split(',');
        // Swapping x and y keeps the distance from (0,0): (300,500) and (500,300) are both about
        // 583 px from the corner, yet the pointer has moved about 283 px.
        var away = at[1] + "," + at[0];
        // The 1 s wait would be long enough for a hold, but the pointer has already left its start
        // point, so no move begins.
        Run("call WorldInput WorldItemSelector.OnPointerDown " + at[0] + "," + at[1], "call WorldInput WorldItemSelector.OnPointerMove " + away, "wait 1");
        Assert.False(Selector.isMovingBuilding);
        Run("call WorldInput WorldItemSelector.OnPointerUp " + away);
        // The release is not taken as a tap either, so the selection made by the earlier Tap stays
        // on the Metal Mine.
        Assert.Equal("Metal Mine", Selector.selectedBuilding.buildingData.buildingName);

        // A tap at (100,1000), where the test expects no building, clears the selection and hides
        // the building buttons.
        Run("call WorldInput WorldItemSelector.OnPointerDown 100,1000", "call WorldInput WorldItemSelector.OnPointerUp 100,1000");
        Assert.Null(Selector.selectedBuilding);
        Assert.False(Shown("infoBtn"));
    }

    [Fact]
    public void UpgradePaysTheNextLevelsPriceAndRaisesLevelAndXp()
    {
        LoginAs("upgrader", "coins=5000");
        Run("wait 1");
        int xp = DBmanager.Xp;
        Tap("Metal Mine");
        Run("click upgradeMenuBtn");
        // Going from level 0 to 1 costs 800 here, so 5000 - 800 leaves the 4200 coins the backend
        // then holds; the level becomes 1, xp rises by 200, and the next price shows 2000.
        Assert.Equal("800", Text("upgradeBtn/price"));
        Run("click upgradeBtn", "wait 1");
        Assert.Equal("4200", Account("upgrader")[1]);
        Assert.Equal(1, DBmanager.buildingStates.First(b => b.id == "Metal Mine").level);
        Assert.Equal(xp + 200, DBmanager.Xp);
        Assert.True(Shown("upgradeMenu/Tier2"));
        Assert.Equal("2000", Text("upgradeBtn/price"));
    }

    [Fact]
    public void CollectingAMineAddsWhatItProducedSinceTheLastCollection()
    {
        var twoHoursAgo = DateTime.UtcNow.AddHours(-2).ToString("o");
        LoginAs("miner", "metal=5&buildings=[{\"id\":\"Metal Mine\",\"level\":0,\"lastCollectedTimestamp\":\"" + twoHoursAgo + "\"}]");
        Tap("Metal Mine");
        Run("wait 0.1");
        // Two hours give 120 metal, which means 60 per hour at level 0. Collecting stores 5 + 120
        // = 125 and resets the mine's timestamp to now, so the shown amount falls to 0.
        Assert.Equal("120", Text("collectBtn/amount"));
        Run("click collectBtn", "wait 1");
        Assert.Equal("125", Account("miner")[3]);
        Assert.Equal("0", Text("collectBtn/amount"));
        Assert.True(DBmanager.buildingStates.First(b => b.id == "Metal Mine").lastCollectedTimestamp > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public void LongPressMovesABuildingToAFreeSpotAndSavesIt()
    {
        LoginAs("mover");
        Run("wait 1");
        var from = Point(Find("Metal Mine").GetComponent<BoxCollider>().bounds.center);
        var to = Point(new Vector3(20, 0, -5));
        Run("call WorldInput WorldItemSelector.OnPointerDown " + from, "wait 1");
        Assert.Equal("Metal Mine", Selector.movingBuilding.buildingData.buildingName);
        Run("call WorldInput WorldItemSelector.OnPointerMove " + to);
        Assert.True(Selector.movingPointValid);
        Assert.Equal(Color.green, Find("Metal Mine/Outline").GetComponent<Outline>().OutlineColor);
        Run("call WorldInput WorldItemSelector.OnPointerUp " + to, "wait 1");
        Assert.False(Selector.isMovingBuilding);
        // A precision of 0 compares the values after rounding them to whole numbers. The stored
        // position.x is checked the same way.
        Assert.Equal(20, Find("Metal Mine").transform.position.x, 0);
        var saved = Newtonsoft.Json.Linq.JArray.Parse(Account("mover")[5]).First(b => (string)b["id"] == "Metal Mine");
        Assert.Equal(20, (float)saved["position"]["x"], 0);
    }

    [Fact]
    public void MainHallCameraGoesInsideWhereHumansAndWorldButtonsAnswer()
    {
        LoginAs("visitor");
        // Dragging the camera 100 px to the right is expected to move it to x = -5, compared to
        // three decimal places.
        Run("call WorldInput CameraManager.OnMouseDown 500,500", "call WorldInput CameraManager.OnMouseMove 600,500");
        Assert.Equal(-5, Camera.main.transform.position.x, 3);
        Run("call WorldInput CameraManager.OnMouseUp 600,500", "click EnterHall", "wait 2");
        Assert.True(Selector.insideHall);
        Assert.False(Shown("EnterHall"));
        Assert.True(Vector3.Distance(Camera.main.transform.position, Find("HallView").transform.position) <= 2);
        Tap("Shopkeeper");
        Assert.True(Shown("Greeting"));
        Assert.True(Shown("ItemShop"));
        Tap("Exit");
        Run("wait 2");
        Assert.False(Shown("ItemShop"));
        Assert.False(Selector.insideHall);
        Assert.False(Shown("LeaveHall"));
        Assert.False(Shown("MainHallInterior"));
        Assert.True(Shown("EnterHall"));
        var outside = Camera.main.transform.position;
        Run("click EnterHall", "wait 2", "click LeaveHall", "wait 2");
        Assert.True(Shown("EnterHall"));
        Assert.True(Vector3.Distance(outside, Camera.main.transform.position) <= 2);
        outside = Camera.main.transform.position;
        // Leaving only 0.1 s after entering, while the camera is still on its way in, must also
        // end outside with the interior hidden.
        Run("click EnterHall", "wait 0.1", "click LeaveHall", "wait 2");
        Assert.False(Shown("MainHallInterior"));
        Assert.True(Vector3.Distance(outside, Camera.main.transform.position) <= 2);
    }
}
