// Stand-in for Unity's static services: Time (a simulated clock the host advances), Screen, Input (set by
// the host for the next frame), Application (OpenURL printed and kept), Debug (one printed line a message),
// PlayerPrefs (in memory only: nothing is written to disk), Random (seedable) and SystemInfo.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_DeltaTime;
        internal static float s_Time;

        public static float deltaTime { get { return s_DeltaTime; } }
        public static float time { get { return s_Time; } }
        /// <summary>
        /// Returns the same simulated clock as time; Unity's realtimeSinceStartup measures real
        /// time.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_Time; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        internal static int s_Width = 1920;
        internal static int s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static int sleepTimeout { get; set; }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector3 s_MousePosition;
        internal static bool[] s_Held = new bool[3];
        internal static bool[] s_Down = new bool[3];
        internal static bool[] s_Up = new bool[3];
        internal static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        internal static List<Touch> s_Touches = new List<Touch>();

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return s_Up[button]; }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
        public static bool anyKey { get { return s_Keys.Count > 0 || s_Held[0] || s_Held[1] || s_Held[2]; } }
        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        // Edges last one frame.
        internal static void NewFrame()
        {
            for (int i = 0; i < 3; i++)
                s_Down[i] = s_Up[i] = false;
            s_KeysDown.Clear();
            s_Keys.Clear();
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        WSAPlayerX86,
        WSAPlayerX64,
        WSAPlayerARM
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Italian,
        Spanish
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static List<string> s_OpenedURLs = new List<string>();

        /// <summary>
        /// Version and platform are fixed values here, not read from the build or device as in
        /// Unity.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static void OpenURL(string url)
        {
            s_OpenedURLs.Add(url);
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Debug
    {
        internal static List<string> s_Lines = new List<string>();
        internal static bool s_Echo = true;

        /// <summary>
        /// True in every case here; Unity reports true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }

        /// <summary>
        /// Draws nothing and ignores every argument; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        static void Write(string kind, object message)
        {
            string line = kind + ": " + Convert.ToString(message).Replace("\r", " ").Replace("\n", " ");
            lock (s_Lines)
                s_Lines.Add(line);
            if (s_Echo)
                Console.WriteLine(line);
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static void Save() { }
        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { object v; return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { object v; return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run starts from the same sequence unless InitState is called;
        /// Unity picks a different seed each run.
        /// </summary>
        internal static System.Random s_Random = new System.Random(0);

        public static void InitState(int seed) { s_Random = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
        /// <summary>
        /// Never returns max, since NextDouble is below 1; Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }
}
