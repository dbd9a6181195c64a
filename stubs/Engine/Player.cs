// Stand-in for what Unity draws, sounds, shakes and reads (UnityEngine): nothing is drawn or
// played; what was asked is kept. Also Time, Input, Screen and Debug.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material[] materials = new Material[0];
        public Material material { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Material() { }
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        public static readonly List<string> played = new List<string>();

        public void Play()
        {
            isPlaying = true;
            played.Add(clip ? clip.name : null);
        }

        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Finds a camera by the name "Main Camera"; Unity's Camera.main looks for an enabled
        /// camera tagged MainCamera, whatever its name.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.name == "Main Camera");

        // A simple projection: one world unit is 100 pixels, the camera's spot at the screen's centre.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var d = p - transform.position;
            // Unity's version uses the camera's rotation, field of view and viewport; this one
            // ignores them all, so a point 2 units right of the camera lands at x = 540 + 200 =
            // 740 on the 1080-wide screen.
            return new Vector3(Screen.width / 2f + d.x * 100, Screen.height / 2f + d.y * 100, d.z);
        }
    }

    public class Canvas : Behaviour { }

    public class Animator : Behaviour
    {
        public readonly List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public static class Handheld
    {
        public static int vibrations;
        public static void Vibrate() => vibrations++;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = EngineLoop.FrameTime;
        public static float time { get; internal set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        // The host's finger: the touches of the frames to come.
        public static void SetTouches(params Touch[] frameTouches) => touches = frameTouches;
    }

    public static class Debug
    {
        public static event Action<string> logged;

        public static void Log(object message)
        {
            Console.WriteLine(message);
            logged?.Invoke(message?.ToString());
        }

        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>
        /// Any name gives a fresh blank sprite here; Unity returns null when the atlas holds no
        /// sprite of that name.
        /// </summary>
        public Sprite GetSprite(string name) => new Sprite { name = name };
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public void SetNativeSize() { }
    }
}

namespace TMPro
{
    // Stand-in for TextMesh Pro's label.
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // Scenes are built by the host in code, registered here by name.
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string active, pending;

        public static void Register(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string name) => pending = name;

        internal static void Clear()
        {
            scenes.Clear();
            active = pending = null;
        }

        // At the end of the frame: every object that DontDestroyOnLoad does not keep goes, then
        // the scene is built.
        internal static bool LoadPending()
        {
            if (pending == null) return false;
            active = pending;
            pending = null;
            foreach (var g in EngineLoop.objects.ToArray())
                if (!g.transform.parent && !g.keep) EngineLoop.DestroyNow(g);
            scenes[active]();
            return true;
        }
    }
}
