// The stand-in's own control panel, for the host program (player/) and the tests: not part of Unity.
// Reset the engine, register scene builders and prefabs, queue input for the coming frames, advance frames,
// resize the screen, and read what was logged, drawn with GUI and opened with Application.OpenURL.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UnityStandIn
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 30f;

        static readonly List<Action> s_Input = new List<Action>();

        public static void Reset(string resourcesRoot = null)
        {
            Runtime.Reset();
            Resources.Reset(resourcesRoot);
            s_Input.Clear();
            Input.NewFrame();
            Input.s_Held = new bool[3];
            Input.s_MousePosition = Vector3.zero;
            Input.s_Touches.Clear();
            Time.s_Time = 0f;
            Time.s_DeltaTime = 0f;
            Screen.s_Width = 1920;
            Screen.s_Height = 1080;
            PlayerPrefs.s_Values.Clear();
            Application.s_OpenedURLs.Clear();
            lock (Debug.s_Lines)
                Debug.s_Lines.Clear();
            GUI.s_Drawn.Clear();
            GUI.skin = null;
            UnityEngine.Random.InitState(0);
        }

        public static bool EchoLogs
        {
            get { return Debug.s_Echo; }
            set { Debug.s_Echo = value; }
        }

        public static string[] Logs
        {
            get { lock (Debug.s_Lines) return Debug.s_Lines.ToArray(); }
        }

        public static IReadOnlyList<string> OpenedURLs { get { return Application.s_OpenedURLs; } }
        public static IReadOnlyList<string> GuiDrawn { get { return GUI.s_Drawn; } }
        public static string ActiveScene { get { return Runtime.s_ActiveScene; } }
        public static bool InputPending { get { return s_Input.Count > 0; } }

        public static void RegisterScene(string name, Action build) { Runtime.s_Scenes[name] = build; }

        // The object leaves the scene and becomes an asset that Resources.Load<GameObject>(path) returns.
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.m_IsAsset = true;
            Resources.s_Prefabs[path] = prefab;
        }

        public static string AnimatorState(Animator animator) { return animator.m_State; }

        public static void Resize(int width, int height)
        {
            Screen.s_Width = width;
            Screen.s_Height = height;
        }

        public static void MouseDown(float x, float y)
        {
            s_Input.Add(() =>
            {
                Input.s_MousePosition = new Vector3(x, y, 0);
                Input.s_Down[0] = Input.s_Held[0] = true;
            });
        }

        public static void MouseUp(float x, float y)
        {
            s_Input.Add(() =>
            {
                Input.s_MousePosition = new Vector3(x, y, 0);
                Input.s_Held[0] = false;
                Input.s_Up[0] = true;
            });
        }

        public static void Click(float x, float y)
        {
            MouseDown(x, y);
            MouseUp(x, y);
        }

        public static void Swipe(float x1, float y1, float x2, float y2)
        {
            MouseDown(x1, y1);
            s_Input.Add(() => Input.s_MousePosition = new Vector3((x1 + x2) / 2, (y1 + y2) / 2, 0));
            MouseUp(x2, y2);
        }

        public static void PressKey(KeyCode key)
        {
            s_Input.Add(() =>
            {
                Input.s_Keys.Add(key);
                Input.s_KeysDown.Add(key);
            });
        }

        // One frame: the next queued input, then the player loop.
        public static void Frame()
        {
            Input.NewFrame();
            if (s_Input.Count > 0)
            {
                Action apply = s_Input[0];
                s_Input.RemoveAt(0);
                apply();
            }
            Runtime.Frame(FrameTime);
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += FrameTime)
                Frame();
        }

        // Frames until the condition holds or `seconds` of game time pass; waits a little real time each
        // frame, for what runs outside the engine (HTTP).
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            for (float t = 0; t < seconds; t += FrameTime)
            {
                if (condition())
                    return true;
                Frame();
                Thread.Sleep(2);
            }
            return condition();
        }
    }
}
