/*
 * Base for every game test: the constructor resets the engine, points the save path at a new
 * temporary folder and seeds Random with 1, and Dispose resets again and deletes that folder.
 * Helpers find live objects by type, tag or name, and drive the game through Host's text commands.
 * Parallel runs are turned off for the whole assembly because the engine and save state are
 * static.
 */
using System;
using System.IO;
using System.Linq;
using Entity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a clean engine, a save folder of its own and a fixed seed.
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        EngineLoop.Reset();
        // The stub PlayerPrefs reloads whenever this path changes, so each test reads and writes a
        // save of its own.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
    }

    protected static T Find<T>() where T : Component => Object.FindObjectsOfType<T>().LastOrDefault();
    protected static GameView View => Find<GameView>();
    protected static PlayerInfo Player => PlayerMan.Instance.player;
    protected static GameObject Block => View.player;
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static int Count(string tag) => Object.FindObjectsOfType<Transform>().Count(t => t.CompareTag(tag));
    protected static bool Shown(string name) => Object.FindObjectsOfType<Transform>().Any(t => t.name == name);
    /// <summary>
    /// Takes the last Text with that name and throws when there is none.
    /// </summary>
    protected static string Label(string name) => Object.FindObjectsOfType<UnityEngine.UI.Text>().Last(t => t.name == name).text;
    protected static string Dialogs() => Host.ScreenText().Split('\n')[1];

    // Saves a player, then starts the game on it.
    protected static void StartAt(int level, int keys = 0, int diamonds = 0)
    {
        // Doubled braces are literal braces, so level 5 gives
        // {"level":5,"currentKeyCount":0,"diamonds":0,...}, with skin 1 owned and current.
        PlayerPrefs.SetString("player_key", $"{{\"level\":{level},\"currentKeyCount\":{keys},\"diamonds\":{diamonds},\"currentSkinId\":1,\"skinMap\":{{\"1\":true}}}}");
        Host.Start();
    }

    protected static void AssertAt(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, was {actual}");

    // Taps to start and clears every top piece, as rolls over them would; the win dialog opens.
    protected static void WinLevel()
    {
        Play("click GameView.OnStartClicked");
        // Key tiles are left alone; gold pieces go through OnRemoveGold and the rest through
        // OnRemoveGrid, and the cast gives the conditional a single delegate type.
        foreach (var t in Object.FindObjectsOfType<GridComponent>().Where(g => !g.CompareTag("Key")))
            (t.CompareTag("Gold") ? (System.Action<GameObject>)GameMan.Instance.OnRemoveGold : GameMan.Instance.OnRemoveGrid)(t.gameObject);
        Play("wait 3");
    }

    protected static void Play(params string[] commands)
    {
        foreach (var c in commands) Host.Command(c);
    }
}
