/*
 * Tests play from the start of a level to its win or failure: the opening screen and the save,
 * rolls by swipes and by direct calls, cleared tiles, collected keys, the timed gold level, and
 * the time, level-config and old-save rules beneath them. Each test starts the game with
 * Host.Start or StartAt and runs frames through Host commands or EngineLoop. Positions are
 * compared within 1e-3, and the seeds each test sets make tile and key spots repeatable.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The start, playing a level, the key, the gold level and the save.
public class PlayTests : GameTest
{
    [Fact]
    public void StartOpensLevelOneForANewPlayer()
    {
        Host.Start();
        Assert.Equal("GameScene", Scene);
        Assert.Equal(1, Player.level);
        Assert.Contains("Login", AnalyseManager.Instance.events);
        Assert.True(AdsManager.Instance.IsRewardVideoReady());
        Assert.Equal("bottom", AdsManager.Instance.banner);
        Assert.Equal(("1", "2"), (Label("startLevelText"), Label("endLevelText")));
        Assert.True(Shown("tapToStart"));
        AssertAt(new Vector3(0, 1, 0), Block.transform.position);
        // Six cells; the one under the block is cleared at once.
        Assert.Equal(5, Count("Grid"));
    }

    [Fact]
    public void SavesAreKeptAcrossARestart()
    {
        Host.Start();
        PlayerMan.Instance.SetLevel(3);
        PlayerMan.Instance.AddDiamonds(45, "test", "", 0);
        PlayerMan.Instance.AddCurrentKeyCount();
        // The second start is expected to read back the level, diamonds and key that were saved
        // before the engine reset.
        EngineLoop.Reset();
        Host.Start();
        Assert.Equal((3, 45, 1), (Player.level, Player.diamonds, Player.currentKeyCount));
        Assert.Equal("3", Label("startLevelText"));
    }

    [Fact]
    public void TapToStartMovesTheCameraToTheBlockAndFollowsIt()
    {
        Host.Start();
        var camera = Camera.main.transform;
        Assert.False(Shown("handGuide"));
        Play("click GameView.OnStartClicked");
        Assert.True(Shown("handGuide"));
        Assert.False(Shown("tapToStart"));
        Assert.Equal(Block.transform.position.x, camera.position.x);
        var offset = camera.position - Block.transform.position;
        Play("swipe right");
        AssertAt(new Vector3(1, 1, 0), Block.transform.position);
        AssertAt(offset, camera.position - Block.transform.position);
    }

    [Fact]
    public void ARollTurnsTheBlockOntoTheNextCellAndClearsIt()
    {
        Host.Start();
        Play("click GameView.OnStartClicked");
        var vibrations = Handheld.vibrations;
        View.MovePlayer("right");
        // A roll takes longer than 0.24 s and is finished by 0.28 s.
        EngineLoop.Run(0.24f);
        Assert.True(Block.transform.position.x < 1);
        EngineLoop.Run(0.04f);
        AssertAt(new Vector3(1, 1, 0), Block.transform.position);
        // Exactly 90° about z, the bottom right edge as pivot.
        AssertAt(Vector3.right, Block.transform.rotation * Vector3.up);
        Assert.Equal(4, Count("Grid"));
        // Two of the six cells are gone, the start cell and the one rolled onto, so the bar reads
        // 2 / 6.
        Assert.Equal(2 / 6f, Find<UnityEngine.UI.Image>().fillAmount, 3);
        Assert.Single(AudioSource.played, "rotate_around");
        Assert.Equal(vibrations + 1, Handheld.vibrations);
    }

    [Fact]
    public void SmallMovesAndOpenDialogsRollNothing()
    {
        Host.Start();
        Play("click GameView.OnStartClicked");
        // A 3-pixel move is too small to roll; SetTouches with no argument lifts the finger.
        Input.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(3, 0) });
        EngineLoop.Run(0.5f);
        Input.SetTouches();
        AssertAt(new Vector3(0, 1, 0), Block.transform.position);
        // With a notice dialog open, even a full swipe rolls nothing.
        NoticeComponent.CreateAndPopYes("notice", null);
        Play("swipe right");
        AssertAt(new Vector3(0, 1, 0), Block.transform.position);
    }

    [Fact]
    public void AHeldSwipeKeepsRollingFromLevelThree()
    {
        Host.Start();
        // At level 1 a swipe held for 0.3 s rolls once; from level 3 the same hold rolls twice.
        Play("click GameView.OnStartClicked", "swipe right hold 0.3");
        Assert.Equal(1, Block.transform.position.x, 3);
        EngineLoop.Reset();
        StartAt(3);
        var x = Block.transform.position.x;
        Play("click GameView.OnStartClicked", "swipe right hold 0.3");
        Assert.Equal(x + 2, Block.transform.position.x, 3);
    }

    /// <summary>
    /// Five rolls that take the block over the five cells left after the start cell.
    /// </summary>
    static readonly string[] ClearLevelOne = { "swipe right", "swipe front", "swipe left", "swipe left", "swipe back" };

    [Fact]
    public void ClearingEveryTileWinsTheLevel()
    {
        Host.Start();
        var overview = Camera.main.transform.position;
        Play("click GameView.OnStartClicked");
        Play(ClearLevelOne);
        Assert.Equal(0, Count("Grid"));
        Play("wait 3");
        // After the win the camera is back where it stood before the tap.
        AssertAt(overview, Camera.main.transform.position);
        Assert.True(Shown("successEffect"));
        Assert.Equal(2, Player.level);
        Assert.Contains("\"level\":2", PlayerPrefs.GetString("player_key"));
        Assert.Equal("dialogs: ResultView", Dialogs());
        Assert.True(Shown("winNode"));
    }

    [Fact]
    public void RollingOffTheBoardFailsTheLevel()
    {
        Host.Start();
        Play("click GameView.OnStartClicked", "swipe back");
        var camera = Camera.main.transform.position;
        // The block falls below the board while the camera stays where it was after the roll.
        Play("wait 1");
        Assert.True(Block.transform.position.y < 0);
        AssertAt(camera, Camera.main.transform.position);
        Assert.Equal(1, GameMan.Instance.GetFailCount());
        Assert.True(Shown("loseNode"));
    }

    [Fact]
    public void ClearingTheKeysTileCollectsItOnce()
    {
        // Seed 7 puts the key at (1, 2, 0), so the first roll right takes it.
        UnityEngine.Random.InitState(7);
        Host.Start();
        AssertAt(new Vector3(1, 2, 0), Object.FindObjectsOfType<GridComponent>().First(g => g.CompareTag("Key")).transform.position);
        Play("click GameView.OnStartClicked", "swipe right", "wait 0.2");
        Assert.Equal(0, Count("Key"));
        Assert.Equal(1, Player.currentKeyCount);
        Assert.True(Shown("key1"));
        Assert.Contains("\"currentKeyCount\":1", PlayerPrefs.GetString("player_key"));
        // After a failure and a retry the collected key does not come back.
        Play("swipe back", "wait 1", "click ResultComponent.RetryClicked");
        Assert.Equal(0, Count("Key"));
    }

    [Fact]
    public void AboveLevelTwentyAKeyBesideTheBoardIsCollectedByRollingOntoIt()
    {
        UnityEngine.Random.InitState(7);
        StartAt(21);
        // At level 21 the key sits off the board at (-2, 1.3, 2.5); a roll left and then a roll
        // back reach it.
        AssertAt(new Vector3(-2, 1.3f, 2.5f), Object.FindObjectsOfType<GridComponent>().First(g => g.CompareTag("Key")).transform.position);
        Play("click GameView.OnStartClicked", "swipe left", "swipe back");
        Assert.Equal(1, Player.currentKeyCount);
    }

    [Fact]
    public void AGoldLevelCountsCoinsForThirtySeconds()
    {
        StartAt(5);
        Assert.True(Count("Gold") > 0);
        Assert.Equal(0, Count("Grid"));
        Play("click GameView.OnStartClicked");
        Assert.Equal("00:29", Label("lblCountDown"));
        var coins = Count("Gold");
        Play("swipe right");
        Assert.Equal(coins - 1, Count("Gold"));
        // When the 30 s run out no dialog is open yet; the win dialog opens within four more
        // seconds.
        Play("wait 29");
        Assert.Equal("dialogs:", Dialogs().TrimEnd());
        Play("wait 4");
        Assert.Equal("dialogs: ResultView", Dialogs());
        // The coin under the block at the start counts too.
        Assert.Equal("+22", Label("lblReward"));
        // A roll off the board that ends as the time runs out wins the level once.
        EngineLoop.Reset();
        StartAt(5);
        Play("click GameView.OnStartClicked");
        while (Label("lblCountDown") != "00:00") EngineLoop.Step();
        // The roll starts 0.85 s after the clock first reads 00:00, a moment reached frame by
        // frame just above.
        EngineLoop.Run(0.85f);
        View.MovePlayer("back");
        Play("wait 4");
        Assert.Equal((6, "dialogs: ResultView"), (Player.level, Dialogs()));
    }

    [Fact]
    public void TheBlockIsSupportedOnlyByATileUnderIt()
    {
        Host.Start();
        // The tiles sit on layer 9, so the mask is 512; mask 1 covers only layer 0 and misses
        // them, while ~0 covers every layer.
        const int grid = 1 << 9;
        Assert.True(Physics.Raycast(new Vector3(0.4f, 1, 0.4f), Vector3.down, 2, grid));
        Assert.False(Physics.Raycast(new Vector3(0, 1, 1), Vector3.down, 2, grid));
        Assert.False(Physics.Raycast(new Vector3(1, 1, 0), Vector3.down, 2, 1));
        // Top pieces are triggers and hold nothing up.
        Assert.False(Physics.Raycast(new Vector3(1, 1.9f, 0), Vector3.down, 0.5f, ~0));
    }

    [Fact]
    public void TheRulesThePlayRestsOn()
    {
        Host.Start();
        // 75 s formats as 01:15 and a negative time as null; levels 22 and 23 use configs 1 and 2
        // after the 21st.
        Assert.Equal(("01:15", "00:00", null), (Utils.Instance.GetFormatTime(75), Utils.Instance.GetFormatTime(0), Utils.Instance.GetFormatTime(-1)));
        Assert.Equal((21, 1, 2), (ConfigMan.Instance.GetLevelConfig(21).id, ConfigMan.Instance.GetLevelConfig(22).id, ConfigMan.Instance.GetLevelConfig(23).id));
        var old = Newtonsoft.Json.JsonConvert.DeserializeObject<Entity.PlayerInfo>("{\"level\":4,\"skinMap\":{\"1\":true}}");
        // An old save without itemMap or keyCollectedMap gets zero diamonds, zero skins and an
        // empty key map, and keeps its level and skins.
        Entity.PlayerInfo.FixPlayer(old);
        Assert.Equal((4, 0, 0), (old.level, old.itemMap[ItemType.DIAMOND], old.itemMap[ItemType.SKIN]));
        Assert.True(old.skinMap[1]);
        Assert.Empty(old.keyCollectedMap);
    }
}
