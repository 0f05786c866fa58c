/*
 * Walks the shop scenes through full purchases: each test logs in with set resources, drives the
 * menus with Run, and checks the screen text and the stored account. Going by the values the tests
 * expect, account fields are read by index: coins at 1, gems at 2, metal at 3, collected pass
 * rewards at 7, the inventory JSON at 8 and the skins list at 9. Other players and their trades
 * are created with Post before logging in.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The coin shop, item shop, selling, trades, skins, XP pass, level pass, chest, global leaderboard.
public class ShopTests : GameTest
{
    [Fact]
    public void CoinShopTradesGemsForCoinPacksAndSwitchesMenus()
    {
        LoginAs("buyer", "gems=100&buildings=" + Owned);
        Run("click Button_Shop");
        Assert.True(Shown("CoinMenu"));
        Run("click Pack1", "wait 1");
        // Pack1 turns 60 of the 100 gems into 6300 coins.
        Assert.Equal(new[] { "6300", "40" }, Account("buyer").Skip(1).Take(2));
        Assert.Equal("6300", Text("coins"));
        Run("click Gem");
        Assert.True(Shown("GemsMenu"));
        Assert.False(Shown("CoinMenu"));
    }

    [Fact]
    public void ItemShopSellsTheSelectedItemIntoTheInventory()
    {
        LoginAs("shopper", "coins=400&gems=5&buildings=" + Owned);
        Run("click ItemShopBtn", "wait 0.1", "click Helmet");
        Assert.Equal("Helmet", Text("ItemShop/itemTxt"));
        Assert.Equal("400", Text("ItemShop/priceTxt"));
        Run("click buyBtn", "wait 1");
        var account = Account("shopper");
        // The 400-coin Helmet leaves coins at 0, and gems are expected at 0 as well.
        Assert.Equal(new[] { "0", "0" }, account.Skip(1).Take(2));
        Assert.Equal("[{\"Item\":\"Helmet\",\"Count\":1}]", account[8]);
        // With no coins left, the buy button is disabled.
        Assert.False(Find("buyBtn").GetComponent<Button>().interactable);
    }

    [Fact]
    public void SellMenuPutsAnInventoryItemOnTheMarketForTheAskedPrice()
    {
        LoginAs("seller", "coins=500&gems=6&inventory=[{\"Item\":\"Helmet\",\"Count\":2}]&buildings=" + Owned);
        Run("click SellBtn", "wait 0.1");
        Assert.Equal("icon_helmet", Find("Slot1/img").GetComponent<Image>().sprite.name);
        // Only one item type is owned, so the second slot cannot be picked.
        Assert.False(Find("Slot2").GetComponent<Button>().interactable);
        Run("click Slot1", "click Request1", "type coinsInput 100", "click Set");
        Assert.Equal("icon_helmet", Find("selectedItemImg").GetComponent<Image>().sprite.name);
        Assert.Equal("100", Text("Request1/amount"));
        Run("click sellBtn", "wait 1");
        // The listing carries the seller, the item and the asked coins, and one of the two helmets
        // leaves the inventory.
        Assert.Contains("\"seller\":\"seller\",\"item\":\"Helmet\",\"coins\":100", Post("get_trades.php", ""));
        Assert.Equal("[{\"Item\":\"Helmet\",\"Count\":1}]", Account("seller")[8]);
        // Buys a second Helmet with 400 of the 500 coins, so the inventory again holds two, then
        // reopens the sell menu.
        Run("click CloseSell", "click ItemShopBtn", "wait 0.1", "click Helmet", "click buyBtn", "wait 1", "click CloseItemShop");
        // Clearing the log limits the next check to what reopening the menu writes.
        log.GetStringBuilder().Clear();
        Run("click SellBtn");
        Assert.True(Find("Slot1").GetComponent<Button>().interactable);
        Assert.DoesNotContain("NEED MORE SLOTS", Log);
    }

    [Fact]
    public void TradeMarketListsOffersAndAcceptingPaysTheSeller()
    {
        Post("register.php", "name=sam&password=secret1");
        Post("add_trade.php", "name=sam&item=Helmet&coins=100&gems=0&metals=0&oxygen=0");
        LoginAs("tom", "coins=500&buildings=" + Owned);
        Run("click TradesBtn", "wait 0.5");
        Assert.Equal("Helmet", Text("TradeEntry(Clone)/name"));
        Run("click TradeEntry(Clone)");
        Assert.Equal("sam", Text("TradeMenu/sellerNameTxt"));
        Assert.Equal("100", Text("coinsItem/amount"));
        // The offer asks for no gems, so the gems line is hidden.
        Assert.False(Shown("gemsItem"));
        // Accepting moves 100 coins from tom to sam, removes the trade and puts the Helmet in
        // tom's inventory.
        Run("click TradeMenu/acceptBtn", "wait 1");
        Assert.Equal("400", Account("tom")[1]);
        Assert.Equal("100", Account("sam")[1]);
        Assert.Equal("0 results", Post("get_trades.php", ""));
        Assert.Contains("Helmet", Account("tom")[8]);
    }

    [Fact]
    public void RocketRepairOpensTheSkinShopToBuyAndEquipASkin()
    {
        LoginAs("pilot", "metal=500&skins=Default&buildings=" + Owned);
        Tap("Rocket Repair");
        // The first visit picks the Comet skin and closes without buying, and the scene is
        // reloaded before the real purchase.
        Run("click repairRocketsBtn", "click SkinItem(Clone)#2", "click CloseSkins");
        Load("GameScene");
        Tap("Rocket Repair");
        Run("click repairRocketsBtn");
        Assert.Equal("300", Text("Buy/price"));
        Run("click Buy", "wait 1");
        // The 300 metal price comes out of 500.
        Assert.Equal("200", Account("pilot")[3]);
        Assert.Equal("Default,Comet", Account("pilot")[9]);
        Run("click SkinItem(Clone)#2", "click Equip");
        // Equipping stores the skin name in PlayerPrefs and disables the button for the skin
        // already worn.
        Assert.Equal("Comet", PlayerPrefs.GetString("shipSkin"));
        Assert.False(Find("Equip").GetComponent<Button>().interactable);
    }

    [Fact]
    public void XpPassListsRewardsByLevelAndPaysAnUnlockedOne()
    {
        LoginAs("climber", "xp=1000&buildings=" + Owned);
        Run("click XpPassBtn", "wait 0.1");
        // At 1000 xp the level is about 3.16, so the third reward stays locked while the first
        // pays 1,000 coins.
        Assert.Equal(new[] { "1", "2", "3", "5" }, Enumerable.Range(1, 4).Select(i => Text("LevelPoint(Clone)#" + i + "/level")));
        Assert.Equal(new[] { "1,000", "50", "" }, Enumerable.Range(1, 3).Select(i => Text("RewardCard(Clone)#" + i + "/amount")));
        Assert.False(Find("RewardCard(Clone)#3").GetComponent<Button>().interactable);
        Run("click RewardCard(Clone)#1", "wait 1");
        Assert.Equal("1000", Account("climber")[1]);
        // Collecting the first reward records 2 in the pass field.
        Assert.Equal("2", Account("climber")[7]);
        Assert.True(Shown("RewardCard(Clone)#1/collected"));
    }

    [Fact]
    public void LevelPassPaysGemsForEachTenLevelsReached()
    {
        LoginAs("veteran", "xp=10000&gems=1&buildings=" + Owned);
        // The pass is opened, closed, free gems are claimed in the shop, and then the pass is
        // opened again; the second opening must not throw.
        Run("click ExpPassBtn", "wait 0.1", "click CloseExpPass", "click Button_Shop", "click Gem", "click FreeGems", "wait 1", "click ExpPassBtn");
        Assert.Equal("Reach Level 10", Text("Pass1/title"));
        // 10000 xp reaches level 10, halfway to the second pass at 20.
        Assert.Equal("10 / 20", Text("Pass2/progress/progressTxt"));
        Assert.False(Find("Pass2/collect").GetComponent<Button>().interactable);
        Run("click Pass1/collect", "wait 1");
        // Collecting Pass1 brings the gems stored after the free gems to 1006 and records 10 as
        // collected.
        Assert.Equal("1006", Account("veteran")[2]);
        Assert.Equal("10", Account("veteran")[7]);
        Assert.False(Shown("Pass1/collect"));
        Assert.DoesNotContain("NullReferenceException", Log);
    }

    [Fact]
    public void ChestRewardOpensTheChestAndPaysWhatItShows()
    {
        // At 2600 xp the third reward, which opens the chest, is unlocked.
        LoginAs("lucky", "xp=2600&skins=Default&buildings=" + Owned);
        Run("click XpPassBtn", "wait 0.1", "click RewardCard(Clone)#3");
        Assert.True(Shown("ChestPopup"));
        // The OK button appears only after a wait.
        Assert.False(Shown("ChestPopup/OK"));
        Run("wait 2");
        Assert.True(Shown("ChestPopup/OK"));
        int gold = int.Parse(Text("goldDrop/amount").Replace(",", ""));
        Assert.True(gold >= 1000);
        // The player starts with no coins, so the account must hold exactly the gold shown.
        Assert.Equal(gold.ToString(), Account("lucky")[1]);
        Run("click OK");
        Assert.False(Shown("ChestPopup"));
    }

    [Fact]
    public void GlobalLeaderboardRanksPlayersByTrophies()
    {
        foreach (var (name, trophies) in new[] { ("ace", 50), ("bee", 30) })
        {
            Post("register.php", "name=" + name + "&password=secret1");
            Post("set_trophies.php", "name=" + name + "&trophies=" + trophies);
        }
        LoginAs("me", "trophies=10&buildings=" + Owned);
        Run("click LeaderboardBtn", "wait 0.5");
        // Rows come out by trophies, highest first: ace, bee, then the logged-in player.
        Assert.Equal(new[] { "ace", "bee", "me" }, Enumerable.Range(1, 3).Select(i => Text("Row(Clone)#" + i + "/usernameTxt")));
        Assert.Equal("first", Find("Row(Clone)#1/img_place").GetComponent<Image>().sprite.name);
        Assert.Equal("10", Text("Row(Clone)#3/trophiesTxt"));
        // The template row under Rows stays hidden, and only its clones are shown.
        Assert.False(Shown("Rows/Row"));
    }
}
