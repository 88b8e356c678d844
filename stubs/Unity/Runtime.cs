// Stand-in for the Unity player loop: script messages by reflection (Awake, OnEnable, OnDisable, Start,
// Update, LateUpdate, OnGUI, OnDestroy), coroutines and their yields, Invoke, end-of-frame destruction,
// scene loads and the frame order. UnityStandIn.EngineHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Coroutine
    {
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_Owner;
        internal string m_Name;
        internal object m_Wait;
        internal int m_Frame;
        internal bool m_EndOfFrame;
        internal bool m_Done;
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    internal static class Runtime
    {
        public static List<GameObject> s_Objects = new List<GameObject>();
        public static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static List<Tuple<MonoBehaviour, string, float>> s_Invokes = new List<Tuple<MonoBehaviour, string, float>>();
        public static List<AsyncOperation> s_SceneOps = new List<AsyncOperation>();
        public static List<KeyValuePair<string, SceneManagement.LoadSceneMode>> s_PendingLoads = new List<KeyValuePair<string, SceneManagement.LoadSceneMode>>();
        public static Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>(StringComparer.Ordinal);
        public static string s_ActiveScene = string.Empty;
        public static int s_Frame;
        static bool s_InEndOfFrame;
        static Dictionary<Tuple<Type, string, int>, MethodInfo> s_Methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();

        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_Invokes.Clear();
            s_SceneOps.Clear();
            s_PendingLoads.Clear();
            s_Scenes.Clear();
            s_ActiveScene = string.Empty;
            s_Frame = 0;
        }

        // ---- messages ----

        public static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = Tuple.Create(type, name, argCount);
            MethodInfo found;
            if (!s_Methods.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                s_Methods[key] = found;
            }
            return found;
        }

        public static void Send(Component target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, 0);
            if (m == null)
                return;
            object result = Call(target, m, null);
            // Every message whose method returns an IEnumerator is started as a coroutine, Update
            // included; Unity does this for Start but refuses a coroutine Update with a script
            // error.
            if (result is IEnumerator && target is MonoBehaviour)
                StartCoroutine((MonoBehaviour)target, (IEnumerator)result, null);
        }

        static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        public static void LogException(Exception e)
        {
            // Only the exception's type, message and first stack-trace line make up the logged
            // line; Unity logs the whole stack trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? string.Empty).Split('\n').FirstOrDefault()?.Trim());
        }

        // Awake (once) and OnEnable for a component whose object is (or becomes) active in the scene.
        public static void Activate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_Destroyed)
                Send(mb, "OnEnable");
        }

        static void Deactivate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            if (mb.m_Enabled)
                Send(mb, "OnDisable");
            StopCoroutines(mb, null);
        }

        static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform)
                    list.Add(child.gameObject);
            return list;
        }

        // Applies a change to an object's active state or parent and sends the messages it implies.
        public static void ChangeHierarchy(GameObject go, Action change)
        {
            List<GameObject> tree = Subtree(go);
            bool[] before = tree.Select(o => o.InScene && o.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool after = tree[i].InScene && tree[i].activeInHierarchy;
                if (after == before[i])
                    continue;
                foreach (Component c in tree[i].m_Components.ToArray())
                {
                    if (after)
                        Activate(c);
                    else
                        Deactivate(c);
                }
            }
        }

        public static IEnumerable<Component> ActiveComponents()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (go.InScene && go.activeInHierarchy)
                    foreach (Component c in go.m_Components.ToArray())
                        if (!c.m_Destroyed)
                            yield return c;
        }

        static List<MonoBehaviour> Running()
        {
            return ActiveComponents().OfType<MonoBehaviour>().Where(b => b.m_Enabled).ToList();
        }

        // ---- the frame ----

        public static void Frame(float deltaTime)
        {
            ProcessLoads();
            s_Frame++;
            Time.s_DeltaTime = deltaTime;
            Time.s_Time += deltaTime;

            List<MonoBehaviour> running = Running();
            foreach (MonoBehaviour b in running)
            {
                if (!b.m_Started && IsRunning(b))
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
            }
            // No FixedUpdate message is ever sent in this stub, unlike Unity's player loop, which
            // calls it before Update.
            foreach (MonoBehaviour b in running)
                if (b.m_Started && IsRunning(b))
                    Send(b, "Update");

            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.Item3 <= Time.s_Time)
                {
                    s_Invokes.Remove(inv);
                    if (IsRunning(inv.Item1))
                    {
                        MethodInfo m = FindMethod(inv.Item1.GetType(), inv.Item2, 0);
                        // A name with no matching parameterless method is skipped without any
                        // message; Unity logs an error when an Invoke target can't be called.
                        if (m != null)
                            Call(inv.Item1, m, null);
                    }
                }
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && !co.m_EndOfFrame && IsReady(co))
                    Step(co);

            foreach (AsyncOperation op in s_SceneOps.ToArray())
                op.Tick();

            foreach (MonoBehaviour b in Running())
                if (b.m_Started)
                    Send(b, "LateUpdate");

            GUI.s_Drawn.Clear();
            foreach (MonoBehaviour b in Running())
                if (b.m_Started)
                    Send(b, "OnGUI");

            s_InEndOfFrame = true;
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && co.m_EndOfFrame && co.m_Frame <= s_Frame)
                {
                    co.m_EndOfFrame = false;
                    Step(co);
                }
            s_InEndOfFrame = false;

            foreach (var d in s_Destroys.ToArray())
            {
                if (d.Value <= Time.s_Time)
                {
                    s_Destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
        }

        static bool IsRunning(MonoBehaviour b)
        {
            return !b.m_Destroyed && b.m_Enabled && b.m_GameObject.InScene && b.m_GameObject.activeInHierarchy;
        }

        // ---- coroutines ----

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
                return null;
            var co = new Coroutine { m_Owner = owner, m_Name = name };
            co.m_Stack.Push(routine);
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.m_Done = true;
                return co;
            }
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        public static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == owner && (name == null || co.m_Name == name))
                    co.m_Done = true;
        }

        static bool IsReady(Coroutine co)
        {
            object w = co.m_Wait;
            if (w is WaitForSeconds)
                return Time.s_Time >= ((WaitForSeconds)w).m_Seconds;
            if (w is WWW)
                return ((WWW)w).isDone;
            if (w is AsyncOperation)
                return ((AsyncOperation)w).isDone;
            if (w is Coroutine)
                return ((Coroutine)w).m_Done;
            return s_Frame >= co.m_Frame;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                        co.m_Done = true;
                    continue;
                }
                object y = top.Current;
                co.m_Wait = null;
                co.m_Frame = s_Frame + 1;
                if (y is IEnumerator)
                {
                    IEnumerator nested = (IEnumerator)y;
                    if (co.m_Stack.Contains(nested))
                        return;
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds)
                    co.m_Wait = new WaitForSeconds(Time.s_Time + ((WaitForSeconds)y).m_Seconds);
                else if (y is WaitForEndOfFrame)
                {
                    co.m_EndOfFrame = true;
                    co.m_Frame = s_InEndOfFrame ? s_Frame + 1 : s_Frame;
                }
                else
                    co.m_Wait = y;
                return;
            }
        }

        public static void Invoke(MonoBehaviour owner, string name, float delay)
        {
            s_Invokes.Add(Tuple.Create(owner, name, Time.s_Time + delay));
        }

        // ---- destruction ----

        public static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + delay));
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = obj as Component;
                // Destroying a Transform does nothing here, silently; Unity refuses to destroy a
                // Transform and logs an error instead.
                if (c != null && !(c is Transform))
                {
                    if (c.m_GameObject.InScene && c.m_GameObject.activeInHierarchy)
                        Deactivate(c);
                    if (c is MonoBehaviour && ((MonoBehaviour)c).m_Awoken)
                        Send(c, "OnDestroy");
                    c.m_Destroyed = true;
                    c.m_GameObject.m_Components.Remove(c);
                }
                else if (c == null)
                    obj.m_Destroyed = true;
                return;
            }
            List<GameObject> tree = Subtree(go);
            foreach (GameObject o in tree)
                if (o.InScene && o.activeInHierarchy)
                    foreach (Component c in o.m_Components.ToArray())
                        Deactivate(c);
            foreach (GameObject o in tree)
                foreach (Component c in o.m_Components.ToArray())
                    if (c is MonoBehaviour && ((MonoBehaviour)c).m_Awoken)
                        Send(c, "OnDestroy");
            if (go.transform.m_Parent != null)
                go.transform.m_Parent.m_Children.Remove(go.transform);
            foreach (GameObject o in tree)
            {
                o.m_Destroyed = true;
                foreach (Component c in o.m_Components)
                    c.m_Destroyed = true;
                s_Objects.Remove(o);
            }
        }

        // ---- scenes ----

        public static void ProcessLoads()
        {
            while (s_PendingLoads.Count > 0)
            {
                var load = s_PendingLoads[0];
                s_PendingLoads.RemoveAt(0);
                if (load.Value == SceneManagement.LoadSceneMode.Single)
                {
                    foreach (GameObject go in s_Objects.ToArray())
                        if (go.transform.parent == null && !go.m_DontDestroy && go.InScene)
                            DestroyNow(go);
                    s_ActiveScene = load.Key;
                }
                s_Scenes[load.Key]();
                foreach (AsyncOperation op in s_SceneOps.ToArray())
                    if (op.m_Scene == load.Key && op.m_Queued)
                    {
                        op.m_Done = true;
                        op.m_Progress = 1f;
                        s_SceneOps.Remove(op);
                    }
            }
        }

        // ---- Instantiate ----

        public static GameObject CloneGameObject(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Object o in map.Values.ToList())
            {
                Component c = o as Component;
                if (c == null)
                    continue;
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.Name == "m_GameObject" || f.Name == "m_Parent")
                            continue;
                        object value = f.GetValue(c);
                        Object mapped;
                        if (value is Object && map.TryGetValue((Object)value, out mapped))
                            f.SetValue(c, mapped);
                    }
                }
            }
            List<GameObject> tree = Subtree(copy);
            foreach (GameObject o in tree)
                if (o.InScene && o.activeInHierarchy)
                    foreach (Component c in o.m_Components.ToArray())
                        Activate(c);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.m_ActiveSelf = original.m_ActiveSelf;
            copy.tag = original.tag;
            map[original] = copy;
            Transform t = copy.transform, ot = original.transform;
            t.localPosition = ot.localPosition;
            t.localRotation = ot.localRotation;
            t.localScale = ot.localScale;
            map[ot] = t;
            foreach (Component c in original.m_Components.Skip(1))
            {
                // MemberwiseClone copies every instance field, private and non-serialized ones
                // included, and leaves lists and arrays shared with the original component;
                // Unity's Instantiate copies only serialized fields and gives serialized
                // collections copies of their own.
                Component cc = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                cc.m_GameObject = copy;
                cc.m_Destroyed = false;
                MonoBehaviour mb = cc as MonoBehaviour;
                if (mb != null)
                {
                    mb.m_Awoken = false;
                    mb.m_Started = false;
                }
                cc.OnCloned();
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in ot)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return copy;
        }
    }
}
