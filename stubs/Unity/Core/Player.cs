// Stand-in for the Unity player's services: Time, Debug, Application (paths from settings),
// PlayerPrefs (a JSON file), Screen, Input, Cursor, JsonUtility, SceneManager and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Here both delta times are the raw frame time and ignore timeScale, unlike Unity, where
        /// deltaTime is scaled by timeScale and only unscaledDeltaTime is not.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => Engine.frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Log(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Log(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Engine.Log(LogType.Exception, e.ToString());
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    }

    public enum RuntimePlatform { WindowsEditor = 7, WindowsPlayer = 2, Android = 11, IPhonePlayer = 8, WebGLPlayer = 17, LinuxPlayer = 13 }

    public static class Application
    {
        static string Setting(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            var path = Path.GetFullPath(string.IsNullOrEmpty(v) ? fallback : v);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }
        public static string dataPath => Setting("UNITY_DATA_PATH", "Data");
        public static string persistentDataPath => Setting("UNITY_PERSISTENT_DATA_PATH", "PersistentData");
        public static string streamingAssetsPath => Setting("UNITY_STREAMING_ASSETS_PATH", "Data/StreamingAssets");
        public static string temporaryCachePath => Setting("UNITY_TEMPORARY_CACHE_PATH", "Temp");
        public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
        public static bool isEditor => platform == RuntimePlatform.WindowsEditor;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isQuitting { get; private set; }
        /// <summary>Every URL the app opened, newest last.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// Quit only sets isQuitting and logs in this stub, while Unity ends the player.
        /// </summary>
        public static void Quit() { isQuitting = true; Debug.Log("Application.Quit"); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Prefs => prefs ??= System.IO.File.Exists(File)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
        /// <summary>
        /// Each Set writes the whole JSON file at once in this stub, whereas Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Prefs));
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920 by 1080 here, while Unity reports the real screen or
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, F = 102, N = 110, P = 112, S = 115, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No keyboard, mouse or touch here: the player's commands call handlers directly; a key counts as
    // held in the frame that follows a user's command (Engine.UserActed), as typing or clicking would.
    public static class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static float GetAxis(string axisName) => 0;
        public static bool anyKey => Time.frameCount == Engine.userActionFrame;
        public static bool anyKeyDown => false;
        public static string inputString => "";
        public static Vector3 mousePosition => Vector3.zero;
        public static bool mousePresent => true;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
    }

    public enum CursorMode { Auto, ForceSoftware }
    /// <summary>
    /// SetCursor has an empty body in this stub, so the cursor never changes, unlike Unity.
    /// </summary>
    public static class Cursor { public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { } }

    public sealed class TouchScreenKeyboard
    {
        public bool active { get; set; }
        public string text { get; set; } = "";
    }

    // Unity's JSON: public and [SerializeField] fields only, no properties, no dictionaries.
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.Name.Contains("k__BackingField")) list.Add(f);
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
        public static void FromJsonOverwrite(string json, object target) => JsonConvert.PopulateObject(json, target, settings);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string name) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { buildIndex = 0, name = "Main" };
        /// <summary>Builds a scene by build index or name; set by the player.</summary>
        public static Action<Scene> sceneBuilder;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(int buildIndex) => Load(new Scene { buildIndex = buildIndex, name = buildIndex == 0 ? "Main" : "Scene" + buildIndex });
        /// <summary>
        /// Loading by name gives build index -1 for any scene but "Main" in this stub, while Unity
        /// reports the scene's real build index.
        /// </summary>
        public static void LoadScene(string name) => Load(new Scene { buildIndex = name == "Main" ? 0 : -1, name = name });
        /// <summary>
        /// Both LoadSceneAsync overloads load at once and return an operation that is already
        /// complete, unlike Unity, where loading progresses over later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int buildIndex) { LoadScene(buildIndex); var op = new AsyncOperation(); op.Complete(); return op; }
        public static AsyncOperation LoadSceneAsync(string name) { LoadScene(name); var op = new AsyncOperation(); op.Complete(); return op; }
        static void Load(Scene scene)
        {
            // Here GetActiveScene reports the new scene as soon as LoadScene returns, while Unity
            // switches the active scene only once loading completes in a later frame.
            active = scene;
            Debug.Log("LoadScene: " + scene.name);
            Engine.QueueSceneLoad(() => { Engine.Clear(); sceneBuilder?.Invoke(scene); });
        }
    }
}
