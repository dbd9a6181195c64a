/*
 * Tests the key box that opens on a win. OpenBox saves a level 2 player holding three keys, starts
 * the game and wins, which leaves the box dialog over the win dialog. The tests then open chests
 * by clicks, ask a video for more keys through ad commands and close the box. Others check the
 * reward list and the random chest pick directly on GameMan. Each test begins on GameTest's reset
 * engine, its own save folder and seed 1, so the random counts repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The key box.
public class BoxTests : GameTest
{
    static void OpenBox()
    {
        // Level 2's key was taken before, so the three keys stay three.
        PlayerPrefs.SetString("player_key", "{\"level\":2,\"currentKeyCount\":3,\"keyCollectedMap\":{\"2\":true}}");
        Host.Start();
        WinLevel();
        Assert.Equal("dialogs: ResultView, KeyBoxView", Dialogs());
    }

    [Fact]
    public void ThreeKeysOpenNineChestsAboveTheWin()
    {
        OpenBox();
        Assert.Equal(9, Object.FindObjectsOfType<BoxItemComponent>().Length);
        Assert.Equal("3", Label("lblKeys"));
        Assert.False(Shown("moreKeysNode"));
    }

    [Fact]
    public void AChestSpendsOneKeyAndGrantsItsReward()
    {
        OpenBox();
        Play("click BoxItemComponent#2.BoxClicked");
        var reward = Label("lbCount");
        Assert.Equal((2, "2"), (Player.currentKeyCount, Label("lblKeys")));
        // The reward is either diamonds, read from the label after its first character, or a skin,
        // which leaves two skins owned.
        Assert.True(Player.diamonds == int.Parse(reward.Substring(1)) || Player.skinMap.Count(s => s.Value) == 2);
        // Of these four clicks only #3 and #4 open a chest: #2 is already open, and #5 comes after
        // the keys have run out, so three keys give three chests.
        Play("click BoxItemComponent#2.BoxClicked", "click BoxItemComponent#3.BoxClicked", "click BoxItemComponent#4.BoxClicked", "click BoxItemComponent#5.BoxClicked");
        Assert.Equal((0, 3), (Player.currentKeyCount, GameMan.Instance.unlockBoxCount));
        Assert.True(Shown("moreKeysNode"));
    }

    [Fact]
    public void AVideoGivesThreeMoreKeys()
    {
        OpenBox();
        Play("click BoxItemComponent#1.BoxClicked", "click BoxItemComponent#2.BoxClicked", "click BoxItemComponent#3.BoxClicked");
        // A closed video gives no keys; only a watched one adds three.
        Play("click BoxComponent.MoreKeysClicked", "ad closed");
        Assert.Equal(0, Player.currentKeyCount);
        Play("click BoxComponent.MoreKeysClicked", "ad watched");
        Assert.Equal((3, "3"), (Player.currentKeyCount, Label("lblKeys")));
        Play("click BoxItemComponent#4.BoxClicked");
        Assert.Equal(4, GameMan.Instance.unlockBoxCount);
    }

    [Fact]
    public void ClosingGoesBackToTheWin()
    {
        OpenBox();
        Play("click BoxComponent.CloseClicked");
        Assert.Equal("dialogs: ResultView", Dialogs());
        Play("click ResultComponent.ClaimClicked");
        Assert.Equal("3", Label("startLevelText"));
    }

    [Fact]
    public void BoxRewardsAreOneSkinTwoAndSix()
    {
        Host.Start();
        // The first reward is a skin the player lacks, the next two come from boxReward2 and the
        // last six from boxReward3; once every skin is owned, the first becomes 500 diamonds.
        var rewards = GameMan.Instance.GetBoxRewards();
        Assert.Equal(9, rewards.Count);
        Assert.Equal(ItemType.SKIN, rewards[0].type);
        Assert.False(PlayerMan.Instance.HasSkin(rewards[0].skinConfig.id));
        var box = ConfigMan.Instance.boxRewarConfig;
        Assert.All(rewards.Skip(1).Take(2), r => Assert.Contains(r, box.boxReward2));
        Assert.All(rewards.Skip(3), r => Assert.Contains(r, box.boxReward3));
        foreach (var skin in ConfigMan.Instance.skinConfigs) PlayerMan.Instance.SetClaimedSkin(skin.id);
        var first = GameMan.Instance.GetBoxRewards()[0];
        Assert.Equal((ItemType.DIAMOND, 500), (first.type, first.count));
    }

    [Fact]
    public void RandomBoxRemovesWhatItGivesAndHoldsChestZeroBackEarly()
    {
        Host.Start();
        // Over 1000 fresh two-config pools, counts how often RandomBox hands out the first one,
        // and checks that the config it gives is removed from the pool.
        int ChestZero(int unlocked) => Enumerable.Range(0, 1000).Count(_ =>
        {
            var zero = new BoxConfig();
            GameMan.Instance.boxConfigs = new List<BoxConfig> { zero, new BoxConfig() };
            GameMan.Instance.unlockBoxCount = unlocked;
            var given = GameMan.Instance.RandomBox();
            Assert.DoesNotContain(given, GameMan.Instance.boxConfigs);
            return given == zero;
        });
        // With no chest opened the first config comes about a quarter of the time; after six
        // openings it is about as likely as the other.
        Assert.InRange(ChestZero(0), 200, 300);
        Assert.InRange(ChestZero(6), 450, 550);
    }
}
