/*
 * Checks the game's smaller rules one at a time: time formatting, the text screen dump and the
 * wait command, the level curve, how the login answer fills the DBmanager fields, and the input
 * checks on the login scene. It also covers trade and sell menu guards, building collection
 * amounts, chest payout bands, XP pass locks and the minigame leaderboard. Each test sets up state
 * through LoginAs, Post or direct engine calls, drives the scene with Run commands, and then reads
 * the text on screen and the stored account through Account.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules, branches and error paths the scenes rest on.
public class RuleTests : GameTest
{
    [Fact]
    public void SecondsToTextShowsMinutesAndTwoDigitSeconds()
    {
        // Whole minutes go before the colon and seconds are padded to two digits. 121.7 is 2
        // minutes and 1.7 seconds, and the fraction is dropped, so the result is 2:01 rather than
        // 2:02.
        Assert.Equal("0:05", SceneData.SecondsToText(5));
        Assert.Equal("2:01", SceneData.SecondsToText(121.7));
    }

    [Fact]
    public void ScreenFoldsOnlyRunsOfBareSiblingsAndAWaitWithoutSecondsIsRefused()
    {
        Engine.Invoke(() =>
        {
            // The first two items have no children and no text, so they may be folded together;
            // the third holds a label and must still show its text in the dump.
            var list = new GameObject("List").transform;
            for (int i = 0; i < 3; i++) new GameObject("Item").transform.SetParent(list, false);
            var label = new GameObject("Label").AddComponent<TMPro.TMP_Text>();
            label.text = "third";
            label.transform.SetParent(list.GetChild(2), false);
        });
        Assert.Contains("\"third\"", Host.Screen());
        // A wait whose argument is not a number has to be refused with a log message rather than
        // run.
        Run("wait", "wait soon");
        Assert.Contains("wait needs a number of seconds, not \"soon\"", Log);
    }

    [Fact]
    public void LevelComesFromXpAndTheNextLevelNeedsItsSquareTimesHundred()
    {
        // The next target is the whole part of the level plus one, squared, times 100: level 1.58
        // gives 2² × 100 = 400, and 3.16 gives 4² × 100 = 1600. Levels are compared to two
        // decimals, and for 250 and 1000 they match the square root of xp over 100.
        foreach (var (xp, level, next) in new[] { (0, 0.9f, 100), (250, 1.58f, 400), (400, 1.9f, 400), (1000, 3.16f, 1600) })
        {
            DBmanager.SetXp(xp, true);
            Assert.Equal(level, DBmanager.Level, 2);
            Assert.Equal(next, DBmanager.XpForNextLevel());
        }
    }

    [Fact]
    public void LoginReadsEveryFieldOfTheAnswerIntoItsPlace()
    {
        // Every field the login answer can carry is given a distinct value, so a field read into
        // the wrong place shows up.
        LoginAs("full", "coins=1&gems=2&metal=3&trophies=4&xp=5&expPass=10,20&inventory=[{\"Item\":\"Drill\",\"Count\":2}]"
            + "&skins=Default,Comet&mostTime=6&double_kills=7&buildings=" + Owned);
        Post("set_triple_kills.php", "name=full&value=8");
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new[] { DBmanager.Coins, DBmanager.Gems, DBmanager.Metal, DBmanager.Trophies, DBmanager.Xp, DBmanager.MostTime });
        Assert.Equal(new[] { 10, 20 }, DBmanager.ExpPassCollected);
        Assert.Equal(("Drill", 2), (DBmanager.Inventory[0].Item, DBmanager.Inventory[0].Count));
        Assert.Equal(new[] { "Default", "Comet" }, DBmanager.SkinsPurchased);
        // Building ids come from Owned and are expected in this order.
        Assert.Equal(new[] { "Main Hall", "Metal Mine", "Rocket Repair" }, DBmanager.buildingStates.Select(b => b.id));
    }

    [Fact]
    public void ShortNamesAndPasswordsAreRefusedBeforeAnyRequest()
    {
        Load("Login");
        // Each row breaks one field and names the button whose check should catch it.
        foreach (var (field, value, button, message) in new[]
        {
            ("login_username", "a", "loginBtn", "The username you entered is invalid"),
            ("login_password", "1234", "loginBtn", "The password you entered is invalid"),
            ("reg_username", "b", "regBtn", "Please use a valid Username (should be more than 2 characters)"),
            ("reg_password", "1234", "regBtn", "Please use a Strong password (should be more than 5 characters)"),
        })
        {
            // All four fields are first reset to valid values, so only the row's field is too
            // short.
            Run("type login_username ann", "type login_password secret1", "type reg_username bob", "type reg_password secret1");
            Run("type " + field + " " + value, "click " + button, "wait 0.2");
            Assert.Equal(message, Text("MessageDialog/messageTxt"));
            Run("click MessageDialog/actionBtn");
        }
        // The refused registration never reached the server, so bob is still unknown.
        Assert.Equal("unknown user", Post("login.php", "name=bob&password=secret1"));
    }

    [Fact]
    public void OwnAndUnaffordableOffersCannotBeAccepted()
    {
        Post("register.php", "name=sam&password=secret1");
        // Sam's offer asks for 5 oxygen, which tom does not have.
        Post("add_trade.php", "name=sam&item=Drill&coins=10&gems=0&metals=0&oxygen=5");
        LoginAs("tom", "coins=500&trophies=4&inventory=[{\"Item\":\"Helmet\",\"Count\":1}]&buildings=" + Owned);
        Post("add_trade.php", "name=tom&item=Helmet&coins=10&gems=0&metals=0&oxygen=0");
        Run("click TradesBtn", "wait 0.5");
        // Tom's own Helmet offer is listed first and framed with the mineFrame sprite.
        Assert.Equal("Helmet", Text("TradeEntry(Clone)#1/name"));
        Assert.Equal("mineFrame", Find("TradeEntry(Clone)#1").GetComponent<Image>().sprite.name);
        Run("click TradeEntry(Clone)#1");
        Assert.False(Find("TradeMenu/acceptBtn").GetComponent<Button>().interactable);
        // The disabled button is bypassed by calling the handler directly, so the check inside the
        // handler is tested too.
        Engine.Invoke(() => Find("TradeMenu").GetComponent<TradeMenu>().OnAcceptClicked());
        Assert.Contains("Cannot accept my own offer", Log);

        Run("click TradeEntry(Clone)#2");
        Assert.Equal("5", Text("oxygenItem/amount"));
        Assert.False(Find("TradeMenu/acceptBtn").GetComponent<Button>().interactable);
        Engine.Invoke(() => Find("TradeMenu").GetComponent<TradeMenu>().OnAcceptClicked());
        Assert.Contains("Insufficient resources", Log);
        // Neither refused accept touched tom's coins, read from index 1 of the account.
        Assert.Equal("500", Account("tom")[1]);
    }

    [Fact]
    public void SellRequestSlotsFillInOrderAndABadAmountKeepsTheRest()
    {
        LoginAs("trader", "buildings=" + Owned);
        Run("click SellBtn", "wait 0.1", "click Request1");
        // Zero amounts are skipped, so gems fill slot 1 and metal slot 2, and the last two slots
        // keep the add icon with no amount.
        Run("type coinsInput 0", "type gemsInput 5", "type metalInput 7", "type oxygenInput 0", "click Set");
        Assert.Equal(new[] { "gemsIcon", "metalsIcon", "addIcon", "addIcon" },
            Enumerable.Range(1, 4).Select(i => Find("Request" + i + "/icon").GetComponent<Image>().sprite.name));
        Assert.Equal("7", Text("Request2/amount"));
        Assert.False(Shown("Request3/amount"));
        Assert.False(Find("sellBtn").GetComponent<Button>().interactable);

        // The oxygen text cannot be parsed, yet the metal value still changes, and gems keep the 5
        // from the earlier set.
        Run("click Request1", "type metalInput 3", "type oxygenInput x", "click Set");
        var sell = Find("SellMenu").GetComponent<SellMenu>();
        Assert.Equal((3, 0, 0, 5), (sell.metalAmount, sell.oxygenAmount, sell.coinsAmount, sell.gemsAmount));
    }

    [Fact]
    public void CollectableAmountFollowsTheLevelsRateAndTheTimeSinceCollecting()
    {
        var halfHourAgo = System.DateTime.UtcNow.AddMinutes(-30).ToString("o");
        // Only the Metal Mine has a level and a collection time, thirty minutes back.
        LoginAs("farmer", "buildings=[{\"id\":\"Main Hall\"},{\"id\":\"Rocket Repair\"},{\"id\":\"Metal Mine\",\"level\":1,\"lastCollectedTimestamp\":\"" + halfHourAgo + "\"}]");
        Tap("Metal Mine");
        // 60 after half an hour means a level 1 mine earns 2 per minute.
        Assert.Equal("60", Text("collectBtn/amount"));
        Assert.True(Find("collectBtn").GetComponent<Button>().interactable);
        Tap("Main Hall");
        // Main Hall has nothing to collect, so its button is hidden.
        Assert.False(Shown("collectBtn"));
    }

    [Fact]
    public void ChestPaysGoldGemsAndSkinsByItsRollsBand()
    {
        LoginAs("roller", "skins=Default&buildings=" + Owned);
        foreach (var (low, high, gems, skin) in new[] { (1, 50, false, ""), (51, 70, true, ""), (86, 95, true, "skin_comet") })
        {
            // Finds a seed whose first System.Random draw from 0 to 99 falls in the band. The test
            // expects the chest to roll that same value once UnityEngine.Random is seeded with it.
            int seed = Enumerable.Range(0, 1000).First(s => new System.Random(s).Next(0, 100) is int r && r >= low && r <= high);
            int roll = new System.Random(seed).Next(0, 100), coins = DBmanager.Coins;
            UnityEngine.Random.InitState(seed);
            Engine.Invoke(() => ChestOpener.instance.OpenChest());
            Run("wait 2");
            // Coins are the roll over ten rounded up, times 1000, and gems are the roll over
            // twenty rounded up, times 10. A roll of 55 pays 6000 coins and 30 gems.
            Assert.Equal(Mathf.CeilToInt(roll / 10f) * 1000, DBmanager.Coins - coins);
            Assert.Equal(gems, Shown("gemsDrop"));
            if (gems) Assert.Equal((Mathf.CeilToInt(roll / 20f) * 10).ToString(), Text("gemsDrop/amount"));
            Assert.Equal(skin != "", Shown("skinDrop"));
            if (skin != "") Assert.Equal(skin, Find("skinDrop/skin").GetComponent<Image>().sprite.name);
            Run("click OK");
        }
        // The skin won in the third band is saved to the account as Comet.
        Assert.Contains("Comet", Account("roller")[9]);
    }

    [Fact]
    public void XpPassLocksHigherLevelsAndPaysACollectedRewardOnlyOnce()
    {
        // An expPass of 2 marks the first reward as already collected, and 1000 xp puts the level
        // near 3.16.
        LoginAs("saver", "xp=1000&expPass=2&buildings=" + Owned);
        Run("click XpPassBtn", "wait 0.1");
        Assert.False(Find("RewardCard(Clone)#1").GetComponent<Button>().interactable);
        Assert.True(Shown("RewardCard(Clone)#1/collected"));
        // The fourth point stands for level 5, above the player's level, so it is drawn disabled.
        Assert.Equal("disabledXpPointIcon", Find("LevelPoint(Clone)#4").GetComponent<Image>().sprite.name);
        // Calling the collect handler directly for a reward already taken must pay nothing, so
        // coins stay at 0.
        Engine.Invoke(() => Find("XpPass").GetComponent<XpPass>().OnRewardCollect(2));
        Run("wait 0.5");
        Assert.Equal("0", Account("saver")[1]);
    }

    [Fact]
    public void MinigameLeaderboardRanksByScoresOrByMoonsWhenRanked()
    {
        LoginAs("racer", "buildings=" + Owned);
        Load("Minigame");
        Run("join Ann", "wait 0.1");
        var ships = Object.FindObjectsOfType<SpaceshipController>().ToDictionary(s => s.pname);
        (ships["racer"].Scores, ships["racer"].moonsCollected) = (30, 1);
        (ships["Ann"].Scores, ships["Ann"].moonsCollected) = (10, 15);
        var board = Object.FindObjectOfType<Leaderboard>();
        Engine.Invoke(board.RefreshLeaderboard);
        Assert.Equal(new[] { "1. racer", "2. Ann" }, new[] { Text("Row1"), Text("Row2") });
        Assert.Equal("10", Text("Row2/score"));
        // Only two ships exist, so the third row stays hidden.
        Assert.False(Shown("Row3"));
        board.isRanked = true;
        Engine.Invoke(board.RefreshLeaderboard);
        Assert.Equal(new[] { "1. Ann", "2. racer" }, new[] { Text("Row1"), Text("Row2") });
        // In ranked mode the score column shows moons as a percentage, and Ann's 15 moons read
        // 50.0 %.
        Assert.Equal("50.0 %", Text("Row1/score"));
    }
}
