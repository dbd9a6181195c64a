/*
 * Drives the game through the GameTest host and checks the result dialog, revive, skip, the trial
 * skin offer and its expiry, the wrap past the last level, the weighted config pick and the pass
 * popup rhythm. Each test starts the host, either plainly or through StartAt. It then runs
 * scripted clicks, swipes, waits and ad outcomes through Play, and only afterwards reads Player,
 * PopupMan, the labels and the dialog stack. In the multiply, revive and skip tests an "ad closed"
 * step leaves state as it was, while "ad watched" grants the effect.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The result dialog, revive, skip and the pass popups.
public class ResultTests : GameTest
{
    [Fact]
    public void ClaimingAWinAddsTheRewardAndOpensTheNextLevel()
    {
        Host.Start();
        WinLevel();
        // The reward label is read before the claim; claiming then adds the same 20 to
        // Player.diamonds and to the HUD, and the start label moves on to level 2.
        Assert.Equal("+20", Label("lblReward"));
        Play("click ResultComponent.ClaimClicked");
        Assert.Equal(20, Player.diamonds);
        Assert.Equal("20", Label("Diamonds"));
        Assert.Equal("2", Label("startLevelText"));
    }

    [Fact]
    public void MultiplyingAWinNeedsTheVideo()
    {
        // Seeding UnityEngine.Random fixes the draws this test makes, so the multiplier read below
        // is the same on every run.
        UnityEngine.Random.InitState(3);
        Host.Start();
        WinLevel();
        Play("click ResultComponent.MultiClaimClicked", "ad closed");
        // With the ad closed nothing is granted: diamonds stay at 0 and only the result dialog is
        // open.
        Assert.Equal((0, "dialogs: ResultView"), (Player.diamonds, Dialogs()));
        Play("click ResultComponent.MultiClaimClicked", "ad watched");
        Assert.Equal("dialogs: ResultView, SlotView", Dialogs());
        Play("wait 3");
        // The multiplier is read after the 3-second wait, with the label's first character dropped
        // before parsing; a multiplier of 3 must then give 20 * 3 = 60 diamonds.
        var multi = int.Parse(Label("lblMulti").Substring(1));
        Play("wait 1");
        Assert.InRange(multi, 2, 5);
        Assert.Equal(20 * multi, Player.diamonds);
        Assert.Equal("2", Label("startLevelText"));
    }

    [Fact]
    public void ReviveNeedsTheVideoAndPutsTheBlockBack()
    {
        Host.Start();
        // Swiping right, then back, and waiting a second ends the level as a loss; the first
        // revive's ad is closed, so the lose node must still show.
        Play("click GameView.OnStartClicked", "swipe right", "swipe back", "wait 1", "click ResultComponent.ReviveClicked", "ad closed");
        Assert.True(Shown("loseNode"));
        Play("click ResultComponent.ReviveClicked", "ad watched");
        Assert.Equal("dialogs:", Dialogs().TrimEnd());
        // After a watched ad no dialog is left and the block is back at (1,1,0), where it stood
        // before the losing swipe; a left swipe then moves the block and the camera one unit in
        // -x, so play has resumed.
        AssertAt(new Vector3(1, 1, 0), Block.transform.position);
        var camera = Camera.main.transform.position;
        Play("swipe left");
        AssertAt(new Vector3(0, 1, 0), Block.transform.position);
        AssertAt(camera - Vector3.right, Camera.main.transform.position);
    }

    [Fact]
    public void RetryOpensTheSameLevelWithTheSkipButton()
    {
        Host.Start();
        // Retry reopens level 1 with the skip button hidden; it appears only once start is clicked
        // again.
        Play("click GameView.OnStartClicked", "swipe back", "wait 1", "click ResultComponent.RetryClicked");
        Assert.Equal(("1", false), (Label("startLevelText"), Shown("skipNode")));
        Play("click GameView.OnStartClicked");
        Assert.True(Shown("skipNode"));
    }

    [Fact]
    public void SkipOpensTheNextLevelForAVideoElsePlayGoesOn()
    {
        Host.Start();
        Play("click GameView.OnStartClicked", "swipe back", "wait 1", "click ResultComponent.RetryClicked", "click GameView.OnStartClicked");
        // While the skip ad is pending a swipe leaves the block at (0,1,0); once the ad is closed
        // the same swipe moves it to (1,1,0).
        Play("click GameView.OnSkipClicked", "swipe right");
        AssertAt(new Vector3(0, 1, 0), Block.transform.position);
        Play("ad closed", "swipe right");
        AssertAt(new Vector3(1, 1, 0), Block.transform.position);
        Play("click GameView.OnSkipClicked", "ad watched");
        Assert.Equal((2, "2"), (Player.level, Label("startLevelText")));
    }

    [Fact]
    public void EveryThirdResultAboveLevelTwoOffersATrialSkin()
    {
        // Level 3 with resultCount preset to 2 makes this win the third result, which opens the
        // box view next to the result dialog.
        StartAt(3);
        PopupMan.Instance.resultCount = 2;
        WinLevel();
        Assert.Equal("dialogs: ResultView, BoxView", Dialogs());
        Play("click GetItemComponent.OnWatchAdsClicked", "ad watched");
        var skin = Player.currentSkinId;
        Assert.NotEqual(1, skin);
        Assert.True(PlayerMan.Instance.IsExperienceSkin(skin));
        // The trial ends between 43,100,000 and 43,200,000 ms from now, that is 12 hours with 100
        // seconds of slack.
        Assert.InRange(PlayerMan.Instance.GetSkinTime(skin) - Utils.Instance.GetTotalMillionSeconds(DateTime.Now), 43_100_000, 43_200_000);
    }

    static void StartWithExpiredSkin()
    {
        // The save wears skin 3 with an end time of 1000 in skinTimeMap, so the start opens the
        // box view straight away.
        PlayerPrefs.SetString("player_key", "{\"level\":2,\"currentSkinId\":3,\"skinMap\":{\"1\":true,\"3\":true},\"skinTimeMap\":{\"3\":1000}}");
        Host.Start();
        Assert.Equal("dialogs: BoxView", Dialogs());
    }

    [Fact]
    public void AnExpiredTrialSkinIsKeptForAVideoElseTakenBack()
    {
        StartWithExpiredSkin();
        Play("click GetItemComponent.OnWatchAdsClicked", "ad watched");
        // Watching keeps skin 3 and removes its end time, so it is no longer a trial.
        Assert.Equal((3, true, false), (Player.currentSkinId, PlayerMan.Instance.HasSkin(3), Player.skinTimeMap.ContainsKey(3)));
        EngineLoop.Reset();
        // The loop is reset and the data path changed before the same save is loaded again for the
        // close case.
        Application.persistentDataPath += "-2";
        StartWithExpiredSkin();
        Play("click GetItemComponent.CloseClicked");
        // Closing instead puts skin 1 back and drops both ownership of skin 3 and its end time.
        Assert.Equal((1, false, false), (Player.currentSkinId, PlayerMan.Instance.HasSkin(3), Player.skinTimeMap.ContainsKey(3)));
    }

    [Fact]
    public void WinningTheLastLevelGoesRoundAgain()
    {
        // After the claim at level 21 a notice reads All levels completed!; after OK the start
        // label reads 22 and 5 Grid objects are counted.
        StartAt(21);
        WinLevel();
        Play("click ResultComponent.ClaimClicked");
        Assert.Equal("All levels completed!", Label("lbInfo"));
        Play("click NoticeComponent.OkClicked");
        Assert.Equal(("22", 5), (Label("startLevelText"), Count("Grid")));
    }

    [Fact]
    public void RandomConfigRowsFollowTheirCumulativeWeights()
    {
        // The third column holds 0 and 100, and the value 9 of the second row is returned; in the
        // next case neither row's third column is above 0, and row 0's value 3 comes back.
        Assert.Equal(9, GameMan.Instance.GetRandomCfg(new[,] { { 1, 1, 0 }, { 9, 9, 100 } }));
        // Weights that never reach the roll fall back to row 0.
        Assert.Equal(3, GameMan.Instance.GetRandomCfg(new[,] { { 3, 3, 0 }, { 9, 9, 0 } }));
    }

    [Fact]
    public void PassPopupsComeEveryThirdResultTwiceThenResetAfterTen()
    {
        StartAt(3);
        // Each of the 21 steps raises the result count and then asks for a pass popup; popups come
        // at 3 and 6, none from 9 to 18, and again at 21.
        var shown = Enumerable.Range(1, 21).Where(i =>
        {
            PopupMan.Instance.AddResultCount();
            return PopupMan.Instance.TryShowPassPopup(null);
        });
        Assert.Equal(new[] { 3, 6, 21 }, shown.ToArray());
    }
}
