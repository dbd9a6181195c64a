// The host: plays the Unity player's part. It builds the scenes in code, loads LoadingScene,
// then reads commands from standard input and prints the screen after each one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    // Registers the scenes and loads LoadingScene, which opens GameScene.
    public static void Start(bool runner = false)
    {
        // Both scenes are registered as builders before the first load; the runner flag only
        // chooses which builder stands behind the name GameScene, so code that loads GameScene by
        // name gets whichever layout was picked here.
        SceneManager.Register("LoadingScene", () => new GameObject("LoadingScene").AddComponent<LoadingScene>());
        SceneManager.Register("GameScene", runner ? BuildRunnerScene : BuildGameScene);
        SceneManager.LoadScene("LoadingScene");
        // Runs 0.1 s of frames so LoadingScene can act before Main prints the first screen.
        EngineLoop.Run(0.1f);
    }

    /// <summary>
    /// Makes a named child object under parent and returns the component added to it;
    /// Child&lt;Transform&gt; is used just to get a bare child object to hang more children on.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale as they are instead
        // of adjusting them to hold a world pose.
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static void BuildGameScene()
    {
        var cameraObject = new GameObject("Main Camera");
        cameraObject.transform.position = new Vector3(0, 10, -8);
        var camera = cameraObject.AddComponent<Camera>();

        // The Player tag is what ScreenText and the trigger scripts look for; the kinematic
        // Rigidbody lets trigger callbacks fire while the body moves only when code moves it.
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<BoxCollider>();
        player.AddComponent<Rigidbody>().isKinematic = true;
        player.AddComponent<MeshRenderer>();
        cameraObject.AddComponent<CameraFlow>().target = player.transform;

        var root = new GameObject("GameView");
        var view = root.AddComponent<GameView>();
        view.player = player;
        // One camera fills both fields.
        view.gameCamera = view.mCamera = camera;
        // Range(1, 4) yields 1 to 4, so the materials are color1 to color4.
        view.materials = Enumerable.Range(1, 4).Select(i => new Material("color" + i)).ToList();
        view.wallMaterial = new Material("wall");
        view.whiteMaterial = new Material("white");
        Child<RectTransform>(root, "topUI");
        Child<Text>(Child<Transform>(root, "ndGold").gameObject, "lblCountDown");
        var keyContainer = Child<Transform>(root, "keyContainer").gameObject;
        // Three key images, key1 to key3, all under keyContainer.
        view.keyList = Enumerable.Range(1, 3).Select(i => Child<Image>(keyContainer, "key" + i).gameObject).ToList();
        view.ballList = new List<GameObject>();
        view.itemList = new List<GameObject>();
        Prefabs.Fill(root);

        var diamonds = new GameObject("Diamonds");
        // The Diamonds object carries both the component and the Text it writes into.
        diamonds.AddComponent<DiamondsComponent>().lblDiamond = diamonds.AddComponent<Text>();
    }

    static void BuildRunnerScene()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        new GameObject("LevelManager").AddComponent<LevelManager>();
        var cameraObject = new GameObject("Main Camera");
        cameraObject.transform.position = new Vector3(0, 6, 8);
        cameraObject.transform.rotation = Quaternion.Euler(30, 180, 0);
        cameraObject.AddComponent<Camera>();

        var generator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
        // Writes a non-public instance field of the generator by reflection; a misspelt name makes
        // GetField return null and SetValue throw.
        void Set(string field, object value) =>
            typeof(LevelGenerator).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, value);
        Set("player", Resources.Load<GameObject>("Prefabs/RunnerPlayer"));
        Set("cameraTransform", cameraObject.transform);

        var label = new GameObject("Level");
        label.AddComponent<TextMeshProUGUI>();
        label.AddComponent<DisplayCurrentLevel>();
    }

    // A touch that begins, moves 20 px that way, stays still, ends; then 0.4 s of frames.
    public static void Swipe(string direction, float hold = 0)
    {
        // Screen y grows upward here, so front moves the finger down and back moves it up.
        var delta = direction switch
        {
            "left" => new Vector2(-20, 0),
            "right" => new Vector2(20, 0),
            "front" => new Vector2(0, -20),
            "back" => new Vector2(0, 20),
            _ => throw new ArgumentException("no direction " + direction),
        };
        var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Touch(new Touch { position = start, phase = TouchPhase.Began }, 1);
        Touch(new Touch { position = start + delta, deltaPosition = delta, phase = TouchPhase.Moved }, 1);
        // The stationary phase lasts hold divided by the frame time, rounded; hold 0 gives 0
        // frames, so the touch is set but no frame runs with it.
        Touch(new Touch { position = start + delta, phase = TouchPhase.Stationary }, Math.Max(0, (int)Math.Round(hold / EngineLoop.FrameTime)));
        Touch(new Touch { position = start + delta, phase = TouchPhase.Ended }, 1);
        // Called with no touches, so the Ended touch does not repeat through the next 0.4 s.
        Input.SetTouches();
        EngineLoop.Run(0.4f);
    }

    static void Touch(Touch touch, int frames)
    {
        Input.SetTouches(touch);
        // With frames 0 the touch is set but no frame is stepped.
        for (var i = 0; i < frames; i++) EngineLoop.Step();
    }

    // A button: the public method on the newest active component of that type, or the k-th
    // with Type#k.
    public static void Click(string target, int? arg = null)
    {
        // The method name follows the last dot; for "ResultComponent#2.ClaimClicked" typeName is
        // ["ResultComponent", "2"] and the method is ClaimClicked.
        var dot = target.LastIndexOf('.');
        var typeName = target.Substring(0, dot).Split('#');
        // First throws when no type in GameView's assembly has that name.
        var type = typeof(GameView).Assembly.GetTypes().First(t => t.Name == typeName[0]);
        var found = Object.FindObjectsOfType<MonoBehaviour>().Where(type.IsInstanceOfType).ToList();
        if (found.Count == 0) throw new InvalidOperationException("no active " + typeName[0]);
        // k counts from 1, so #2 takes found[1].
        var component = typeName.Length > 1 ? found[int.Parse(typeName[1]) - 1] : found.Last();
        var method = type.GetMethod(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.Instance);
        // A method with a parameter gets arg, or 0 if none was given: "click
        // StoreComponent.SkinClicked 3" calls SkinClicked(3).
        method.Invoke(component, method.GetParameters().Length > 0 ? new object[] { arg ?? 0 } : null);
    }

    public static void Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "swipe":
                // "swipe left hold 0.5" holds 0.5 s; without both the word hold and a value the
                // hold is 0.
                Swipe(words[1], words.Length > 3 && words[2] == "hold" ? float.Parse(words[3]) : 0);
                return;
            case "click":
                // click, ad, pause and resume break out to the one second of frames below; swipe,
                // wait and seed return without it.
                Click(words[1], words.Length > 2 ? int.Parse(words[2]) : (int?)null);
                break;
            case "wait":
                EngineLoop.Run(float.Parse(words[1]));
                return;
            case "seed":
                // Fixes Unity's random sequence so shuffles and random rewards repeat from run to
                // run.
                UnityEngine.Random.InitState(int.Parse(words[1]));
                return;
            case "ad":
                // Any word but watched counts as a skipped video.
                AdsManager.Instance.FinishRewardVideo(words[1] == "watched");
                break;
            case "pause":
                // Pausing loses focus first and then pauses; resume sends the same two messages in
                // reverse order.
                EngineLoop.SendToAll("OnApplicationFocus", false);
                EngineLoop.SendToAll("OnApplicationPause", true);
                break;
            case "resume":
                EngineLoop.SendToAll("OnApplicationPause", false);
                EngineLoop.SendToAll("OnApplicationFocus", true);
                break;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }
        EngineLoop.Run(1);
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects and every GameObject has a Transform, so this
    /// yields each active object.
    /// </summary>
    static IEnumerable<GameObject> Active() =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);

    public static string ScreenText()
    {
        var s = new StringBuilder();
        s.AppendLine("== " + SceneManager.GetActiveScene().name);
        // Root objects whose name ends in View(Clone) are instantiated dialogs, listed without the
        // suffix, e.g. ResultView(Clone) shows as ResultView.
        var dialogs = Active().Where(g => !g.transform.parent && g.name.EndsWith("View(Clone)")).Select(g => g.name.Replace("(Clone)", ""));
        s.AppendLine("dialogs: " + string.Join(", ", dialogs));
        // Leaf children whose only component is the Transform, listed by name.
        s.AppendLine("shown: " + string.Join(", ", Active().Where(g => g.transform.parent && g.transform.childCount == 0
            && g.GetComponents<Component>().Length == 1).Select(g => g.name)));
        // Disabled Text is skipped; TextMeshPro labels below are listed whether enabled or not.
        foreach (var text in Object.FindObjectsOfType<Text>().Where(t => t.enabled)) s.AppendLine($"{text.name}: {text.text}");
        foreach (var text in Object.FindObjectsOfType<TextMeshProUGUI>()) s.AppendLine($"{text.name}: {text.text}");
        foreach (var image in Object.FindObjectsOfType<Image>())
            s.AppendLine($"{image.name}: [{(image.sprite ? image.sprite.name : "")}] fill {image.fillAmount:0.00}");
        var player = Active().FirstOrDefault(g => g.CompareTag("Player"));
        if (player) s.AppendLine("player: " + player.transform.position);
        if (Camera.main) s.AppendLine("camera: " + Camera.main.transform.position);
        var key = Active().FirstOrDefault(g => g.CompareTag("Key"));
        s.AppendLine($"grids: {Active().Count(g => g.CompareTag("Grid"))}, gold: {Active().Count(g => g.CompareTag("Gold"))}, key: {(key ? key.transform.position.ToString() : "none")}");
        var ads = AdsManager.Instance;
        // A null banner prints as none.
        s.Append($"banner: {ads.banner ?? "none"}{(ads.videoShowing ? ", video on screen" : "")}");
        return s.ToString();
    }

    static void Main(string[] args)
    {
        Start(args.Contains("runner"));
        Console.WriteLine(ScreenText());
        string line;
        // Ends at end of input or on a line that is quit once trimmed.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Command(line);
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown by a clicked method in another exception,
                // so the inner message is printed when there is one.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            // The screen is printed after every command, failed ones included.
            Console.WriteLine(ScreenText());
        }
    }
}
