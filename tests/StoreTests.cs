/*
 * Exercises the skin store: the reminder, buying a random skin, the video routes when diamonds run
 * short or are wanted, wearing owned skins, price steps and the analytics for diamond changes.
 * Diamonds are preset with StartAt or added through PlayerMan.AddDiamonds, and the store is opened
 * with the GameView skin click before any store click.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The skin store, lack of diamonds, and the diamond counter.
public class StoreTests : GameTest
{
    [Fact]
    public void OpeningTheStoreHidesTheReminderUntilTheDiamondsCoverThePrice()
    {
        Host.Start();
        // The reminder shows at start and hides once the store opens; it returns when diamonds
        // reach the 300 price, with 299 keeping it off and one more turning it on.
        Assert.True(Shown("newSkinReminder"));
        Play("click GameView.OnSkinClicked");
        Assert.Equal(("dialogs: StoreView", false), (Dialogs(), Shown("newSkinReminder")));
        PlayerMan.Instance.AddDiamonds(299, "test", "", 0);
        Assert.False(Shown("newSkinReminder"));
        PlayerMan.Instance.AddDiamonds(1, "test", "", 0);
        Assert.True(Shown("newSkinReminder"));
    }

    [Fact]
    public void BuyingASkinWearsItTakesThePriceAndRaisesIt()
    {
        StartAt(2, diamonds: 350);
        Play("click GameView.OnSkinClicked");
        Assert.Equal("300", Label("lblCost"));
        // With 350 diamonds the 300 price is paid, leaving 50; a skin other than skin 1 is owned
        // and worn, and the next price is 600.
        Host.Click("StoreComponent.RandomClicked");
        Assert.NotEqual(1, Player.currentSkinId);
        Assert.True(PlayerMan.Instance.HasSkin(Player.currentSkinId));
        Assert.Equal((50, "600"), (Player.diamonds, Label("lblCost")));
        Assert.Contains($"{Player.currentSkinId}:worn", Label("lblSkins"));
        // The counter runs down from the old total.
        EngineLoop.Run(0.2f);
        Assert.InRange(int.Parse(Label("Diamonds")), 51, 349);
        // 0.6 seconds after the purchase the counter has reached the new total.
        EngineLoop.Run(0.4f);
        Assert.Equal("50", Label("Diamonds"));
    }

    [Fact]
    public void WithoutEnoughDiamondsAVideoPaysTwoFifthsOfThePrice()
    {
        StartAt(2);
        Play("click GameView.OnSkinClicked", "click StoreComponent.RandomClicked");
        // With no diamonds the random buy opens the lack dialog, which offers 120, that is 2/5 of
        // the 300 price.
        Assert.Equal(("dialogs: StoreView, LackDiamondsView", "+120"), (Dialogs(), Label("diamondText")));
        Play("click LackDiamondsComponent.OkClicked", "ad watched");
        Assert.Equal("+120", Label("itemCount"));
        // The diamonds land only when the reward dialog is confirmed; closing the lack dialog then
        // leaves only the store.
        Play("click GetItemComponent.OkClicked");
        Assert.Equal(120, Player.diamonds);
        Play("click LackDiamondsComponent.CloseClicked");
        Assert.Equal("dialogs: StoreView", Dialogs());
    }

    [Fact]
    public void DiamondsForAVideoAreTheAmountTheSpinSettlesOn()
    {
        StartAt(2);
        Play("click GameView.OnSkinClicked", "click StoreComponent.WatchAdsClicked", "ad closed");
        Assert.Equal(("dialogs: StoreView", 0), (Dialogs(), Player.diamonds));
        // After a watched ad and 3 seconds the spin label holds the amount, read with its first
        // character dropped; one second later the reward shows that same amount.
        Play("click StoreComponent.WatchAdsClicked", "ad watched", "wait 3");
        var amount = Label("lblMulti").Substring(1);
        Play("wait 1");
        Assert.Equal("+" + amount, Label("itemCount"));
        Play("click GetItemComponent.OkClicked");
        Assert.Equal(int.Parse(amount), Player.diamonds);
    }

    [Fact]
    public void OnlyAnOwnedSkinCanBeWorn()
    {
        StartAt(2);
        PlayerMan.Instance.SetClaimedSkin(4);
        // Skin 4 is claimed, so it can be worn; skin 5 is not owned, so clicking it leaves the
        // wearer in skin 1.
        Play("click GameView.OnSkinClicked", "click StoreComponent.SkinClicked 4");
        Assert.Equal(4, Player.currentSkinId);
        Play("click StoreComponent.SkinClicked 5", "click StoreComponent.SkinClicked 1");
        Assert.Equal(1, Player.currentSkinId);
        Play("click StoreComponent.SkinClicked 5");
        Assert.Equal(1, Player.currentSkinId);
    }

    [Fact]
    public void PricesRiseBy300To1500AndNoSkinIsLeftOnceAllAreOwned()
    {
        Host.Start();
        // The price rises by 300 for each random skin bought, up to 1500: counts 0, 2 and 4 give
        // 300, 900 and 1500, and 9 stays at 1500.
        var costs = new[] { 0, 2, 4, 9 }.Select(n => { Player.randomSkinCount = n; return StoreMan.Instance.GetRandomCostDiamonds(); });
        Assert.Equal(new[] { 300, 900, 1500, 1500 }, costs.ToArray());
        var skins = ConfigMan.Instance.skinConfigs;
        foreach (var skin in skins) PlayerMan.Instance.SetClaimedSkin(skin.id);
        // Once every configured skin is claimed, no random skin is left and all count as unlocked.
        Assert.Null(GameMan.Instance.GetRandomSkinCfg(skins));
        Assert.True(GameMan.Instance.IsSkinAllUnlocked(skins));
    }

    [Fact]
    public void DiamondChangesAreReportedAsEarnedOrSpent()
    {
        Host.Start();
        var events = AnalyseManager.Instance.events;
        PlayerMan.Instance.AddDiamonds(30, "pass_level", "", 0);
        PlayerMan.Instance.AddDiamonds(-10, "x", "skin", 1);
        PlayerMan.Instance.AddDiamonds(-5, "x", "", 0);
        // Positive amounts are logged as earn with their reason; negative ones as spend with type,
        // count and the amount as a positive number, and an empty type as unknown_reason. The
        // balance is 30 - 10 - 5 = 15.
        Assert.Equal(new[] { "earn pass_level 30", "spend skin x1 10", "spend unknown_reason x0 5" }, events.Skip(events.Count - 3));
        Assert.Equal(15, Player.diamonds);
    }
}
