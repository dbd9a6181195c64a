/*
 * Checks the runner layout of GameScene through GameManager, PlayerMovement and the LevelData
 * parts that a runner start lays out. StartRunner writes only a level into the save and starts the
 * host with the flag true. RunToBox steps the engine until PlayerMovement.canMove goes false,
 * which is where the player stops at the box. Tests steer with swipes or raw touches, give trigger
 * items values, dispatch events straight through TTEventDispatcher, or click GameManager and
 * LevelManager methods, and then read positions, scales and labels after stepping the engine.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The runner layout of GameScene: its jobs, then the rules they rest on.
public class RunnerTests : GameTest
{
    /// <summary>
    /// The live runner; the properties below reach its movement component, the level parts and the
    /// item triggers in the scene.
    /// </summary>
    static GameObject Runner => GameManager.Instance.Player;
    static PlayerMovement Movement => Runner.GetComponent<PlayerMovement>();
    static LevelData[] Parts => Object.FindObjectsOfType<LevelData>();
    /// <summary>
    /// Items are the triggers whose event is PlayerTriggerItem; in these tests value 1 enlarges the
    /// player and value 3 shows the extra object.
    /// </summary>
    static PlayerTrigger[] Items => Object.FindObjectsOfType<PlayerTrigger>().Where(t => t.eventName == "PlayerTriggerItem").ToArray();

    static void StartRunner(int level = 1)
    {
        // The save holds only the level as JSON; level 3, for example, is written as {"level":3}.
        PlayerPrefs.SetString("player_key", $"{{\"level\":{level}}}");
        Host.Start(true);
    }

    static void RunToBox()
    {
        Play("click GameManager.StartGame");
        while (Movement.canMove) EngineLoop.Step();
    }

    [Fact]
    public void StartLaysThePartsAlongMinusZAndThePlayerOnTheSpawnPoint()
    {
        StartRunner(3);
        // Level 3 lays two parts and a success part at z 0, -30 and -55, with items at -15 and
        // -40; the joystick and the extra object stay hidden before the start, and the level label
        // reads 3.
        Assert.Equal(new[] { "Level0(Clone)", "Level1(Clone)", "Success(Clone)" }, Parts.Select(p => p.name));
        Assert.Equal(new[] { 0f, -30f, -55f }, Parts.Select(p => p.transform.position.z));
        Assert.Equal(new[] { -15f, -40f }, Items.Select(i => i.transform.position.z));
        AssertAt(Parts[0].playerSpawnPosition.transform.position, Runner.transform.position);
        Assert.False(Shown("joystick") || Shown("yItemObject"));
        Assert.Equal("3", Find<TextMeshProUGUI>().text);
    }

    [Fact]
    public void StartGameRunsThePlayerWithTheCameraAndShowsTheJoystick()
    {
        StartRunner();
        var camera = Camera.main.transform;
        // The camera-to-player gap in z, taken before the start, must be unchanged to whole units
        // after the start click.
        var gap = camera.position.z - Runner.transform.position.z;
        Play("click GameManager.StartGame");
        Assert.True(Runner.transform.position.z < -10);
        Assert.Equal(gap, camera.position.z - Runner.transform.position.z, 0);
        Assert.True(Shown("joystick"));
    }

    [Fact]
    public void SwipesSteerTheOtherWayInX()
    {
        StartRunner();
        Play("click GameManager.StartGame", "swipe left");
        // A left swipe moves x to +0.4 and two rights take it to -0.4, so each swipe shifts x by
        // 0.4 against its direction.
        Assert.Equal(0.4f, Runner.transform.position.x, 3);
        Play("swipe right", "swipe right");
        Assert.Equal(-0.4f, Runner.transform.position.x, 3);
    }

    [Fact]
    public void ItemOneEnlargesThePlayerAndItemThreeShowsTheExtraObject()
    {
        StartRunner();
        (Items[0].value, Items[1].value) = (1, 3);
        Play("click GameManager.StartGame", "wait 0.5");
        // Half a second in, the first item has scaled the player to 1.5; after 2.5 seconds more
        // the second item shows the extra object.
        AssertAt(Vector3.one * 1.5f, Runner.transform.localScale);
        Assert.False(Shown("yItemObject"));
        Play("wait 2.5");
        Assert.True(Shown("yItemObject"));
        // A new item ends the one before, so the box leaves neither behind.
        while (Movement.canMove) EngineLoop.Step();
        // The 1.6 seconds after the stop cover the 1.5 seconds the box waits before it ends the
        // item.
        EngineLoop.Run(1.6f);
        AssertAt(Vector3.one, Runner.transform.localScale);
        Assert.False(Shown("yItemObject"));
    }

    [Fact]
    public void TheBoxStopsThePlayerAndEndsTheItemOneAndAHalfSecondsLater()
    {
        StartRunner();
        // The second item, the last one before the box, is set to enlarge, so the player still
        // carries it when stopped.
        Items[1].value = 1;
        RunToBox();
        var stop = Runner.transform.position;
        // At 1.4 seconds after the stop the scale is still 1.5, and by 1.6 seconds it is back to
        // 1, which brackets the 1.5-second delay.
        EngineLoop.Run(1.4f);
        AssertAt(Vector3.one * 1.5f, Runner.transform.localScale);
        EngineLoop.Run(0.2f);
        AssertAt(Vector3.one, Runner.transform.localScale);
        // An item taken after the stop, followed by a second box event, still leaves scale 1.5 two
        // seconds later, and the player has not moved from the stop.
        TTEventDispatcher.Instance.dispatchEvent("PlayerTriggerItem", new TTSimpleEventData(1));
        TTEventDispatcher.Instance.dispatchEvent("PlayerTriggerBox", null);
        EngineLoop.Run(2);
        AssertAt(Vector3.one * 1.5f, Runner.transform.localScale);
        AssertAt(stop, Runner.transform.position);
    }

    [Fact]
    public void LevelCompletedRaisesSavesAndShowsTheLevel()
    {
        StartRunner(3);
        // LevelCompleted raises the level from 3 to 4, writes it into the saved JSON and updates
        // the label.
        Play("click LevelManager.LevelCompleted");
        Assert.Equal(4, Player.level);
        Assert.Contains("\"level\":4", PlayerPrefs.GetString("player_key"));
        Assert.Equal("4", Find<TextMeshProUGUI>().text);
    }

    [Fact]
    public void ContinueRunsAgainAfterTheBoxAndGameOverIsRaised()
    {
        StartRunner();
        RunToBox();
        var z = Runner.transform.position.z;
        Play("click GameManager.ContinueGame");
        // Continue carries the player more than 5 units further along -z from the box; GameOver
        // then sets isGameOver and fires OnGameOver.
        Assert.True(Runner.transform.position.z < z - 5);
        var raised = false;
        GameManager.Instance.OnGameOver += () => raised = true;
        Play("click GameManager.GameOver");
        Assert.True(GameManager.Instance.isGameOver && raised);
    }

    [Fact]
    public void EachPartStartsAtThePreviousEndMarkersZ()
    {
        StartRunner();
        // For level 1, each part must sit at x 0, y 0 and the z of the previous part's end marker;
        // at level 3 this gives the 0, -30, -55 seen above.
        for (var i = 1; i < Parts.Length; i++)
            AssertAt(new Vector3(0, 0, Parts[i - 1].endOfLevelObject.transform.position.z), Parts[i].transform.position);
    }

    [Fact]
    public void OnlyTheFirstPartOfAGoldLevelNeedsNoScore()
    {
        // At level 5 the first part needs a score of 0 and the second 10, while level 4's first
        // part needs 10.
        StartRunner(5);
        Assert.Equal(new[] { 0, 10 }, Parts.Take(2).Select(p => p.getManager().GetScoreNeededToPass()));
        EngineLoop.Reset();
        StartRunner(4);
        Assert.Equal(10, Parts[0].getManager().GetScoreNeededToPass());
    }

    [Fact]
    public void SteeringNeverPassesTheXClamp()
    {
        StartRunner();
        Play("click GameManager.StartGame");
        foreach (var dx in new[] { 500f, -500f })
        {
            // A single touch moved 500 in x, far past either clamp, is followed by a step with no
            // touches; x ends on a clamp, with a positive delta going to clampMinX to match the
            // reversed steering.
            Input.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(dx, 0) });
            EngineLoop.Step();
            Input.SetTouches();
            EngineLoop.Step();
            Assert.Equal(dx > 0 ? Movement.clampMinX : Movement.clampMaxX, Runner.transform.position.x);
        }
    }
}
