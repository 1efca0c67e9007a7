// Stand-in for the Unity engine (UnityEngine): the player loop. EngineHost is the host's handle (not Unity
// API): the host (example/ and tests) drives frames with Step and prepares the world with DefineTags,
// MakePrefab and SetField. Core holds the engine's object registry and runs the script messages, found by
// name through reflection (private and inherited ones too), as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public static class EngineHost {

        private static bool s_InFrame;

        /// <summary>True once Quit ran (also through Application.Quit), until Reset.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>One frame: pending scene loads; Awake/OnEnable still pending; Start; FixedUpdate steps of
        /// Time.fixedDeltaTime from the accumulated frame time;
        /// Update; coroutines; LateUpdate; end-of-frame coroutines; pending Destroy.</summary>
        public static void Step(float deltaTime) {
            if(s_InFrame) {
                throw new InvalidOperationException("EngineHost.Step was called from inside a frame.");
            }
            s_InFrame = true;
            try {
                Time.BeginFrame(deltaTime);
                SceneManager.ProcessPendingLoads();
                Core.FlushPendingAwake();
                Core.RunStart();
                Core.RunFixedSteps();
                Core.RunMessage("Update");
                Core.RunCoroutines();
                Core.RunMessage("LateUpdate");
                Core.RunEndOfFrame();
                Core.ProcessDestroyQueue();
            } finally {
                s_InFrame = false;
            }
        }

        /// <summary>count frames of deltaTime. Frames run as fast as they can, except that while a Ping or
        /// UnityWebRequest is in flight each frame also waits up to deltaTime of real time for it, so that
        /// background network work can finish within the frames given.</summary>
        public static void RunFrames(int count, float deltaTime = 1f / 60f) {
            for(int i = 0; i < count; i++) {
                Step(deltaTime);
                Background.Wait(deltaTime);
            }
        }

        /// <summary>Steps until condition holds (checked before each frame and at the end), at most maxFrames
        /// frames (paced like RunFrames while network work is in flight).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime = 1f / 60f) {
            for(int i = 0; i < maxFrames; i++) {
                if(condition()) {
                    return true;
                }
                Step(deltaTime);
                Background.Wait(deltaTime);
            }
            return condition();
        }

        /// <summary>OnApplicationQuit to every live MonoBehaviour; PlayerPrefs changes are saved, as Unity does on quit.</summary>
        public static void Quit() {
            HasQuit = true;
            Core.Broadcast("OnApplicationQuit");
            PlayerPrefs.SaveIfChanged();
        }

        /// <summary>For tests: destroys every object (OnDisable/OnDestroy run), forgets registered scenes, tags
        /// and prefabs; Time, Input, quality level, reachability, Debug.logger.logEnabled back to their
        /// defaults; the PlayerPrefs cache is dropped (unsaved changes are lost).</summary>
        public static void Reset() {
            if(s_InFrame) {
                throw new InvalidOperationException("EngineHost.Reset was called from inside a frame.");
            }
            Core.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DropCache();
            Application.Reset();
            QualitySettings.Reset();
            Debug.logger.logEnabled = true;
            HasQuit = false;
        }

        /// <summary>Adds tags to the project's tag list (Unity's built-in ones, "Untagged" and "MainCamera"
        /// among them, always exist).</summary>
        public static void DefineTags(params string[] tags) {
            foreach(string tag in tags) {
                Core.tags.Add(tag);
            }
        }

        /// <summary>Turns a built object (with its children) into an asset: out of every scene, never awake,
        /// not found by Find/FindObjectOfType, kept across scene loads until Reset. Instantiate makes live
        /// copies. Build it inside a scene builder (Awake is deferred there), or inactive, so that no Awake
        /// runs on the asset itself.</summary>
        public static GameObject MakePrefab(GameObject go) {
            Core.MakeAsset(go);
            return go;
        }

        /// <summary>Sets a field (private ones and those of base classes too) or, failing that, a property.
        /// Numbers are converted to the field's type, and arrays/lists to the field's array or list type.</summary>
        public static void SetField(object target, string fieldName, object value) {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for(Type t = target.GetType(); t != null; t = t.BaseType) {
                FieldInfo field = t.GetField(fieldName, flags);
                if(field != null) {
                    field.SetValue(target, ConvertTo(value, field.FieldType));
                    return;
                }
                PropertyInfo property = t.GetProperty(fieldName, flags);
                if(property != null && property.GetSetMethod(true) != null) {
                    property.SetValue(target, ConvertTo(value, property.PropertyType));
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().FullName, fieldName);
        }

        private static object ConvertTo(object value, Type type) {
            if(value == null || type.IsInstanceOfType(value)) {
                return value;
            }
            if(type.IsEnum) {
                return Enum.ToObject(type, value);
            }
            if(value is IEnumerable && !(value is string)) {
                Type element = type.IsArray ? type.GetElementType()
                    : (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null);
                if(element != null) {
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach(object item in (IEnumerable)value) {
                        list.Add(ConvertTo(item, element));
                    }
                    if(!type.IsArray) {
                        return list;
                    }
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
            }
            if(type.IsPrimitive && value is IConvertible) {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }

    /// <summary>Counts the background operations (Ping, UnityWebRequest) in flight.</summary>
    internal static class Background {

        private static int s_Running;
        private static readonly System.Threading.SemaphoreSlim s_Finished = new System.Threading.SemaphoreSlim(0);

        internal static void Started() {
            System.Threading.Interlocked.Increment(ref s_Running);
        }

        internal static void Finished() {
            System.Threading.Interlocked.Decrement(ref s_Running);
            s_Finished.Release();
        }

        /// <summary>Waits up to the given seconds of real time for one operation to finish, if any is running.</summary>
        internal static void Wait(float seconds) {
            while(s_Finished.CurrentCount > 0) {
                s_Finished.Wait(0);
            }
            if(System.Threading.Volatile.Read(ref s_Running) > 0 && seconds > 0f) {
                s_Finished.Wait(TimeSpan.FromSeconds(seconds));
            }
        }
    }

    /// <summary>The engine's internals: object registry, lifecycle, messages, coroutines, destruction.</summary>
    internal static class Core {

        private sealed class Timed {
            public Object target;
            public double time;
        }

        private static readonly string[] s_BuiltinTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };

        internal static readonly List<GameObject> objects = new List<GameObject>();          // live, creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();  // live, add order
        internal static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        internal static readonly HashSet<string> tags = new HashSet<string>(s_BuiltinTags);
        internal static int deferDepth;
        private static readonly List<GameObject> s_Assets = new List<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Timed> s_Destroys = new List<Timed>();
        private static readonly Dictionary<Type, Dictionary<(string, int), MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<(string, int), MethodInfo>>();

        // ---------------------------------------------------------------- registry

        internal static void RegisterGameObject(GameObject go) {
            go.m_Scene = SceneManager.SceneForNewObject();
            objects.Add(go);
        }

        internal static bool IsTagDefined(string tag) {
            return tag != null && tags.Contains(tag);
        }

        internal static IEnumerable<GameObject> ActiveGameObjects() {
            for(int i = 0; i < objects.Count; i++) {
                GameObject go = objects[i];
                if(!go.m_Destroyed && go.activeInHierarchy) {
                    yield return go;
                }
            }
        }

        /// <summary>The GameObjects / components of the type on active objects, in creation order.</summary>
        internal static IEnumerable<Object> LiveObjects(Type type) {
            foreach(GameObject go in ActiveGameObjects()) {
                if(type.IsInstanceOfType(go)) {
                    yield return go;
                    continue;
                }
                foreach(Component c in go.m_Components.ToArray()) {
                    if(!c.m_Destroyed && type.IsInstanceOfType(c)) {
                        yield return c;
                    }
                }
            }
        }

        internal static void Compact() {
            objects.RemoveAll(go => go.m_Destroyed);
            behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void MakeAsset(GameObject go) {
            if(go.transform.m_Parent != null) {
                go.transform.SetParent(null, true);
            }
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            foreach(GameObject g in all) {
                g.m_IsAsset = true;
                g.m_Scene = null;
                foreach(Component c in g.m_Components) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if(mb != null) {
                        mb.m_AwakePending = false;
                        mb.m_EnabledState = false;
                        StopCoroutines(mb);
                        behaviours.Remove(mb);
                        pendingAwake.Remove(mb);
                    }
                }
                objects.Remove(g);
            }
            if(!s_Assets.Contains(go)) {
                s_Assets.Add(go);
            }
        }

        private static void Collect(GameObject go, List<GameObject> into) {
            into.Add(go);
            foreach(Transform child in go.transform.m_Children) {
                Collect(child.gameObject, into);
            }
        }

        // ---------------------------------------------------------------- lifecycle

        internal static void RefreshTree(GameObject go) {
            foreach(Component c in go.m_Components.ToArray()) {
                MonoBehaviour mb = c as MonoBehaviour;
                if(mb != null) {
                    mb.RefreshState();
                }
            }
            foreach(Transform child in go.transform.m_Children.ToArray()) {
                if(child.gameObject.m_ActiveSelf) {
                    RefreshTree(child.gameObject);
                }
            }
        }

        internal static void FlushPendingAwake() {
            if(deferDepth > 0) {
                return;
            }
            while(pendingAwake.Count > 0) {
                MonoBehaviour[] list = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach(MonoBehaviour mb in list) {
                    mb.m_AwakePending = false;
                    mb.RefreshState();
                }
            }
        }

        // ---------------------------------------------------------------- messages

        private static MethodInfo FindMethod(Type type, string name, int parameterCount) {
            Dictionary<(string, int), MethodInfo> byName;
            if(!s_Methods.TryGetValue(type, out byName)) {
                byName = new Dictionary<(string, int), MethodInfo>();
                s_Methods[type] = byName;
            }
            (string, int) key = (name, parameterCount);
            MethodInfo found;
            if(byName.TryGetValue(key, out found)) {
                return found;
            }
            for(Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach(MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if(m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition && !m.IsAbstract) {
                        found = m;
                        break;
                    }
                }
            }
            byName[key] = found;
            return found;
        }

        /// <summary>Calls the named message if the script has it; an exception is logged (as Unity does), not thrown.</summary>
        internal static object SendMessage(MonoBehaviour target, string name, params object[] args) {
            MethodInfo method = FindMethod(target.GetType(), name, args.Length);
            if(method == null) {
                return null;
            }
            try {
                return method.Invoke(target, args);
            } catch(TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            } catch(Exception e) {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void Broadcast(string message, params object[] args) {
            foreach(MonoBehaviour mb in behaviours.ToArray()) {
                if(!mb.m_Destroyed && mb.m_Awoken && mb.gameObject.activeInHierarchy) {
                    SendMessage(mb, message, args);
                }
            }
        }

        private static bool Runs(MonoBehaviour mb) {
            return !mb.m_Destroyed && mb.m_Started && mb.m_EnabledState;
        }

        internal static void RunStart() {
            foreach(MonoBehaviour mb in behaviours.ToArray()) {
                if(!mb.m_Destroyed && !mb.m_Started && mb.m_EnabledState) {
                    mb.m_Started = true;
                    IEnumerator routine = SendMessage(mb, "Start") as IEnumerator;
                    if(routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) {
                        StartCoroutine(mb, routine);
                    }
                }
            }
        }

        internal static void RunMessage(string message) {
            foreach(MonoBehaviour mb in behaviours.ToArray()) {
                if(Runs(mb) && FindMethod(mb.GetType(), message, 0) != null) {
                    SendMessage(mb, message);
                }
            }
        }

        internal static void RunFixedSteps() {
            double step = Time.fixedDeltaTime;
            while(Time.s_FixedAccumulator >= step - 1e-7) {
                Time.s_FixedAccumulator -= step;
                Time.s_FixedTime += step;
                Time.s_InFixedStep = true;
                try {
                    RunMessage("FixedUpdate");
                } finally {
                    Time.s_InFixedStep = false;
                }
                step = Time.fixedDeltaTime;
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            Coroutine c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach(Coroutine c in s_Coroutines) {
                if(ReferenceEquals(c.m_Owner, owner)) {
                    c.m_Done = true;
                }
            }
        }

        private static bool OwnerAlive(Coroutine c) {
            return !c.m_Owner.m_Destroyed && c.m_Owner.m_GameObject != null && c.m_Owner.m_GameObject.activeInHierarchy;
        }

        /// <summary>Runs the coroutine to its next yield. A nested IEnumerator (CustomYieldInstruction
        /// included) runs at once in its place; the parent goes on when it ends.</summary>
        private static void Advance(Coroutine c) {
            while(!c.m_Done) {
                if(c.m_Stack.Count == 0) {
                    c.m_Done = true;
                    ResumeWaitersOf(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch(Exception e) {
                    Debug.LogException(e);
                    c.m_Done = true;
                    return;
                }
                if(c.m_Done) {
                    return;
                }
                if(!moved) {
                    c.m_Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if(yielded is IEnumerator) {
                    c.m_Stack.Push((IEnumerator)yielded);
                    continue;
                }
                c.m_Waiting = yielded;
                c.m_YieldFrame = Time.frameCount;
                if(yielded is WaitForSeconds) {
                    c.m_ResumeTime = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
                }
                return;
            }
        }

        private static void ResumeWaitersOf(Coroutine finished) {
            foreach(Coroutine c in s_Coroutines.ToArray()) {
                if(!c.m_Done && c.m_Waiting == finished && OwnerAlive(c)) {
                    c.m_Waiting = null;
                    Advance(c);
                }
            }
        }

        private static bool Ready(Coroutine c) {
            object waiting = c.m_Waiting;
            if(waiting is WaitForEndOfFrame || c.m_YieldFrame >= Time.frameCount) {
                return false;
            }
            if(waiting is WaitForSeconds) {
                return Time.s_Time >= c.m_ResumeTime - 1e-5;
            }
            if(waiting is Coroutine) {
                return ((Coroutine)waiting).m_Done;
            }
            if(waiting is AsyncOperation) {
                return ((AsyncOperation)waiting).isDone;
            }
            return true;
        }

        internal static void RunCoroutines() {
            foreach(Coroutine c in s_Coroutines.ToArray()) {
                if(c.m_Done) {
                    continue;
                }
                if(!OwnerAlive(c)) {
                    c.m_Done = true;
                } else if(Ready(c)) {
                    Advance(c);
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void RunEndOfFrame() {
            foreach(Coroutine c in s_Coroutines.ToArray()) {
                if(!c.m_Done && c.m_Waiting is WaitForEndOfFrame && OwnerAlive(c)) {
                    Advance(c);
                }
            }
        }

        // ---------------------------------------------------------------- destruction

        internal static void ScheduleDestroy(Object target, float delay) {
            s_Destroys.Add(new Timed { target = target, time = Time.s_Time + delay });
        }

        internal static void ProcessDestroyQueue() {
            for(int round = 0; round < 16; round++) {
                List<Timed> due = s_Destroys.FindAll(d => d.time <= Time.s_Time + 1e-5);
                if(due.Count == 0) {
                    break;
                }
                s_Destroys.RemoveAll(due.Contains);
                foreach(Timed d in due) {
                    DestroyNow(d.target);
                }
            }
            Compact();
        }

        internal static void DestroyNow(Object target) {
            if(target.m_Destroyed || target.m_BeingDestroyed) {
                return;
            }
            if(target is GameObject) {
                DestroyGameObject((GameObject)target);
            } else if(target is Transform) {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            } else if(target is Component) {
                DestroyComponent((Component)target);
            } else {
                target.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go) {
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            foreach(GameObject g in all) {
                g.m_BeingDestroyed = true;
            }
            foreach(GameObject g in all) {
                foreach(Component c in g.m_Components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if(mb != null && mb.m_EnabledState) {
                        mb.m_EnabledState = false;
                        SendMessage(mb, "OnDisable");
                    }
                }
            }
            foreach(GameObject g in all) {
                foreach(Component c in g.m_Components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if(mb != null && mb.m_Awoken && !mb.m_Destroyed) {
                        SendMessage(mb, "OnDestroy");
                    }
                }
            }
            foreach(GameObject g in all) {
                foreach(Component c in g.m_Components) {
                    c.m_Destroyed = true;
                    if(c is MonoBehaviour) {
                        StopCoroutines((MonoBehaviour)c);
                    }
                }
                g.m_Destroyed = true;
            }
            Transform parent = go.transform.m_Parent;
            if(parent != null) {
                parent.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
        }

        private static void DestroyComponent(Component component) {
            MonoBehaviour mb = component as MonoBehaviour;
            component.m_BeingDestroyed = true;
            if(mb != null) {
                if(mb.m_EnabledState) {
                    mb.m_EnabledState = false;
                    SendMessage(mb, "OnDisable");
                }
                if(mb.m_Awoken) {
                    SendMessage(mb, "OnDestroy");
                }
                StopCoroutines(mb);
            }
            component.m_Destroyed = true;
            if(component.m_GameObject != null) {
                component.m_GameObject.m_Components.Remove(component);
            }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Instantiate(Object original, Transform parent) {
            if(original == null) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if(source == null && original is Component) {
                source = ((Component)original).gameObject;
            }
            if(source == null) {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> remap = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, remap);
            copy.name = source.name + "(Clone)";
            foreach(KeyValuePair<Object, Object> pair in remap) {
                if(pair.Key is Component && !(pair.Key is Transform)) {
                    Serialization.CopyFields(pair.Key, pair.Value, remap);
                }
            }
            if(parent != null) {
                copy.m_Scene = parent.gameObject.Root.m_Scene;
                copy.transform.SetParent(parent, false);
            }
            RefreshTree(copy);
            return remap[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parentCopy, Dictionary<Object, Object> remap) {
            Transform sourceTransform = source.transform;
            Transform transform = (Transform)Activator.CreateInstance(sourceTransform.GetType(), true);
            transform.m_LocalPosition = sourceTransform.m_LocalPosition;
            transform.m_LocalRotation = sourceTransform.m_LocalRotation;
            transform.m_LocalScale = sourceTransform.m_LocalScale;
            RectTransform sourceRect = sourceTransform as RectTransform;
            if(sourceRect != null) {
                RectTransform rect = (RectTransform)transform;
                rect.m_SizeDelta = sourceRect.m_SizeDelta;
                rect.m_Pivot = sourceRect.m_Pivot;
            }
            GameObject go = new GameObject(source.name, transform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.m_Tag = source.m_Tag;
            remap[source] = go;
            remap[sourceTransform] = transform;
            if(parentCopy != null) {
                transform.m_Parent = parentCopy;
                parentCopy.m_Children.Add(transform);
            }
            foreach(Component component in source.m_Components) {
                if(component is Transform) {
                    continue;
                }
                Component c = (Component)Activator.CreateInstance(component.GetType(), true);
                if(component is Behaviour) {
                    ((Behaviour)c).SetEnabledSilently(((Behaviour)component).enabled);
                }
                go.AttachComponent(c);
                remap[component] = c;
            }
            foreach(Transform child in sourceTransform.m_Children) {
                CopyHierarchy(child.gameObject, transform, remap);
            }
            return go;
        }

        // ---------------------------------------------------------------- reset

        internal static void Reset() {
            pendingAwake.Clear();
            deferDepth = 0;
            for(int round = 0; round < 8; round++) {
                List<GameObject> roots = objects.FindAll(go => !go.m_Destroyed && go.transform.m_Parent == null);
                if(roots.Count == 0) {
                    break;
                }
                foreach(GameObject root in roots) {
                    DestroyNow(root);
                }
            }
            foreach(GameObject go in objects) {
                go.m_Destroyed = true;
            }
            foreach(GameObject asset in s_Assets) {
                List<GameObject> all = new List<GameObject>();
                Collect(asset, all);
                foreach(GameObject g in all) {
                    foreach(Component c in g.m_Components) {
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            pendingAwake.Clear();
            s_Assets.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            tags.Clear();
            tags.UnionWith(s_BuiltinTags);
        }
    }
}
