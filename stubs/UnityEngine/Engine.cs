// Stand-in for the Unity player loop. The host drives it: Engine.Frame runs one frame in Unity's
// order (Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame, pending destroys),
// and Engine.Pause/Focus/Quit send the application messages. Scenes are built by actions the host
// registers. Not part of Unity's API: the host's side of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public static class Engine
    {
        enum Phase { Normal, Fixed, EndOfFrame }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static int s_PendingScene = -1;
        static bool s_InFrame;
        static bool s_Paused;
        static long s_PhaseCount;
        static readonly MainThreadContext s_Context = new MainThreadContext();

        /// <summary>Work for the start of the next frame (stand-ins' completions, awaited continuations).</summary>
        internal static void Post(Action action) => s_Context.Post(_ => action(), null);

        /// <summary>Unity's synchronization context: what is posted runs on the main thread at the next frame.</summary>
        sealed class MainThreadContext : System.Threading.SynchronizationContext
        {
            readonly Queue<(System.Threading.SendOrPostCallback, object)> m_Queue = new Queue<(System.Threading.SendOrPostCallback, object)>();

            public override void Post(System.Threading.SendOrPostCallback d, object state)
            {
                lock (m_Queue) m_Queue.Enqueue((d, state));
            }

            public void Run()
            {
                int count;
                lock (m_Queue) count = m_Queue.Count;
                for (int i = 0; i < count; i++)
                {
                    (System.Threading.SendOrPostCallback, object) item;
                    lock (m_Queue) item = m_Queue.Dequeue();
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>The index of the scene last built, -1 before any.</summary>
        public static int LoadedScene { get; private set; } = -1;

        public static void RegisterScene(int index, Action build) => s_Scenes[index] = build;

        /// <summary>Runs one frame of deltaTime seconds; does nothing while the application is paused.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            if (s_Paused)
            {
                return;
            }
            s_InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                System.Threading.SynchronizationContext.SetSynchronizationContext(s_Context);
                s_Context.Run();
                foreach (var b in Behaviours())
                {
                    if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled && !b.m_Destroyed)
                    {
                        b.m_Started = true;
                        var result = Call(b, "Start", null);
                        if (result is IEnumerator routine)
                        {
                            StartCoroutine(b, routine);
                        }
                    }
                }
                // FixedUpdate runs exactly once per frame, whatever deltaTime is. Unity runs it
                // zero or more times a frame so that fixed steps keep pace with fixedDeltaTime.
                CallAll("FixedUpdate");
                Resume(Phase.Fixed);
                CallAll("Update");
                Resume(Phase.Normal);
                CallAll("LateUpdate");
                Resume(Phase.EndOfFrame);
                ProcessDestroys();
            }
            finally
            {
                s_InFrame = false;
            }
            if (s_PendingScene >= 0)
            {
                int scene = s_PendingScene;
                s_PendingScene = -1;
                BuildScene(scene);
            }
        }

        /// <summary>Runs frames in real time until done() is true or maxSeconds have passed; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds = 10f, float deltaTime = 1f / 60f)
        {
            var end = DateTime.Now.AddSeconds(maxSeconds);
            while (!done())
            {
                if (DateTime.Now >= end)
                {
                    return false;
                }
                Frame(deltaTime);
                System.Threading.Thread.Sleep((int)(deltaTime * 1000));
            }
            return true;
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(deltaTime);
            }
        }

        public static void Pause(bool paused)
        {
            s_Paused = false;
            SendToAll("OnApplicationPause", paused);
            s_Paused = paused;
        }

        public static void Focus(bool focused) => SendToAll("OnApplicationFocus", focused);

        public static void Quit() => SendToAll("OnApplicationQuit", null);

        /// <summary>Forgets every object, coroutine, scene and setting, for a fresh start in tests.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects)
            {
                go.m_Destroyed = true;
                go.m_Components.ForEach(c => c.m_Destroyed = true);
            }
            s_Objects.Clear();
            s_PendingDestroy.Clear();
            s_Coroutines.Clear();
            s_Scenes.Clear();
            s_PendingScene = -1;
            s_Paused = false;
            LoadedScene = -1;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
        }

        internal static void LoadScene(int index)
        {
            // Outside a frame the scene is built at once, and the call returns after its objects
            // exist. Unity's SceneManager.LoadScene always finishes the load in the next frame.
            if (s_InFrame)
            {
                s_PendingScene = index;
            }
            else
            {
                BuildScene(index);
            }
        }

        static void BuildScene(int index)
        {
            foreach (var go in AllObjects())
            {
                if (go.transform.parent == null && !go.m_KeepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            if (!s_Scenes.TryGetValue(index, out var build))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded");
                return;
            }
            LoadedScene = index;
            build();
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);

        /// <summary>Takes a GameObject out of the scene, as a prefab asset: no frames reach it, Find and scene loads skip it.</summary>
        internal static void MakeAsset(GameObject go) => Subtree(go).ForEach(g => s_Objects.Remove(g));

        internal static GameObject[] AllObjects() => s_Objects.Where(g => !g.m_Destroyed).ToArray();

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in AllObjects())
            {
                if (go.activeInHierarchy)
                {
                    list.AddRange(go.m_Components.OfType<MonoBehaviour>());
                }
            }
            return list;
        }

        static void CallAll(string message)
        {
            foreach (var b in Behaviours())
            {
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed)
                {
                    Call(b, message, null);
                }
            }
        }

        static void SendToAll(string message, object arg)
        {
            foreach (var b in Behaviours())
            {
                if (!b.m_Destroyed && b.m_Awoken)
                {
                    Call(b, message, arg == null ? null : new[] { arg });
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out var cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethod);
                }
                s_Methods[key] = found;
                return found;
            }
        }

        /// <summary>Calls the named message on the object, if it has one; exceptions are logged, as Unity does.</summary>
        internal static object Call(object target, string name, object[] args)
        {
            var method = FindMethod(target.GetType(), name, args?.Length ?? 0);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return null;
        }

        /// <summary>SendMessage: a method of that name with the value, or with no argument.</summary>
        internal static bool Send(Component c, string name, object value)
        {
            var method = FindMethod(c.GetType(), name, 1);
            object[] args = new[] { value };
            if (method == null)
            {
                method = FindMethod(c.GetType(), name, 0);
                args = null;
            }
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Awaken(Component c)
        {
            if (c is Behaviour b && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake", null);
                if (b.enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy)
                {
                    b.m_OnEnableCalled = true;
                    Call(b, "OnEnable", null);
                }
            }
        }

        internal static void SetEnabledState(Behaviour b, bool enabled)
        {
            if (enabled && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Call(b, "OnEnable", null);
            }
            else if (!enabled && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable", null);
                // Disabling a MonoBehaviour stops its coroutines here. In Unity, setting enabled
                // to false leaves running coroutines going, and only deactivating or destroying
                // the object stops them.
                if (b is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                }
            }
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                list.Add(t.gameObject);
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.m_Children[i]);
                }
            }
            return list;
        }

        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            foreach (var go in Subtree(root))
            {
                if (go.activeInHierarchy != nowActive)
                {
                    continue;
                }
                foreach (var b in go.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (nowActive)
                    {
                        if (!b.m_Awoken)
                        {
                            Awaken(b);
                        }
                        else if (b.enabled)
                        {
                            SetEnabledState(b, true);
                        }
                    }
                    else
                    {
                        SetEnabledState(b, false);
                        if (b is MonoBehaviour mb)
                        {
                            StopAllCoroutines(mb);
                        }
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var list = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var obj in list)
                {
                    if (!obj.m_Destroyed)
                    {
                        DestroyNow(obj);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = Subtree(go);
                foreach (var g in all)
                {
                    foreach (var b in g.m_Components.OfType<Behaviour>().ToArray())
                    {
                        DestroyBehaviour(b);
                    }
                }
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                    s_Objects.Remove(g);
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    DestroyBehaviour(b);
                }
                c.m_Destroyed = true;
                c.gameObject?.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        static void DestroyBehaviour(Behaviour b)
        {
            if (b.m_Destroyed)
            {
                return;
            }
            if (b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable", null);
            }
            if (b is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
            }
            if (b.m_Awoken)
            {
                Call(b, "OnDestroy", null);
            }
            b.m_Destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                // As in Unity: an inactive object starts no coroutine.
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                Finish(co);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == (object)owner && co.m_Routine == routine)
                {
                    Finish(co);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner))
                {
                    Finish(co);
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            s_Coroutines.Remove(co);
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = yielded;
                co.m_WaitPhase = s_PhaseCount;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitTime = Time.time;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame && co.m_WaitPhase < s_PhaseCount;
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed && co.m_WaitPhase < s_PhaseCount;
                case WaitForSeconds w:
                    return phase == Phase.Normal && Time.time - co.m_WaitTime >= w.m_Seconds;
                case Coroutine other:
                    return phase == Phase.Normal && other.m_Done;
                case AsyncOperation op:
                    return phase == Phase.Normal && op.isDone;
                default:
                    return phase == Phase.Normal && co.m_WaitFrame < Time.frameCount;
            }
        }

        static void Resume(Phase phase)
        {
            s_PhaseCount++;
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                var owner = co.m_Owner;
                if (owner == null || !owner.gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co, phase))
                {
                    co.m_Wait = null;
                    Step(co);
                }
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = original.ShallowCopy();
                copy.m_Destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var copies = new List<GameObject>();
            var root = CloneTree(source, map, copies);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            bool active = root.m_ActiveSelf;
            root.m_ActiveSelf = false;
            if (parent != null)
            {
                root.transform.SetParent(parent, worldStays);
            }
            root.m_ActiveSelf = active;
            if (root.activeInHierarchy)
            {
                foreach (var go in copies)
                {
                    if (go.activeInHierarchy)
                    {
                        foreach (var c in go.m_Components.ToArray())
                        {
                            Awaken(c);
                        }
                    }
                }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> copies)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            if (src.transform is RectTransform)
            {
                go.transform.ReplaceWith(new RectTransform());
            }
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            copies.Add(go);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.m_Children)
            {
                var childCopy = CloneTree(child.gameObject, map, copies);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly object Skip = new object();

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Engine).Assembly;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    var value = CopyValue(f.GetValue(src), map);
                    if (value != Skip)
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the clone, whatever its type. Unity's serializer
                // fills a null field of a [Serializable] class type with a new default instance.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return null;
                // Every UnityEvent field gets a fresh, empty event, so listeners set up in the
                // inspector are lost too. Unity copies persistent listeners into the clone and
                // drops only those added at run time.
                case Events.UnityEventBase _:
                    return Activator.CreateInstance(value.GetType(), true);
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return newArray;
            }
            var type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : FormatterServices.GetUninitializedObject(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
