// Stand-in for the Unity engine's player loop: object registry, messages by reflection, coroutines, Invoke, simulated time,
// scene loading through builders that the host registers, serialized-field filling, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Raised once a frame after Update and LateUpdate (tweens run on it).</summary>
        public static event Action FrameTick;
        /// <summary>Checks that return true while a part still has work in flight.</summary>
        public static readonly List<Func<bool>> Pending = new List<Func<bool>>();
        /// <summary>Origin -> origin: where a URL named in the code really goes (the stand-in server on this machine).</summary>
        public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Where Debug and stand-in output goes.</summary>
        public static TextWriter Output = Console.Out;
        public const float FrameTime = 0.02f;

        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<WWW> requests = new List<WWW>();
        static string pendingScene;
        static int building;
        static readonly List<MonoBehaviour> built = new List<MonoBehaviour>();

        public static string ActiveScene { get; private set; } = "";
        /// <summary>Application.Quit was called: the player ends (the host stops reading commands).</summary>
        public static bool QuitRequested { get; internal set; }
        public static bool IsBusy => pendingScene != null || Live().Any(mb => !mb.started) || destroyQueue.Count > 0 || requests.Any(r => !r.isDone && r.waited < RequestPatience) || Pending.Any(p => p());

        public static void Log(string line) { lock (Output) Output.WriteLine(line); }

        /// <summary>A fresh engine: no objects, no prefs, time at zero, data under the given folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in objects.ToList()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear(); roots.Clear(); routines.Clear(); invocations.Clear(); destroyQueue.Clear(); requests.Clear();
            pendingScene = null; ActiveScene = ""; building = 0; built.Clear(); QuitRequested = false;
            Time.Reset();
            Input.Clear();
            Application.persistentDataPath = persistentDataPath;
            Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Load();
            Resources.ClearCache();
        }

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Loads the scene the game starts with, as the player does at launch.</summary>
        public static void LoadFirstScene(string name)
        {
            LoadScene(name);
            if (pendingScene != null) DoLoadScene();
        }

        // ---- objects ----
        internal static void Register(GameObject go)
        {
            objects.Add(go);
            roots.Add(go);
        }

        internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();

        internal static GameObject Find(string name) => AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        /// <summary>The object at a path of names from a root ("Canvas/Panel/Button"), active or not; "Name#2" is the second child of that name.</summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject r in roots.ToList())
                if (!r.isAsset && !r.destroyed && r.name == parts[0])
                {
                    if (parts.Length == 1) return r;
                    Transform t = r.transform;
                    foreach (string part in parts[1].Split('/')) t = t == null ? null : NthChild(t, part);
                    if (t != null) return t.gameObject;
                }
            return null;
        }

        static Transform NthChild(Transform parent, string part)
        {
            Transform exact = parent.children.FirstOrDefault(c => c.gameObject.name == part);
            int hash = part.LastIndexOf('#'), n;
            if (exact != null || hash < 1 || !int.TryParse(part.Substring(hash + 1), out n) || n < 1) return exact;
            return parent.children.Where(c => c.gameObject.name == part.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
        }

        public static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                int before = t.parent == null ? 0 : t.parent.children.TakeWhile(c => c != t).Count(c => c.gameObject.name == t.gameObject.name);
                names.Insert(0, t.gameObject.name + (before > 0 ? "#" + (before + 1) : ""));
            }
            return string.Join("/", names);
        }

        public static IEnumerable<GameObject> Roots => roots.Where(r => !r.destroyed && !r.isAsset).ToList();

        /// <summary>Takes an object out of the scene as a prefab asset (it gets no messages; Instantiate clones it into the scene).</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.SetParent(null, false);
            roots.Remove(go);
            foreach (Transform t in Descendants(go.transform)) t.gameObject.isAsset = true;
            return go;
        }

        static IEnumerable<Transform> Descendants(Transform t)
        {
            yield return t;
            foreach (Transform c in t.children.ToList()) foreach (Transform d in Descendants(c)) yield return d;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            Component c;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            // No component that a RequireComponent attribute names is added along with this one,
            // whereas Unity's AddComponent adds such required components itself.
            c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (building > 0 || go.isAsset)
            {
                if (c is MonoBehaviour b) built.Add(b);
                return c;
            }
            Fill(c);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Awaken(mb);
            return c;
        }

        /// <summary>Builds objects as a scene does: Awake waits until the whole batch exists and its empty serialized fields are filled.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building > 0) return;
            var batch = built.ToList();
            built.Clear();
            foreach (MonoBehaviour b in batch) if (!b.destroyed) Fill(b);
            batch = batch.Concat(built).ToList();
            built.Clear();
            foreach (MonoBehaviour b in batch) if (!b.destroyed && !b.gameObject.isAsset && b.gameObject.activeInHierarchy) Awaken(b);
        }

        // ---- serialized-field filling (what a scene file would have set) ----
        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static bool IsStubType(Type t) => t.Assembly == typeof(Engine).Assembly;

        /// <summary>Fills a component's empty serialized fields now (a builder that arranges the filled objects calls it).</summary>
        public static void Fill(Component c) => Fill(c, new HashSet<Type>());

        internal static void Fill(Component c, HashSet<Type> chain)
        {
            if (IsStubType(c.GetType()) || chain.Count > 6) return;
            chain = new HashSet<Type>(chain) { c.GetType() };
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetCustomAttribute<HideInInspector>() != null) continue; // the inspector cannot set it: the scene leaves it empty
                object value = f.GetValue(c);
                Type ft = f.FieldType;
                Type element = ft.IsArray ? ft.GetElementType()
                    : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (element != null && Fillable(element))
                {
                    var list = value as IList;
                    if (list == null) { f.SetValue(c, ft.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(ft)); continue; }
                    for (int i = 0; i < list.Count; i++)
                        if (IsNull(list[i])) list[i] = Make(element, f.Name + i, c, chain);
                }
                else if (Fillable(ft) && IsNull(value))
                {
                    // A serialized reference left empty gets a made object here: a placeholder
                    // sprite, a 2×2 texture, a new clip, or a new child object carrying the
                    // component. Unity leaves an unassigned reference null.
                    object made = Make(ft, f.Name, c, chain);
                    if (made != null) f.SetValue(c, made);
                }
            }
        }

        static bool IsNull(object o) => o == null || (o is Object uo && uo == null);

        static bool Fillable(Type t) =>
            t == typeof(GameObject) || t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(Texture) || t == typeof(AudioClip) ||
            (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour));

        static object Make(Type t, string name, Component owner, HashSet<Type> chain)
        {
            if (t == typeof(Sprite)) return Sprite.Placeholder(name);
            if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(2, 2) { name = name };
            if (t == typeof(AudioClip)) return new AudioClip { name = name };
            if (chain.Contains(t)) return null;
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            child.isAsset = owner.gameObject.isAsset;
            if (t == typeof(GameObject)) return child;
            if (t == typeof(Transform) || t == typeof(RectTransform)) return child.transform;
            building++;
            Component made;
            try
            {
                made = child.AddComponent(t);
                if (made is UI.Selectable) child.AddComponent<UI.Image>();
            }
            finally { building--; }
            Fill(made, chain);
            return made;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The most derived method of that name (private ones too), as Unity finds its messages.</summary>
        public static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[(type, name)] = m;
            return m;
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null) return;
            try
            {
                object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Transform t in Descendants(go.transform))
            {
                GameObject g = t.gameObject;
                if (g != go && !g.activeSelf) continue;
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (nowActive)
                    {
                        if (!mb.awoken) { if (building == 0) Awaken(mb); }
                        else if (mb.enabled) Send(mb, "OnEnable");
                    }
                    else
                    {
                        if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                        routines.RemoveAll(r => r.owner == mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!mb.awoken) return;
            Send(mb, enabled ? "OnEnable" : "OnDisable");
        }

        static IEnumerable<MonoBehaviour> Live() =>
            objects.Where(g => !g.destroyed && !g.isAsset && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                   .Where(mb => !mb.destroyed && mb.enabled && mb.awoken).ToList();

        /// <summary>Sends a message to every active component that has it (e.g. OnApplicationQuit).</summary>
        public static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in objects.Where(g => !g.destroyed && !g.isAsset).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.awoken).ToList())
                Send(mb, message);
        }

        // ---- frame loop ----
        public static void Frame()
        {
            WaitForRequests();
            // Simulated time moves by exactly FrameTime (0.02 s) each frame, so 50 frames make one
            // second, unlike Unity, whose frame time follows the real clock.
            Time.Advance(FrameTime);
            foreach (MonoBehaviour mb in Live()) if (!mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
            Input.BeginFrame();
            foreach (MonoBehaviour mb in Live()) Send(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in Live()) if (mb.started) Send(mb, "Update");
            RunInvocations();
            RunRoutines(false);
            foreach (MonoBehaviour mb in Live()) if (mb.started) Send(mb, "LateUpdate");
            FrameTick?.Invoke();
            RunRoutines(true);
            Input.EndFrame();
            DestroyQueued();
            if (pendingScene != null) DoLoadScene();
        }

        /// <summary>Runs frames for a stretch of simulated time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames until nothing is pending (requests, queued events, tweens, scene loads), within a limit of simulated time.</summary>
        public static void RunUntilIdle(float maxSeconds = 30f)
        {
            Frame(); Frame();
            float end = Time.time + maxSeconds;
            while (IsBusy && Time.time < end) Frame();
        }

        const long RequestPatience = 3000;

        // A request to this machine answers within a frame: the frame waits for it (a while at most, so that a request
        // that hangs lets the simulated clock go on, as a slow network does).
        static void WaitForRequests()
        {
            foreach (WWW r in requests.Where(r => !r.isDone && r.waited < RequestPatience).ToList())
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                r.task.Wait(TimeSpan.FromMilliseconds(RequestPatience - r.waited));
                r.waited += clock.ElapsedMilliseconds;
            }
            requests.RemoveAll(r => r.isDone);
        }

        // ---- destruction ----
        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform t in Descendants(go.transform).Reverse())
                {
                    GameObject g = t.gameObject;
                    foreach (Component c in g.components.ToList()) DestroyComponent(c, wasActive && g.activeInHierarchy);
                    g.destroyed = true;
                    objects.Remove(g);
                    roots.Remove(g);
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform)) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (active && mb.enabled) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            c.destroyed = true;
            routines.RemoveAll(r => r.owner == c);
            invocations.RemoveAll(i => i.owner == c);
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pendingScene = name;
        }

        static void DoLoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject r in roots.ToList()) if (!r.keepOnLoad && !r.isAsset) DestroyNow(r);
            ActiveScene = name;
            Time.LevelLoaded();
            Build(sceneBuilders[name]);
        }

        // ---- cloning ----
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go) return CloneTree(go, parent);
            if (original is Component c) { GameObject copy = CloneTree(c.gameObject, parent); return copy.components[c.gameObject.components.IndexOf(c)]; }
            if (original is Texture2D tex) return tex.Copy();
            // Any other asset (a sprite, an audio clip) comes back as the very same object,
            // whereas Unity's Instantiate returns a copy of it.
            return original;
        }

        static GameObject CloneTree(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var outer = built.ToList();
            built.Clear();
            building++;
            GameObject copy;
            try
            {
                copy = CopyObject(source, map);
                copy.name = source.name + "(Clone)";
                copy.transform.SetParent(parent, false);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            finally { building--; }
            var fresh = built.ToList();
            built.Clear();
            built.AddRange(outer);
            if (building > 0) built.AddRange(fresh);
            else foreach (MonoBehaviour b in fresh) if (!b.destroyed && b.gameObject.activeInHierarchy) Awaken(b);
            return copy;
        }

        static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { tag = source.tag };
            g.activeSelfFlag = source.activeSelfFlag;
            map[source] = g;
            Transform st = source.transform, gt = g.transform;
            map[st] = gt;
            // Of the transform, only local position, scale and rotation (through Euler angles) and
            // a RectTransform's size and pivot carry over; Unity's Instantiate copies every
            // serialized transform value.
            gt.localPosition = st.localPosition; gt.localScale = st.localScale; gt.localEulerAngles = st.localEulerAngles;
            if (st is RectTransform sr && gt is RectTransform gr) { gr.sizeDelta = sr.sizeDelta; gr.pivot = sr.pivot; }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = g;
                g.components.Add(nc);
                if (nc is MonoBehaviour mb) { mb.enabled = ((MonoBehaviour)c).enabled; built.Add(mb); }
                else if (nc is Behaviour nb) nb.enabled = ((Behaviour)c).enabled;
                map[c] = nc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CopyObject(child.gameObject, map);
                cc.transform.SetParent(gt, false);
            }
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (!IsStubType(t) && !IsSerialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Events.UnityEventBase e) return CopyListeners(e, map);
            if (v is Array a)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in l) n.Add(CopyValue(x, map));
                return n;
            }
            // Any other value is handed over as it is, so an instance of a serializable class ends
            // up shared by the clone and the original. Unity gives the clone its own copy of such
            // an instance.
            return v;
        }

        // A fresh event keeping only the listeners wired to objects of the cloned tree (as a prefab's inspector-wired buttons), bound to the clones.
        static object CopyListeners(Events.UnityEventBase e, Dictionary<Object, Object> map)
        {
            // Listeners added in code are kept when their target is in the tree, and
            // inspector-wired ones whose target is outside it are dropped. Unity's Instantiate
            // does the reverse: it copies no listener added in code, and it keeps inspector-wired
            // listeners that point at outside objects.
            var copy = (Events.UnityEventBase)Activator.CreateInstance(e.GetType());
            foreach (Delegate d in e.Listeners)
                if (d.Target is Object target && map.TryGetValue(target, out Object clone))
                    copy.Listeners.Add(Delegate.CreateDelegate(d.GetType(), clone, d.Method));
            return copy;
        }

        // ---- coroutines ----
        class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public IEnumerator root;
            public Coroutine handle;
            public object wait;
            public float waitUntil;
            public bool done;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner, root = routine, handle = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c) => Stop(routines.Where(r => r.owner == owner && r.handle == c));
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator e) => Stop(routines.Where(r => r.owner == owner && r.root == e));
        static void Stop(IEnumerable<Routine> which) { foreach (Routine r in which.ToList()) Finish(r); }

        static void Step(Routine r)
        {
            while (!r.done)
            {
                if (r.stack.Count == 0) { Finish(r); return; }
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(r); return; }
                if (r.done) return;
                if (!more) { r.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { r.stack.Push(nested); continue; }
                r.wait = y;
                if (y is WaitForSeconds ws) r.waitUntil = Time.time + ws.seconds;
                return;
            }
        }

        static void Finish(Routine r) { r.done = true; r.handle.done = true; routines.Remove(r); }

        static bool Ready(Routine r, bool endOfFrame)
        {
            object w = r.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= r.waitUntil - 1e-4f;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is Coroutine co) return co.done;
            return true;
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (r.done || !routines.Contains(r) || r.owner.destroyed || !Ready(r, endOfFrame)) continue;
                r.wait = null;
                Step(r);
            }
        }

        // ---- Invoke ----
        class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat; }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (FindMethod(owner.GetType(), method) == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called."); return; }
            invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + Math.Max(0f, delay), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) => invocations.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvocations()
        {
            foreach (Invocation i in invocations.OrderBy(x => x.at).ToList())
            {
                if (!invocations.Contains(i) || Time.time < i.at - 1e-4f || i.owner.destroyed) continue;
                if (i.repeat > 0) i.at += i.repeat; else invocations.Remove(i);
                Send(i.owner, i.method);
            }
        }

    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal bool done; }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
