/*
 * Registers a builder with SceneManager for the Loader scene, the Menu scene and each arena name,
 * so that loading one of these names runs code that creates the scene's objects. Register must run
 * first, because it also sets the fixed step and declares the tags the builders assign. The
 * builders wire components in three ways: by direct assignment, by EngineHost.SetField for fields
 * that are not public, and by Blank.Fill, which gives still-null art and UI references blank
 * children. Fill therefore comes after the explicit wiring, so it only covers what was left unset.
 * Child, Point and Line create named objects under a given parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scenes the code loads, as builders that create what the scene files would hold: the
/// project's components with their serialized values. Art stays blank.
/// </summary>
public static class Scenes {

    /// <summary>
    /// The order of these names gives each arena its index: BuildArena sizes the floor from it, and
    /// BuildMenu adds the names to ArenaPreferences in the same order.
    /// </summary>
    private static readonly string[] ArenaNames = { "Arena1", "Arena2", "Arena3" };

    /// <summary>
    /// The project's settings and every scene, with DatabaseHandler pointed at backendUrl.
    /// </summary>
    public static void Register(string backendUrl) {
        // A fixed step of 0.01 s gives 100 FixedUpdate calls per simulated second, including those
        // of the AI steering.
        Time.fixedDeltaTime = 0.01f;
        // Declares the three tags the builders later assign to objects, before any scene is built.
        EngineHost.DefineTags("GameSettings", "MainCamera", "GameCamera");
        // The lambda captures backendUrl, so the Loader builder can hand it to DatabaseHandler
        // whenever that scene loads.
        SceneManager.RegisterScene("Loader", () => BuildLoader(backendUrl));
        SceneManager.RegisterScene("Menu", BuildMenu);
        for(int i = 0; i < ArenaNames.Length; i++) {
            // A fresh copy for each iteration: a for loop shares one variable, so without the copy
            // every lambda would see i after the loop, which is 3.
            int arena = i;
            SceneManager.RegisterScene(ArenaNames[i], () => BuildArena(arena));
        }
    }

    /// <summary>
    /// Builds the settings object, which carries the hero data, blazons, rank thresholds, backend
    /// URL, quality, audio and network settings, plus a canvas with the loading UI.
    /// </summary>
    private static void BuildLoader(string backendUrl) {
        GameObject root = new GameObject("GameSettings");
        root.tag = "GameSettings";
        GameSettings settings = root.AddComponent<GameSettings>();
        settings.appVersion = 1;
        settings.FULL_STAMINA = false;
        settings.heroPreferences = root.AddComponent<HeroPreferences>();
        settings.heroPreferences.heroSettings = Heroes();
        // Three blazons, so the BlazonId that Profiles draws with Random.Range(0, Count) falls in
        // 0 to 2.
        root.AddComponent<BlazonManager>().blazons = new List<Sprite> { Sprite("Blazon0"), Sprite("Blazon1"), Sprite("Blazon2") };
        // expForRank is not public, so it is set by name; the other SetField calls in these
        // builders follow the same rule.
        EngineHost.SetField(root.AddComponent<RankPreferences>(), "expForRank", new[] { 0, 2, 5, 10 });
        EngineHost.SetField(root.AddComponent<DatabaseHandler>(), "serverUrl", backendUrl);
        EngineHost.SetField(root.AddComponent<QualityManager>(), "fpsTester", root.AddComponent<FpsTester>());
        AudioManager audio = root.AddComponent<AudioManager>();
        List<AudioManager.Sound> sounds = new List<AudioManager.Sound>();
        // Adds one Sound for each SoundType, each with a single named clip, so
        // AudioManager.GetClip finds an entry for every type; with one clip only index 0 exists,
        // so PlayOneShotSound callers must pass 0 for both firstClip and lastClip.
        foreach(AudioManager.SoundType type in Enum.GetValues(typeof(AudioManager.SoundType))) {
            sounds.Add(new AudioManager.Sound { type = type, clips = new[] { new AudioClip { name = type.ToString() } } });
        }
        EngineHost.SetField(audio, "sounds", sounds);
        // The sounds list is already set and is not an art type, so Fill only gives uiClick a
        // blank clip and each AudioSource field a child carrying its own AudioSource.
        Blank.Fill(audio);
        NetworkSettings network = root.AddComponent<NetworkSettings>();
        EngineHost.SetField(network, "_photonVersion", "1.0");
        // Two players per room, which matches the two start points and two camera points that each
        // arena builds.
        EngineHost.SetField(network, "_maxPlayers", (byte)2);
        EngineHost.SetField(network, "_sendRate", 20);

        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        // UiLoading sits on its own canvas, and Fill creates whatever art references it leaves
        // null.
        Blank.Fill(canvas.AddComponent<UiLoading>());
    }

    /// <summary>
    /// Builds the GameMaster object with the match systems, a canvas with every UI screen, a debug
    /// panel and a three-box carousel.
    /// </summary>
    private static void BuildMenu() {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        GameObject root = new GameObject("GameMaster");
        GameMaster gameMaster = root.AddComponent<GameMaster>();
        PhotonController photon = root.AddComponent<PhotonController>();
        gameMaster.photonView = root.AddComponent<PhotonView>();
        gameMaster.photonView.viewID = 1;
        photon.networkStats = root.AddComponent<NetworkStats>();
        root.AddComponent<GameStateManager>();
        root.AddComponent<PhysicsController>();
        root.AddComponent<HistoryTableManager>();
        root.AddComponent<PowerUps.Manager>();
        root.AddComponent<Traps.Manager>();
        root.AddComponent<EventBuffer>();
        root.AddComponent<ListBank>();
        gameMaster.simpleInputAI = root.AddComponent<SimpleInputAI>();
        ArenaPreferences arenas = root.AddComponent<ArenaPreferences>();
        // Adds one entry per arena name, so an index into arenaSettings names a scene that
        // Register has set up.
        foreach(string name in ArenaNames) {
            arenas.arenaSettings.Add(new ArenaPreferences.ArenaSettings { loadName = name });
        }
        gameMaster.playersContainer = new GameObject("Players").transform;
        gameMaster.playerPrefab = PlayerPrefab();

        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        UiManager ui = canvas.AddComponent<UiManager>();
        ui.screenPlay = Child<UiScreenPlay>(canvas, "Play");
        ui.screenPub = Child<UiScreenPub>(canvas, "Pub");
        ui.screenLobby = Child<UiScreenLobby>(canvas, "Lobby");
        ui.screenGame = Child<UiScreenGame>(canvas, "Game");
        // Options is kept out of the screens array and is stored separately in screenOptions.
        UiScreen options = Child<UiScreen>(canvas, "Options");
        // In the order of UiManager.Screens.
        UiScreen[] screens = {
            ui.screenPlay, ui.screenPub, Child<UiScreen>(canvas, "Shop"), Child<UiScreen>(canvas, "Player"),
            Child<UiScreen>(canvas, "PlayerTree"), ui.screenLobby, ui.screenGame
        };
        EngineHost.SetField(ui, "screens", screens);
        EngineHost.SetField(ui, "screenOptions", options);
        ui.uiHeaderGame = Child<UiHeaderGame>(canvas, "HeaderGame");
        ui.uiBottom = Child<UiBottom>(canvas, "Bottom");
        // Runs after the screens are assigned, so only references still null on these four
        // components get blanks; the Header child is filled here but is not stored in any
        // UiManager field.
        Blank.Fill(ui.screenPlay, ui.screenPub, ui.uiHeaderGame, Child<UiHeader>(canvas, "Header"));

        UiScreenLobby lobby = ui.screenLobby;
        EngineHost.SetField(lobby, "gameTips", new[] { "Turn into your opponent to hit it.", "Stay on the floor." });
        // The stamina details popup, hidden until opened.
        UiRefillPopup popup = Blank.Fill(Child<UiRefillPopup>(lobby.gameObject, "StaminaDetails"));
        EngineHost.SetField(lobby, "staminaDetails", popup);
        EngineHost.SetField(lobby, "staminaDetailsGO", popup.gameObject);
        popup.gameObject.SetActive(false);
        // The lobby is filled after staminaDetailsGO is set, so Fill leaves that field pointing at
        // the popup instead of making a new blank object.
        Blank.Fill(lobby);

        UiScreenGame game = ui.screenGame;
        game.uiCanvasRT = canvas.GetComponent<RectTransform>();
        game.healthBarColors = new[] { Color.green, Color.red };
        game.healthBarColorsDamage = new[] { Color.white, Color.white };
        GameObject healthBar = new GameObject("HealthBar", typeof(RectTransform));
        UiPlayer bar = healthBar.AddComponent<UiPlayer>();
        bar.rt = healthBar.GetComponent<RectTransform>();
        // The bar is filled before MakePrefab, so the prefab already holds its blank children.
        game.healthBarPrefab = EngineHost.MakePrefab(Blank.Fill(bar).gameObject);
        Blank.Fill(game);

        UiController debug = Child<UiController>(canvas, "Debug");
        GameObject stats = new GameObject("NetworkStats");
        stats.AddComponent<Text>();
        Child<Text>(stats, "AvgPing");
        Child<Text>(stats, "HPing");
        debug.uiNetworkStatsPrefab = EngineHost.MakePrefab(stats);
        debug.gameObject.AddComponent<PhotonLagSimulationGui>();
        // Fill runs after the prefab is set, so uiNetworkStatsPrefab is kept.
        Blank.Fill(debug);

        GameObject carousel = new GameObject("Carousel", typeof(RectTransform));
        carousel.transform.SetParent(canvas.transform);
        ListPositionCtrl list = carousel.AddComponent<ListPositionCtrl>();
        list.direction = ListPositionCtrl.Direction.HORIZONTAL;
        list.divideFactor = 2f;
        list.controlByButton = true;
        list.listBoxes = new ListBox[3];
        // Each box's listBoxID equals its index in listBoxes.
        for(int i = 0; i < list.listBoxes.Length; i++) {
            list.listBoxes[i] = Blank.Fill(Child<ListBox>(carousel, "Box" + i));
            list.listBoxes[i].listBoxID = i;
        }
        list.buttons = new[] { Child<Button>(carousel, "Left"), Child<Button>(carousel, "Right") };
    }

    /// <summary>
    /// A square floor with walls on two sides; the other two edges drop into the void.
    /// </summary>
    private static void BuildArena(int index) {
        GameObject root = new GameObject("Arena");
        Arena arena = root.AddComponent<Arena>();
        // The start points are 6 units apart and face each other: Start0 at x = -3 with heading 90
        // faces +x, and Start1 at x = 3 with heading -90 faces -x.
        arena.playerPlaceholders = new[] { Point(root, "Start0", -3f, 0f, 90f), Point(root, "Start1", 3f, 0f, -90f) };
        // The camera points sit 8 units toward -z from the start line, one for each player index.
        arena.playerCameraZoomPoints = new[] { Point(root, "Zoom0", -2f, -8f, 0f), Point(root, "Zoom1", 2f, -8f, 0f) };
        GameObject camera = new GameObject("GameCamera");
        camera.tag = "GameCamera";
        camera.transform.SetParent(root.transform);
        camera.AddComponent<Camera>();
        arena.CameraZoom = camera.AddComponent<CameraZoom>();

        // Half the side grows with the index: Arena1 is 12 by 12, Arena2 14 by 14 and Arena3 16 by
        // 16.
        float half = 6f + index;
        // Corners run south-west, south-east, north-east, north-west, which is counter-clockwise
        // seen from above.
        Vector2[] corners = { new Vector2(-half, -half), new Vector2(half, -half), new Vector2(half, half), new Vector2(-half, half) };
        GameObject floor = new GameObject("Floor");
        floor.transform.SetParent(root.transform);
        for(int i = 0; i < corners.Length; i++) {
            // The modulo closes the square: edge 3 runs from the last corner back to corners[0].
            LineCollider edge = Line(floor, "Edge" + i, corners[i], corners[(i + 1) % corners.Length]);
            edge.enabled = false;
        }
        floor.AddComponent<LineColliderGroup>().isFloor = true;
        // Walls sit 0.5 units inside the south and north edges: with half 6, the south wall runs
        // from (-6, -5.5) to (6, -5.5), and the east and west edges stay open.
        Line(root, "WallSouth", corners[0] + new Vector2(0f, 0.5f), corners[1] + new Vector2(0f, 0.5f));
        Line(root, "WallNorth", corners[2] - new Vector2(0f, 0.5f), corners[3] - new Vector2(0f, 0.5f));
        // A gate in the north half, which Traps.Manager opens and closes.
        GameObject traps = new GameObject("Traps");
        traps.transform.SetParent(root.transform);
        // The gate spans x from -1.5 to 1.5 at z = 3, between the start line at z = 0 and the
        // north wall.
        Line(traps, "Gate", new Vector2(-1.5f, 3f), new Vector2(1.5f, 3f));
    }

    /// <summary>
    /// Makes a LineCollider child whose from and to are child points; the Vector2's y becomes the
    /// world z.
    /// </summary>
    private static LineCollider Line(GameObject parent, string name, Vector2 from, Vector2 to) {
        LineCollider line = Child<LineCollider>(parent, name);
        line.@from = Point(line.gameObject, "From", from.x, from.y, 0f);
        line.to = Point(line.gameObject, "To", to.x, to.y, 0f);
        return line;
    }

    /// <summary>
    /// Makes a named child at (x, 0, z), turned heading degrees about the vertical axis; a heading
    /// of 0 faces +z.
    /// </summary>
    private static Transform Point(GameObject parent, string name, float x, float z, float heading) {
        Transform point = new GameObject(name).transform;
        point.SetParent(parent.transform);
        point.position = new Vector3(x, 0f, z);
        point.rotation = Quaternion.Euler(0f, heading, 0f);
        return point;
    }

    /// <summary>
    /// Player, PhotonView and PlayerNetwork, with a child "Input" holding PlayerNetworkInputs and
    /// its PhotonView.
    /// </summary>
    private static GameObject PlayerPrefab() {
        GameObject player = new GameObject("Player");
        player.AddComponent<Player>();
        player.AddComponent<PhotonView>();
        player.AddComponent<PlayerNetwork>();
        GameObject input = new GameObject("Input");
        input.transform.SetParent(player.transform);
        PlayerNetworkInputs inputs = input.AddComponent<PlayerNetworkInputs>();
        // The Input child holds its own PhotonView, separate from the one on Player.
        inputs.photonView = input.AddComponent<PhotonView>();
        return EngineHost.MakePrefab(player);
    }

    /// <summary>
    /// Hero ids follow list order, 0 to 2. The last three arguments are price, health and damage.
    /// For example, a Tank given both damage upgrades gets a GameDamage of (12 + 5 + 5) / 10 = 2.2
    /// in Profiles.
    /// </summary>
    private static List<HeroSettings> Heroes() {
        return new List<HeroSettings> {
            Hero("Brawler", HeroPreferences.ModelType.Knight, CharacterPowerUps.Type.DoubleDamage, Currency.coins, 0, 100, 10),
            Hero("Sprinter", HeroPreferences.ModelType.Ninja, CharacterPowerUps.Type.SpeedBoost, Currency.coins, 2000, 90, 8),
            Hero("Tank", HeroPreferences.ModelType.Viking, CharacterPowerUps.Type.DoubleDamage, Currency.meats, 5, 140, 12)
        };
    }

    /// <summary>
    /// Every hero starts with 3 of 3 stamina and a refill time of 10; its sprites are named after
    /// the hero, plus "Enemy" for the opponent's image.
    /// </summary>
    private static HeroSettings Hero(string name, HeroPreferences.ModelType model, CharacterPowerUps.Type special, Currency currency, int price, int health, int damage) {
        return new HeroSettings {
            name = name, currency = currency, price = price, health = health, damage = damage,
            stamina = 3, maxStamina = 3, STAMINA_REFILL_TIME = 10,
            image = Sprite(name), imageEnemy = Sprite(name + "Enemy"),
            modelType = model, specialType = special,
            upgradesHealth = Upgrades(20, Currency.coins, 500),
            upgradesStamina = Upgrades(1, Currency.meats, 2),
            upgradesAttack = Upgrades(1, Currency.coins, 800),
            upgradesDamage = Upgrades(5, Currency.meats, 3)
        };
    }

    /// <summary>
    /// Two levels of the same value, the second at twice the price: Upgrades(20, coins, 500) gives
    /// +20 health for 500, then +20 for 1000, so Profiles.RandomUpgrades adds 0, 20 or 40.
    /// </summary>
    private static List<HeroUpgrades> Upgrades(int value, Currency currency, int price) {
        return new List<HeroUpgrades> {
            new HeroUpgrades { value = value, currency = currency, price = price },
            new HeroUpgrades { value = value, currency = currency, price = price * 2 }
        };
    }

    /// <summary>
    /// Every child is created with a RectTransform and parented under the given object; the method
    /// returns the added component.
    /// </summary>
    private static T Child<T>(GameObject parent, string name) where T : Component {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    private static Sprite Sprite(string name) {
        return new Sprite { name = name };
    }
}

/// <summary>
/// Fills the art and UI references a scene would hold with blank objects: every serialized
/// GameObject, Transform, UI, audio, sprite or tween field still unset gets a blank child.
/// </summary>
public static class Blank {

    /// <summary>
    /// Walks from the runtime type up through the base types and reads each level's own fields, so
    /// private fields declared on base classes are reached too; the component must derive from
    /// MonoBehaviour, since the walk ends only at that type.
    /// </summary>
    public static T Fill<T>(T component) where T : Component {
        for(Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType) {
            foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                // Counts public fields and fields marked [SerializeField], the ones Unity
                // serializes.
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                // Fields already set are kept, so values wired before Fill survive.
                if(serialized && field.GetValue(component) == null) {
                    // An array is judged by its element type, and a null array gets four blanks.
                    Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    if(IsArt(element)) {
                        field.SetValue(component, field.FieldType.IsArray ? Many(component, field.Name, element) : Make(component, field.Name, element));
                    }
                }
            }
        }
        return component;
    }

    /// <summary>
    /// Each component goes through the generic Fill with T as Component; the walk still starts at
    /// GetType(), the runtime type.
    /// </summary>
    public static void Fill(params Component[] components) {
        foreach(Component component in components) {
            Fill<Component>(component);
        }
    }

    /// <summary>
    /// Art means a UnityEngine.Object type from a UnityEngine namespace, from the Tween namespace,
    /// or AnimationArrow; MonoBehaviour itself and Camera are excluded. For example, Image counts,
    /// while UiRefillPopup, which has no namespace, does not.
    /// </summary>
    private static bool IsArt(Type type) {
        // Namespace is null for global types, so it is read as empty before StartsWith is called.
        string space = type.Namespace ?? string.Empty;
        return typeof(UnityEngine.Object).IsAssignableFrom(type) && (space.StartsWith("UnityEngine") || space == "Tween" || type == typeof(AnimationArrow))
            && type != typeof(MonoBehaviour) && type != typeof(Camera);
    }

    private static Array Many(Component owner, string name, Type element) {
        Array array = Array.CreateInstance(element, 4);
        for(int i = 0; i < array.Length; i++) {
            array.SetValue(Make(owner, name + i, element), i);
        }
        return array;
    }

    /// <summary>
    /// Sprites and clips become plain named objects. Any other type gets a child named after the
    /// field under the owner, and the method returns the GameObject, its Transform (a
    /// RectTransform, since the child is created with one) or a new component of the field's type.
    /// </summary>
    private static object Make(Component owner, string name, Type type) {
        if(type == typeof(Sprite)) {
            return new Sprite { name = name };
        }
        if(type == typeof(AudioClip)) {
            return new AudioClip { name = name };
        }
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(owner.transform);
        if(type == typeof(GameObject)) {
            return child;
        }
        if(typeof(Transform).IsAssignableFrom(type)) {
            return child.transform;
        }
        if(type == typeof(Tween.Alpha) || type == typeof(Tween.Color)) {
            // These tween the colour of the object's graphic.
            child.AddComponent<Image>();
        }
        // AddComponent with a Type returns a Component of that runtime type, which SetValue then
        // stores in the field.
        return child.AddComponent(type);
    }
}
