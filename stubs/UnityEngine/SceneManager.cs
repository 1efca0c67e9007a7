// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are not files here, so the host
// registers a builder per scene name (SceneManager.RegisterScene) that creates the scene's objects; loads
// take effect at the start of the next frame, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {

    public enum LoadSceneMode {
        Single,
        Additive
    }

    internal sealed class SceneData {

        public readonly string name;
        public bool loaded;

        public SceneData(string name) {
            this.name = name;
        }
    }

    public struct Scene {

        internal readonly SceneData m_Data;

        internal Scene(SceneData data) {
            m_Data = data;
        }

        public string name {
            get { return m_Data == null ? null : m_Data.name; }
        }

        public bool isLoaded {
            get { return m_Data != null && m_Data.loaded; }
        }
    }

    public static class SceneManager {

        private sealed class PendingLoad {
            public SceneData scene;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();   // loaded and loading, in order
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static SceneData s_Active;
        private static SceneData s_Building;
        internal static SceneData dontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad") { loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host: the builder creates the scene's objects (new GameObject, AddComponent, fields set
        /// as the scene file would); Awake/OnEnable run after it returns, in creation order.</summary>
        public static void RegisterScene(string name, Action build) {
            s_Builders[name] = build;
        }

        public static Scene GetActiveScene() {
            return new Scene(ActiveSceneData());
        }

        public static bool SetActiveScene(Scene scene) {
            if(!scene.isLoaded || !s_Scenes.Contains(scene.m_Data)) {
                return false;
            }
            s_Active = scene.m_Data;
            return true;
        }

        public static Scene GetSceneByName(string name) {
            foreach(SceneData scene in s_Scenes) {
                if(scene.name == name) {
                    return new Scene(scene);
                }
            }
            return new Scene(null);
        }

        public static void LoadScene(string sceneName) {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            Request(sceneName, mode);
        }

        /// <summary>Destroys the scene's objects at once (OnDisable/OnDestroy run) and returns a done operation.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            SceneData data = scene.m_Data;
            // This stub unloads even the last loaded scene, while Unity refuses to unload the last
            // loaded scene with an error and returns null.
            if(data == null || !s_Scenes.Contains(data)) {
                return null;
            }
            s_Pending.RemoveAll(p => p.scene == data);
            Unload(data);
            return new AsyncOperation { m_Done = true };
        }

        private static AsyncOperation Request(string sceneName, LoadSceneMode mode) {
            if(!s_Builders.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            PendingLoad load = new PendingLoad { scene = new SceneData(sceneName), mode = mode, operation = new AsyncOperation() };
            s_Scenes.Add(load.scene);
            s_Pending.Add(load);
            return load.operation;
        }

        // ---------------------------------------------------------------- engine side

        /// <summary>The scene new objects belong to: the one being built, else the active one (a default
        /// scene is made when there is none).</summary>
        internal static SceneData SceneForNewObject() {
            return s_Building ?? ActiveSceneData();
        }

        private static SceneData ActiveSceneData() {
            if(s_Active != null && (s_Active.loaded || s_Active == s_Building)) {
                return s_Active;
            }
            s_Active = s_Scenes.Find(s => s.loaded);
            if(s_Active == null && s_Building != null) {
                return s_Building;
            }
            if(s_Active == null) {
                s_Active = new SceneData("Untitled") { loaded = true };
                s_Scenes.Add(s_Active);
            }
            return s_Active;
        }

        /// <summary>Start of a frame: carries out the loads requested before it.</summary>
        internal static void ProcessPendingLoads() {
            List<PendingLoad> loads = new List<PendingLoad>(s_Pending);
            s_Pending.Clear();
            foreach(PendingLoad load in loads) {
                if(!s_Scenes.Contains(load.scene)) {
                    continue;   // unloaded (or replaced by a Single load) before it was built
                }
                if(load.mode == LoadSceneMode.Single) {
                    foreach(SceneData other in s_Scenes.ToArray()) {
                        if(other != load.scene) {
                            Unload(other);
                        }
                    }
                    s_Active = load.scene;
                }
                Build(load.scene, s_Builders[load.scene.name]);
                if(load.mode == LoadSceneMode.Additive && (s_Active == null || !s_Active.loaded)) {
                    s_Active = load.scene;
                }
                load.operation.m_Done = true;
                if(sceneLoaded != null) {
                    try {
                        sceneLoaded(new Scene(load.scene), load.mode);
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void Build(SceneData scene, Action builder) {
            SceneData previous = s_Building;
            s_Building = scene;
            Core.deferDepth++;
            try {
                builder();
            } catch(Exception e) {
                Debug.LogException(e);
            } finally {
                Core.deferDepth--;
                s_Building = previous;
            }
            scene.loaded = true;
            Core.FlushPendingAwake();
        }

        private static void Unload(SceneData scene) {
            scene.loaded = false;
            s_Scenes.Remove(scene);
            if(s_Active == scene) {
                s_Active = null;
            }
            foreach(GameObject go in Core.objects.ToArray()) {
                if(!go.m_Destroyed && go.transform.m_Parent == null && go.m_Scene == scene) {
                    Core.DestroyNow(go);
                }
            }
            Core.Compact();
        }

        internal static void Reset() {
            s_Builders.Clear();
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Building = null;
            sceneLoaded = null;
            dontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad") { loaded = true };
        }
    }
}
