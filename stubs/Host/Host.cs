// Stand-in for the Unity player (see README): it does the player's part and no more. It loads the first scene
// (the objects a scene would hold: GameInit, the DontCreateOnRequest singletons, the sign-in panel and loading
// bar, the ads SDK's object), builds the scenes the game loads later (on SceneManager.sceneLoaded) and runs frames, reading commands
// from the console so that a person can play: screen, click, type, toggle, slide, choose, wait, quit.
// Scenes and prefabs aren't written: each object gets what its serialized fields and the game's code ask of it
// (see Scene and Code), and a short table holds what the code can't tell.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Slot = TelveVia.FeatureSetup.Slot.ContentType;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            Scene.Load();
            Commands.Run("help");
            var commands = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.Add("quit"); }) { IsBackground = true }.Start();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!EngineLoop.QuitRequested)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                EngineLoop.RunFrame();
                if (frameStart >= waitUntil && commands.TryTake(out var command))
                {
                    try { waitUntil = frameStart + Commands.Run(command.Trim()); }
                    catch (Exception e) { Console.WriteLine("> error: " + e); }
                }
                int rest = (int)((EngineLoop.DefaultDeltaTime - (clock.Elapsed.TotalSeconds - frameStart)) * 1000);
                if (rest > 0) Thread.Sleep(rest);
            }
            return 0;
        }
    }

    // The scenes: which objects each holds, and how an object's serialized fields are wired.
    public static class Scene
    {
        public const string First = "Login";
        const string Space = "scene";   // the space world's scene, which GameInit.LoadScene loads for each place
        static readonly Assembly game = typeof(SingletonTeardown).Assembly;
        // The game's types, then the components of the assemblies it uses (a scene may hold those too).
        static readonly Dictionary<string, Type> types = game.GetTypes().Concat(game.GetReferencedAssemblies().SelectMany(Components))
            .OrderBy(t => t.Assembly != game).ThenBy(t => t.IsNested).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
        public static readonly Type UIPanel = Find("UIPanel");
        static readonly Type UIReactionRoot = Find("UIReactionRoot");
        static readonly Dictionary<string, List<Type>> scenes = new Dictionary<string, List<Type>>();
        static bool hooked, filling;
        // Scene files of NavigationLoader whose panel class has another name.
        static readonly Dictionary<string, string[]> aliases = new Dictionary<string, string[]> {
            ["MainHUD"] = new[] { "HUD" }, ["HUDMenuPanel"] = new[] { "MenuPanel" }, ["MailboxPanel"] = new[] { "MailPanel" },
            ["FriendsPanel"] = new[] { "FriendPanel" }, ["StorePanel"] = new[] { "StoreFront" },
            ["NavMissionResponsePanel"] = new[] { "MissionResponsePanel" },
            ["SectorMap"] = new[] { "SectorMapPanel", "SectorMapUIPanel", "SectorMapCamera" },
        };
        // What a scene sets that the code can't tell: a value, an array's length, an array's elements named
        // (each element's object named after its string, which its string field holds) or their kinds; null leaves a field empty.
        static readonly Dictionary<string, object> values = new Dictionary<string, object> {
            ["UIPanel.EscapeButton"] = null, ["UIPanel.ParticleCamera"] = null,        // most panels have neither
            ["HUD.CoversScreen"] = false, ["HUDHideable.CoversScreen"] = false,        // the HUD frames the world
            // The main menu: the panels that the game reaches through it and from nowhere else.
            ["MenuPanel.entries"] = new[] { "CharacterPanel", "FriendPanel", "MailPanel", "FleetPanel", "ItemsInventoryPanel", "ShipSelectPanel",
                "LeaderboardPanel", "SettingsPanel", "ContactSupportPanel" },
            ["CrewCard.eqpSlots"] = 4, ["CrewCardXL.eqpSlots"] = 4,                    // a crew member's equipment slots
            ["PurchaseResultsPanel.rewardList"] = 10,                                  // a purchase's rewards, shown up to ten
            ["DaboWheelPanel.rewardList"] = 5,                                         // the wheel's prizes: the one won and the four others
            // A place's slots: one of each kind, and five Friends slots, one for each player that location/players/5 can name.
            ["FeatureSetup.slots"] = new Enum[] { Slot.Normal, Slot.Friends, Slot.Friends, Slot.Friends, Slot.Friends, Slot.Friends,
                Slot.Ship_Large, Slot.Ship_Small, Slot.Ship_Standard },
            ["ShipBattlePanel.actionButtons"] = 7,                                     // a battle's actions: a ship's own (two) and one a battle station (five)
            // A store layout's grid formats, the first for any format not listed; a format's prefab is its kind's (DaboStorePrefab).
            ["LayoutInsert.formats"] = new[] { "pack", "dabo" },
            // The challenge grid: 8 columns of 3 rows; a node's lines reach the rows 2 above to 2 below its own.
            ["ChallengeNodeField3d.nodes"] = 24, ["ChallengeNode3d.lines"] = 5, ["ChallengeNode3d.rowColors"] = 3,
            ["ConflictOverlay.ExclusiveToLayer"] = false,                             // an overlay on the conflict, which keeps taking input
            ["UI.matchingTraitColor"] = Color.green,                                   // (ConflictCrewSelectPanel's ui) the colour of a trait a chosen crew member has
            ["DragSource.dragLayer"] = null,                                           // a layer outside the dragged card (none: it moves where it is)
            ["SpaceShipModel.clickHandler"] = null,                                    // its own code puts it on the hull (CreateNameLabel)
            ["ShipBattlePanel.ParticleCamera"] = "made",                               // the battle's damage numbers show in it (made as any part)
            ["BattleShotManager.buckets"] = Buckets(),                                  // the battle's camera shots, one blank clip each
            // A place's feature prefab gives the key of the server's animation quest (Beacon Run) its cutscene's time (its clip is missing art).
            ["FeaturePrefab.animTimeOverride"] = new[] { new TelveVia.AnimationQuestMgr.TimeOverride { name = "derelict_beacon", length = 4f } },
            // A Text that is an input field's text (its textComponent): of the object's field, or of one made under that name.
            ["FleetCreatePanel.fleetNameTxt"] = new TextOf("fleetInputName"), ["FleetJoinPanel.searchResultTxt"] = new TextOf("searchInput"),
            ["FleetViewPanel.addMemberInfoText"] = new TextOf("addMemberInput"), ["FleetViewPanel.messageTxt"] = new TextOf("motdField"),
            // A part that the object it sits in holds (the equip panel goes back to the crew details' roster).
            ["EquipItemPanel.selectCrewPanel"] = new PartOf("CrewDetailsPanel", "selectCrewPanel"),
            // A group (or an object that the code shows and hides) that holds the parts listed, not those its name tells; some start
            // hidden. One in a serializable field's object is named by its path (displayObjects.failureInfo).
            ["ShipPreviewItem.schematicGroup"] = new Group("schematic", "countTxt", "labelTxt", "slider", "sliderFill"),
            ["FriendListItemPrefab.removeBtnCanvas"] = new Group("removeFriendBtn") { Hidden = true },
            ["FleetViewPanel.memberViewGroup"] = new Group("leaveFleetBtn"), ["FleetViewPanel.leaderViewGroup"] = new Group("disbandFleetBtn"),
            ["FleetViewPanel.addMemberPopup"] = new Group("addMemberInfoText", "addMemberConfirmBtn", "closeMemberPopupBtn", "addMemberConfirmGroup"),
            ["FleetViewPanel.addMemberConfirmGroup"] = new Group("addMemberConfirmText"),
            ["FleetViewPanel.editMessageGroup"] = new Group("motdField", "messageTxt", "submitMessageBtn", "closeMessageBtn") { Hidden = true },
            ["FleetListMembersPrefab.memberManagementView"] = new Group("memberPromoteButton", "memberDemoteButton", "memberRemoveButton"),
            ["StoreContentPrefab.purchaseCanvas"] = new Group("storeButtons"),
            ["MailPanel.messageContentsGroup"] = new Group("messageSubject", "messageSender", "messageBody", "messageBodyBox", "confirmBtnGroup", "dismissBtnGroup", "rewardsGroup"),
            ["MailPanel.rewardsGroup"] = new Group("scrollView"),
            ["RewardsPanel.displayObjects.failureInfo"] = new Group("failBtnTitle", "failCrewBtn", "failCrewShopBtn", "failShipShopBtn"),
            ["FriendPanel.addFriendPopupGroup"] = new Group("addFriendInputField", "addFriendSendBtn", "addFriendCloseBtn", "addFriendResponseGroup") { Hidden = true },
            ["CharacterPanel.nameCanvas"] = new Group("captainName", "editNameBtn"),
            ["CharacterPanel.editNameCanvas"] = new Group("characterNameInput", "nameSubmitBtn", "nameFeedback") { Hidden = true },
            ["GatherQuestPanel.getItemRect"] = new Group("getItemBackBtn", "itemNameTxt", "itemAvailableTxt", "itemSourceRoot"),
            ["RewardsPanel.displayObjects.failureHeader"] = new Group("failureTxt"), ["RewardsPanel.displayObjects.successHeader"] = new Group("successTxt"),
            ["RewardsPanel.displayObjects.storyContent"] = new Group("storyTxt"), ["RewardsPanel.displayObjects.levelUpInfo"] = new Group("levelUpNumber"),
            ["RewardsPanel.displayObjects.pvpResults"] = new Group("pvpBaseTxt", "pvpBonusTxt", "pvpBonusLabel", "pvpBigLabel", "pvpSmallLabel", "pvpRankTxt"),
            ["RewardsPanel.displayObjects.difficultyInfo"] = new Group("difficultyUnlockedTxt", "difficultyTxt", "difficultyImg", "difficultyStars", "difficultyJackpotTxt",
                "difficultyJackpotMaxTxt", "jackpotGroup", "difficultyPlayBtn", "difficultyPlayTxt", "difficultyChallengeGroup"),
            ["TrainingPopUpPanel.factionMissionObject"] = new Group("factionMissionBtn"),
            ["ShuttlePanel.progressGroup"] = new Group("speedUpBtn"),   // a sent shuttle's speed-up
            // A button that the code hides holds its own label.
            ["DailyActivityPrefab.actionBtn"] = new Group("buttonText"), ["EquipItemPanel.equipBtn"] = new Group("equipTxt"), ["EquipItemPanel.actionBtn"] = new Group("actionTxt"),
            // A text that the scene gives a string of the language tables (a refused name's message, a lost mission's heading).
            ["CharacterPanel.nameFeedback"] = new Localized("FleetNameNotAvailable"), ["RewardsPanel.failureTxt"] = new Localized("Defeat"),
            ["PurchaseResultsPanel.pickThreeCanvas"] = new Group("crewChoices"),
            ["ShipBattleStartPanel.difficultyDisplay"] = new Group("difficultyTitle", "nextLevelBtn", "backLevelBtn"),
            ["PurchasePopupPanel.contentObj"] = new Group("obtainCountTxt", "targetCurrencyImg"), ["PurchasePopupPanel.confirmObj"] = new Group("confirmBtn"),
            ["PurchasePopupPanel.offerObj"] = new Group("storeLayout"),
            ["DisputePanel.factionRoot"] = new Group("factionItems", "resolveBtns", "factionRewards"),   // a dispute's factions
            ["DisputePanel.storyQuestBg"] = new Group("storyQuestPortrait", "storyQuestText"), ["DisputePanel.completionBg"] = new Group("completionFactionImg", "completionTxt"),
            ["ShuttlePanel.sendShuttleBtnGroup"] = new Group("btn"), ["ShuttlePanel.chanceBarGroup"] = new Group("chanceSlider", "chanceText"),
            ["LocationInfoPanel.buttonsCanvas"] = new Group("factionShopBtn", "openScanBtn", "shuttleBtn"), ["LocationInfoPanel.scanPanelCanvas"] = new Group("scanBtnPanel"),
            ["HUD.cvsSectorMap"] = new Group("btnSectorMap"), ["HUD.cvsSystemView"] = new Group("btnSystemView"),   // one map button in each mode
            ["CrewDetailsPanel.infoDetailsGroup"] = new Group("infoText", "_traitsText", "detailsCloseBtn") { Hidden = true },   // a crew member's info, opened by infoDetailsBtn
            ["DaboWheelPanel.bigItemGroup"] = new Group("bigRewardItem"), ["DaboWheelPanel.spinAgainGroup"] = new Group("spinAgainBtn", "earnSpinBtn"),   // the prize and Spin Again, once the wheel stops
        };
        sealed class TextOf { public readonly string Input; public TextOf(string input) => Input = input; }
        sealed class Group { public readonly string[] Parts; public bool Hidden; public Group(params string[] parts) => Parts = parts; }
        sealed class Localized { public readonly string Key; public Localized(string key) => Key = key; }
        sealed class PartOf { public readonly string Owner, Field; public PartOf(string owner, string field) => (Owner, Field) = (owner, field); }

        // Where the game's 3D objects are tapped: a RaycastClickable with a collider on an object of the class, or
        // on a field's part, with the filter name that the click handler (SectorMapPanel.OnRaycastClick) tells them by.
        static readonly Dictionary<string, string> clickables = new Dictionary<string, string> {
            ["SectorMapStar"] = "map_system", ["MapPlaces.ring"] = "map_place",
        };

        // Where a scene puts an object that the code doesn't place: the space camera stands back from the place it frames.
        static readonly Dictionary<string, Vector3> positions = new Dictionary<string, Vector3> { ["SpaceCamera"] = new Vector3(0f, 0f, -10f) };

        // The tag that a scene gives an object: the space camera is the main camera (Camera.main).
        static readonly Dictionary<string, string> tags = new Dictionary<string, string> { ["SpaceCamera"] = "MainCamera" };

        // Prefabs that hold no game component, by name: the children that the code reads from them.
        static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>> {
            // A ship's name label (SpaceShipModel.CreateNameLabel): its text, then its decal's renderer.
            ["ship_label"] = go => {
                new GameObject("name", typeof(TMPro.TextMeshPro)).transform.SetParent(go.transform);
                var decal = new GameObject("decal");
                decal.transform.SetParent(go.transform);
                Dress(decal.AddComponent<MeshRenderer>());   // with its material, as any renderer
            },
        };

        // The shot buckets that the prefab holds as its editor set-up (InitBuckets) made them, each with a clip named after it.
        static object Buckets()
        {
            var m = (TelveVia.BattleShotManager)RuntimeHelpers.GetUninitializedObject(typeof(TelveVia.BattleShotManager));
            m.InitBuckets();
            foreach (var b in m.buckets) b.clips = new[] { new AnimationClip { name = b.name } };
            return m.buckets;
        }

        static Type Find(string name) => types.TryGetValue(name, out var t) ? t : null;

        static IEnumerable<Type> Components(AssemblyName name)
        {
            try { return Assembly.Load(name).GetExportedTypes().Where(t => typeof(Component).IsAssignableFrom(t)); }
            catch (Exception) { return Type.EmptyTypes; }
        }

        // Decides where each object lives, builds the first scene and builds the others when the game loads them.
        public static void Load()
        {
            Code.Read(game);
            Placeholder.Named = name => Code.Assets.TryGetValue(name, out var t) ? t : name.StartsWith("ship_") && !prefabs.ContainsKey(name) ? Find("SpaceShipModel") : null;   // a ship's model, named by the server's data
            Placeholder.Loaded = Loaded;
            Placeholder.Made = go => { if (prefabs.TryGetValue(go.name, out var parts)) parts(go); };
            Put(First, typeof(EventSystem));
            // (FuseSDK: the ads SDK's object, which FuseDelegate finds by name at sign-in.)
            foreach (var n in new[] { "GameInit", "MasterMixer", "LoadingBarPanel", "AutoSignInPanel", "ErrorPanel", "FuseSDK" }) Put(First, n);
            foreach (var n in new[] { "SpaceWorld", "FeatureSetup" }) Put(Space, n);
            string ui = First;
            var nav = Find("NavigationLoader");
            if (nav != null)
                foreach (var sub in (Array)nav.GetMethod("GetScenes").Invoke(null, null))
                {
                    var file = (string)sub.GetType().GetField("fileName").GetValue(sub);
                    if (ui == First) ui = file;
                    foreach (var path in (string[])sub.GetType().GetField("paths").GetValue(sub))
                    {
                        var name = System.IO.Path.GetFileNameWithoutExtension(path);
                        foreach (var n in aliases.TryGetValue(name, out var a) ? a : new[] { name, name + "Panel" }) Put(file, n);
                    }
                }
            Put("UISectorMap", "SectorMapCamera");
            Put(ui, "CompletionPoller");   // the first UI scene's, loaded once the player is in (its Start reads the character)
            // Every other panel is in the first UI scene; a singleton that the game doesn't make itself is in the
            // first scene, or in the space scene when it goes with its scene (not kept across loads). A type that
            // the game loads as a prefab (UpdateAccountPanel, BattleShotManager) is not.
            foreach (var t in game.GetTypes().Where(t => !t.IsAbstract && !t.IsGenericType && !Code.Assets.ContainsValue(t)))
                if (UIPanel != null && UIPanel.IsAssignableFrom(t)) Put(ui, t);
                else if (IsSingleton(t, "DontCreateOnRequest"))
                    Put((bool)t.GetMethod("IsDontDestroyOnLoad", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(RuntimeHelpers.GetUninitializedObject(t), null) ? First : Space, t);
            if (!hooked) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
            hooked = true;
            Build(First);
        }

        static void Put(string scene, string typeName) => Put(scene, Find(typeName));
        static void Put(string scene, Type t)
        {
            if (t == null || !typeof(MonoBehaviour).IsAssignableFrom(t) || scenes.Values.Any(l => l.Contains(t))) return;
            if (!scenes.TryGetValue(scene, out var list)) scenes[scene] = list = new List<Type>();
            list.Add(t);
        }

        static bool IsSingleton(Type t, string policy = null)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.Name.StartsWith("SingletonMonoBehaviour"))
                    return policy == null || b.GetGenericArguments()[1].Name == policy;
            return false;
        }

        static bool IsPanel(Type t) => UIPanel != null && UIPanel.IsAssignableFrom(t);

        // A panel or singleton is not made twice: the scene points at the one it holds.
        static bool Shared(Type t) => IsPanel(t) || IsSingleton(t);

        // Makes the scene's objects inactive, wires them, then activates them all (Awake, then Start on the next
        // frame). A scene named after a component holds it (TheGame); the space scene's objects sit under its
        // world, whose object GameInit destroys to unload it.
        public static void Build(string scene)
        {
            if (!scenes.TryGetValue(scene, out var list) && Find(scene) is Type named && typeof(MonoBehaviour).IsAssignableFrom(named))
                list = new List<Type> { named };
            if (list == null) return;
            var made = new List<GameObject>();
            foreach (var t in list)
            {
                if (Object.FindObjectOfType(t) != null) continue;
                var go = new GameObject(t.Name == "LoadingBarPanel" ? "CanvasLoadingbar" : t.Name);
                go.SetActive(false);
                if (IsPanel(t) || t.Name.EndsWith("Panel")) Canvas(go);
                if (IsPanel(t)) go.transform.SetParent(UIRoot().transform, false);
                else if (scene == Space && made.Count > 0) go.transform.SetParent(made[0].transform, false);
                Add(go, t, new List<object>());
                made.Add(go);
            }
            foreach (var go in made) go.SetActive(true);
        }

        // A canvas the size of the (phone's) screen.
        static void Canvas(GameObject go, bool group = true)
        {
            foreach (var t in new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup) })
                if (go.GetComponent(t) == null && (group || t != typeof(CanvasGroup))) go.AddComponent(t);
            ((RectTransform)go.transform).sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
        }

        static GameObject UIRoot()
        {
            var root = GameObject.Find("/UIRoot");
            if (root == null)
            {
                root = new GameObject("UIRoot");
                Canvas(root, false);
            }
            return root;
        }

        // A prefab that the game loads (Resources, asset bundles): its game components, and those that the game
        // adds to a copy of it, are wired as a scene's are.
        static void Loaded(Component c)
        {
            var t = c.GetType();
            if (filling || t.Assembly != game) return;
            filling = true;
            try
            {
                if (IsPanel(t)) Canvas(c.gameObject);
                Add(c.gameObject, t, new List<object>());
            }
            finally { filling = false; }
        }

        // Adds a component as a scene holds it: Unity's own parts with what they come with, the game's with their
        // fields wired; then what the code asks the object for (by its class, or through the field it was made for).
        // path: the objects being wired, outermost first (a field that points back up gets the one on the path).
        static Component Add(GameObject go, Type type, List<object> path, IEnumerable<Code.Use> asked = null)
        {
            var c = go.GetComponent(type) ?? go.AddComponent(type);
            Dress(c);
            if (type.Assembly == game && !path.Contains(c))
            {
                path.Add(c);
                // A screen's parts sit under one child, its content, which entering and leaving show and hide; a part
                // screen's (not a panel, which hides its own: CrewDetailsPanel's craftingPanel) is hidden until entered.
                if (UIReactionRoot != null && UIReactionRoot.IsAssignableFrom(type))
                    Child(go, "content", g => Wire(c, g, path, asked)).SetActive(IsPanel(type));
                else Wire(c, go, path, asked);
                for (var t = type; t != null && t.Assembly == game; t = t.BaseType)
                    foreach (var u in Code.Of(t)) Ask(go, u, path);
                path.Remove(c);
            }
            foreach (var u in asked ?? Enumerable.Empty<Code.Use>()) Ask(go, u, path);
            if (clickables.TryGetValue(type.Name, out var filter)) Tappable(go, filter);
            if (positions.TryGetValue(type.Name, out var at)) go.transform.localPosition = at;
            if (tags.TryGetValue(type.Name, out var tag)) go.tag = tag;
            return c;
        }

        static void Tappable(GameObject go, string filter)
        {
            if (go.GetComponent<Collider>() == null) go.AddComponent<Collider>();
            (go.GetComponent<RaycastClickable>() ?? go.AddComponent<RaycastClickable>()).filterName = filter;
        }

        // What Unity's own parts come with: a button its Image (as its target graphic) and a label; an input field its
        // Text (as its textComponent); a scroll view its content; an animation its clip; a renderer its material.
        static void Dress(Component c)
        {
            if (c is Button b && b.targetGraphic == null)
            {
                b.targetGraphic = c.GetComponent<Graphic>() ?? c.gameObject.AddComponent<Image>();
                if (c.GetComponentInChildren<TMP_Text>(true) == null) Child(c.gameObject, "label", g => g.AddComponent<TextMeshProUGUI>());
            }
            if (c is InputField input && input.textComponent == null) Child(c.gameObject, "Text", g => input.textComponent = g.AddComponent<Text>());
            if (c is ScrollRect scroll)
            {
                // A list's view fills the screen; its content hangs from the view's top left, as wide as it.
                var size = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
                ((RectTransform)c.transform).sizeDelta = size;
                if (scroll.content == null) scroll.content = (RectTransform)Child(c.gameObject, "Content").transform;
                scroll.content.anchorMin = scroll.content.anchorMax = scroll.content.pivot = new Vector2(0f, 1f);
                scroll.content.sizeDelta = new Vector2(size.x, 0f);
                scroll.content.anchoredPosition = Vector2.zero;
            }
            if (c is Animation a && a.clip == null) a.clip = new AnimationClip { name = c.name };   // its clip (DeployShuttlePanel plays it by name)
            if (c is MeshCollider mc && mc.sharedMesh == null) mc.sharedMesh = Quad();   // a hull's collider: a plain quad (hits land on its vertices)
            if (c is Renderer r && r.sharedMaterial == null) r.sharedMaterial = (Material)Resources.Load(c.name, typeof(Material));
        }

        static Mesh Quad()
        {
            var m = new Mesh { name = "quad", vertices = new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) } };
            m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            m.RecalculateNormals();
            return m;
        }

        // A component that the code asks an object for: beside it, or on a child when it looks among the children.
        static void Ask(GameObject go, Code.Use u, List<object> path)
        {
            var ct = u.Type == null ? null : Concrete(u.Type);
            if (ct == null || !typeof(Component).IsAssignableFrom(ct) || Shared(ct)) return;
            if (u.Kind == Code.Beside && go.GetComponent(u.Type) == null) Add(go, ct, path);
            else if (u.Kind == Code.Child && go.GetComponentInChildren(u.Type, true) == null) Child(go, ct.Name, g => Add(g, ct, path));
        }

        // Gives each serialized field left empty what a scene would hold (see Make), and an array the code made
        // its elements; a value of the table where the code can't tell. Several toggles of one class are one group.
        // A CanvasGroup named after other fields (friendListGroup: friendListRoot; nextButtonCanvas: nextButton) is on
        // the object that holds their parts, so that it shows and hides them; one named group, canvas, canvasGroup or
        // panelGroup is the object's own. One named X+Obj holds the field named ...X (amountObj: txtAmount, its text).
        static void Wire(object target, GameObject owner, List<object> path, IEnumerable<Code.Use> asked)
        {
            var cell = asked?.FirstOrDefault(u => u.Kind == Code.Cell)?.Type;
            for (var t = target.GetType(); t != null && t.Assembly == game; t = t.BaseType)
            {
                var toggles = new List<Toggle>();
                var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)).ToList();
                string Holds(FieldInfo g) => g.FieldType == typeof(CanvasGroup) && (g.Name.EndsWith("Group") || g.Name.EndsWith("Canvas") || g.Name.EndsWith("Obj")) && g.Name.Length > 6
                    ? g.Name.Substring(0, g.Name.Length - (g.Name.EndsWith("Group") ? 5 : g.Name.EndsWith("Obj") ? 3 : 6)) : null;
                // (An X+Obj group holds the field named ...X: amountObj holds txtAmount. Btn is read as Button too: dismissBtnGroup holds dismissButton.
                // A group of the table holds the parts it names, and no other.)
                bool Under(string field, FieldInfo g) => values.TryGetValue(t.Name + "." + g.Name, out var listed) && listed is Group l ? l.Parts.Contains(field)
                    : Holds(g) is string h && (g.Name.EndsWith("Obj") ? field.EndsWith(char.ToUpperInvariant(h[0]) + h.Substring(1))
                    : field.StartsWith(h) || h.EndsWith("Btn") && field.StartsWith(h.Substring(0, h.Length - 3) + "Button"));
                FieldInfo GroupOf(FieldInfo f) => fields.Where(g => g != f && Under(f.Name, g)).OrderByDescending(g => g.Name.Length).FirstOrDefault();
                int Depth(FieldInfo g, int n = 0) => n < fields.Count && GroupOf(g) is FieldInfo up ? Depth(up, n + 1) : n;
                FieldInfo Top(FieldInfo g, int n = 0) => n < fields.Count && GroupOf(g) is FieldInfo up ? Top(up, n + 1) : g;
                // (A group of a field's object, by its path: the part at that path, once that field is made.)
                string[] Nested(string field) => values.Where(v => v.Value is Group l && l.Parts.Contains(field) && v.Key.Split('.') is var k && k.Length == 3 && k[0] == t.Name)
                    .Select(v => v.Key.Split('.')).FirstOrDefault();
                // Groups first, each after the group it sits in, then the other parts; those in a field's object (and in their groups) last.
                foreach (var f in fields.OrderBy(f => Nested(Top(f).Name) != null).ThenBy(f => fields.Any(x => x != f && Under(x.Name, f)) ? Depth(f) : int.MaxValue))
                {
                    var group = GroupOf(f)?.GetValue(target) ?? (Nested(f.Name) is string[] p && t.GetField(p[1])?.GetValue(target) is object obj ? obj.GetType().GetField(p[2])?.GetValue(obj) : null);
                    var holder = group is Component gc ? gc.gameObject : group as GameObject ?? owner;
                    // (So is one named after a part of the object's name that holds no other field: fleetViewState's viewStateCanvas.)
                    if (f.FieldType == typeof(CanvasGroup) && (new[] { "group", "canvas", "canvasGroup", "panelGroup" }.Contains(f.Name)
                        || Holds(f) is string own && !fields.Any(x => x != f && Under(x.Name, f)) && owner.name.IndexOf(own, StringComparison.OrdinalIgnoreCase) >= 0) && f.GetValue(target) == null)
                        f.SetValue(target, owner.GetComponent<CanvasGroup>() ?? owner.AddComponent<CanvasGroup>());
                    bool given = values.TryGetValue(target.GetType().Name + "." + f.Name, out var value) || values.TryGetValue(t.Name + "." + f.Name, out value);
                    if (value is TextOf of && f.GetValue(target) == null)
                    {
                        var input = t.GetField(of.Input);
                        var field = input?.GetValue(target) as InputField;
                        if (field == null)
                        {
                            field = (InputField)Add(Child(holder, of.Input), typeof(InputField), path);
                            input?.SetValue(target, field);
                        }
                        f.SetValue(target, field.textComponent);
                        continue;
                    }
                    if (value is PartOf held && path.OfType<Component>().LastOrDefault(p => p.GetType().Name == held.Owner) is Component by)
                    {
                        f.SetValue(target, by.GetType().GetField(held.Field).GetValue(by));
                        continue;
                    }
                    if (given && (value == null || f.FieldType.IsInstanceOfType(value)))
                    {
                        if (value != null) f.SetValue(target, value);
                        continue;
                    }
                    var v = f.GetValue(target);
                    if (v is Array items) Fill(items, f.Name, holder, Code.Of(f), path);
                    else if (v is Object o ? o == null : v == null)
                    {
                        // A serializable object's "obj" or "go" is the object holding its parts.
                        var made = !(target is Component) && f.FieldType == typeof(GameObject) && (f.Name == "obj" || f.Name == "go") ? owner
                            : Make(f.FieldType, f.Name, holder, value, Code.Of(f), path, cell);
                        if (made != null) f.SetValue(target, made);
                        if (value is Group { Hidden: true } && made is CanvasGroup hidden) hidden.SetVisible(false);
                        if (value is Localized text && made is Component shown) shown.gameObject.AddComponent<LocalizedText>().SetKey(text.Key);
                    }
                    else if (!(v is Object) && v.GetType().Assembly == game && Serializable(v.GetType()) && !path.Contains(v))
                    {
                        // One that the code makes itself (ship1 = new BattleShip()) still has its parts from the scene.
                        path.Add(v);
                        Child(holder, f.Name, g => Wire(v, g, path, null));
                        path.Remove(v);
                    }
                    if (clickables.TryGetValue(t.Name + "." + f.Name, out var filter) && f.GetValue(target) is Object part && part != null)
                        Tappable(part is Component pc ? pc.gameObject : (GameObject)part, filter);
                    if (f.GetValue(target) is Toggle toggle) toggles.Add(toggle);
                }
                if (toggles.Count > 1)
                {
                    var group = owner.GetComponent<ToggleGroup>() ?? owner.AddComponent<ToggleGroup>();
                    foreach (var toggle in toggles) toggle.group = group;
                }
            }
        }

        static bool IsPart(Type t) => typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject);

        static bool Serializable(Type t) => t.IsClass && !t.IsAbstract && (t.IsSerializable || t.Namespace == "UnityEngine.Events")
            && t.Namespace?.StartsWith("System") != true && t.GetConstructor(Type.EmptyTypes) != null;

        // What a scene holds in a field: a part on a child named after the field; a template for a prefab (a part
        // that the code copies, or named a prefab, and never uses in place; a list's carries the row component that
        // its source asks for); a blank asset, an empty string, an array or list as
        // long as the code reads it (an array of a class with kinds of its own: one element of each kind, or the kinds listed), a new
        // serializable object with its parts under a child named after the field.
        static object Make(Type ft, string name, GameObject owner, object given, IEnumerable<Code.Use> uses, List<object> path, Type cell = null)
        {
            if (ft == typeof(string)) return "";
            var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (et != null)
            {
                var names = given as string[];
                var listed = given as Enum[];   // the elements' kinds, as the table lists them
                var kinds = Serializable(et) ? et.GetFields().FirstOrDefault(k => k.FieldType.IsEnum && k.FieldType.DeclaringType == et) : null;
                int n = given as int? ?? names?.Length ?? listed?.Length ?? (kinds != null ? Enum.GetValues(kinds.FieldType).Length : IsPart(et) ? 2 : 0);
                n = Math.Max(n, uses.Where(u => u.Kind == Code.Index).Select(u => u.N).DefaultIfEmpty(0).Max());
                var items = Array.CreateInstance(et, n);
                if (n > 0 && Serializable(et)) Child(owner, name, g => Fill(items, name, g, uses, path, names, kinds, listed));
                else Fill(items, name, owner, uses, path, names, kinds, listed);
                if (ft.IsArray) return items;
                var list = (System.Collections.IList)Activator.CreateInstance(ft);
                foreach (var x in items) list.Add(x);
                return list;
            }
            bool prefab = (uses.Any(u => u.Kind == Code.Copied) || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0) && !uses.Any(u => u.Kind == Code.Used);
            if (ft == typeof(GameObject))
            {
                if (prefab) return Template(name, cell ?? NamedComponent(name), path, uses);
                return Place(owner, name, uses, g => { foreach (var u in uses) Ask(g, u, path); });
            }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                var ct = Concrete(ft);
                if (ct == null) return null;
                if (path.OfType<Component>().LastOrDefault(ct.IsInstanceOfType) is Component up) return up;
                if (Shared(ct)) return Object.FindObjectOfType(ct);
                if (prefab) return Template(name, Kind(ct, owner.name) ?? ct, path, uses).GetComponent(ct);
                Component made = null;
                Place(owner, name, uses, g => made = Add(g, ct, path, uses));
                return made;
            }
            if (typeof(Object).IsAssignableFrom(ft))
                return ft.IsAbstract || ft == typeof(Object) ? null : Resources.Load(name, ft);
            if (Serializable(ft) && !path.Any(p => p.GetType() == ft))
            {
                var o = Activator.CreateInstance(ft);
                if (ft.Assembly == game)
                {
                    path.Add(o);
                    Child(owner, name, g => Wire(o, g, path, null));
                    path.Remove(o);
                }
                return o;
            }
            return null;
        }

        // Gives each empty element of an array what a scene holds there (named after the field and its index,
        // or after its name or kind).
        static void Fill(Array items, string name, GameObject owner, IEnumerable<Code.Use> uses, List<object> path, string[] names = null, FieldInfo kinds = null, Enum[] listed = null)
        {
            var et = items.GetType().GetElementType();
            for (int i = 0; i < items.Length; i++)
            {
                if (items.GetValue(i) is object v && (!(v is Object o) || o != null)) continue;
                var kind = listed?[i] ?? (kinds != null ? Enum.GetValues(kinds.FieldType).GetValue(i) : null);
                var e = Make(et, names?[i] ?? kind?.ToString() ?? name + i, owner, null, uses, path);
                if (e == null) continue;
                if (names != null) et.GetFields().First(f => f.FieldType == typeof(string)).SetValue(e, names[i]);
                // A named element's button reads its name's string (a menu entry its panel's), as the scene's LocalizedText gives it.
                if (names != null && et.GetFields().FirstOrDefault(f => f.FieldType == typeof(Button))?.GetValue(e) is Button named)
                    named.transform.Find("label").gameObject.AddComponent<LocalizedText>().SetKey(names[i]);
                if (kind != null) kinds.SetValue(e, kind);
                items.SetValue(e, i);
                // An array's parts sit side by side, apart from each other (a star's places, a list's slots, a place's slots of a kind).
                var t = e is Component ec ? ec.transform : (e as GameObject)?.transform ?? (kind != null ? owner.transform.GetChild(owner.transform.childCount - 1) : null);
                if (t != null && !t.gameObject.isAsset) t.localPosition = new Vector3(1.5f * (i + 1), 0f, 0f);
            }
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            if (t == typeof(TMP_Text)) return typeof(TextMeshProUGUI);
            if (t == typeof(Graphic) || t == typeof(MaskableGraphic)) return typeof(Image);
            return t.Assembly.GetTypes().FirstOrDefault(s => s.IsSubclassOf(t) && !s.IsAbstract);
        }

        // In an element that the table names (a format "dabo"), a template of the class named after it (DaboStorePrefab).
        static Type Kind(Type t, string element) => values.Values.OfType<string[]>().Any(a => a.Contains(element))
            ? t.Assembly.GetTypes().FirstOrDefault(s => s.IsSubclassOf(t) && !s.IsAbstract && s.Name.StartsWith(element, StringComparison.OrdinalIgnoreCase)) : null;

        // A component named after a prefab field (mailItemPrefab -> MailItemPrefab, crewCardPrefab -> CrewCard).
        static Type NamedComponent(string field)
        {
            var upper = char.ToUpperInvariant(field[0]) + field.Substring(1);
            foreach (var n in new[] { upper, upper.Replace("Prefab", "").Replace("Template", "") })
                if (Find(n) is Type t && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return t;
            return null;
        }

        // A child object, filled while inactive (its components wake once it is whole).
        static GameObject Child(GameObject parent, string name, Action<GameObject> fill = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            fill?.Invoke(go);
            go.SetActive(true);
            return go;
        }

        // The object of a field's part: a child named after the field, inside as many objects of its own as the
        // code climbs up from it (cam.transform.parent.parent: the camera's pivot and its rig).
        static GameObject Place(GameObject owner, string name, IEnumerable<Code.Use> uses, Action<GameObject> fill)
        {
            for (int up = uses.Where(u => u.Kind == Code.Parents).Select(u => u.N).DefaultIfEmpty(0).Max(); up > 0; up--)
                owner = Child(owner, name + "Parent" + up);
            return Child(owner, name, fill);
        }

        // A prefab: an object outside the scene (an asset) that Instantiate copies.
        static GameObject Template(string name, Type type, List<object> path, IEnumerable<Code.Use> uses)
        {
            var go = GameObject.CreateAsset(name);
            go.AddComponent<RectTransform>();
            if (type != null) Add(go, type, path, uses);
            else foreach (var u in uses) Ask(go, u, path);
            return go;
        }
    }

    // What the game's code does with the objects a scene gives it, read once from its IL: the components it asks
    // a field's object (or its own) for, beside it or among its children; the constant indexes it reads an array
    // or list at; how far up it climbs from a field's transform; the row component that a list's source asks its
    // rows for; and for an asset loaded by name, the type its user casts it to or the component it asks a copy for.
    public static class Code
    {
        public const string Beside = "beside", Child = "child", Index = "index", Parents = "parents", Cell = "cell", Copied = "copied", Used = "used";
        public sealed class Use { public string Kind; public Type Type; public int N; }
        public static readonly Dictionary<string, Type> Assets = new Dictionary<string, Type>();
        static readonly Dictionary<object, List<Use>> uses = new Dictionary<object, List<Use>>();
        static readonly Dictionary<short, OpCode> ops = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static Assembly read;

        // What the code does with a field's object, with an object of a class, or with a method's parameter.
        public static IEnumerable<Use> Of(MemberInfo m) => uses.TryGetValue(Key(m), out var l) ? l : Enumerable.Empty<Use>();
        static object Key(MemberInfo m) => m is Type t ? (t.IsGenericType ? t.GetGenericTypeDefinition() : t) : (object)(m.Module, m.MetadataToken);

        sealed class Copy { public FieldInfo Of; }

        static void Note(object on, string kind, Type type, int n = 0)
        {
            if (on is Copy copy) on = copy.Of;
            if (on == null || (type != null && type.ContainsGenericParameters)) return;
            var key = Key((MemberInfo)on);
            if (!uses.TryGetValue(key, out var l)) uses[key] = l = new List<Use>();
            var same = l.FirstOrDefault(u => u.Kind == kind && u.Type == type);
            if (same == null) l.Add(new Use { Kind = kind, Type = type, N = n });
            else same.N = Math.Max(same.N, n);
        }

        public static void Read(Assembly game)
        {
            if (read == game) return;
            read = game;
            foreach (var t in game.GetTypes())
            {
                var self = t;
                while (self.IsNested && self.Name.StartsWith("<")) self = self.DeclaringType;   // closures and iterators act for their class
                foreach (var m in t.GetMethods(All).Cast<MethodBase>().Concat(t.GetConstructors(All)))
                    Read(m, self);
            }
            // A list's source: a class asks its rows for the components in its SetItem; SimpleSource<T, TView> for TView.
            foreach (var l in uses.Values)
                foreach (var u in l.Where(u => u.Kind == Cell))
                    u.Type = u.Type.IsGenericType ? u.Type.GetGenericArguments().FirstOrDefault(a => typeof(Component).IsAssignableFrom(a))
                        : !typeof(VirtualList.IListSource).IsAssignableFrom(u.Type) ? null : u.Type.GetInterfaceMap(typeof(VirtualList.IListSource)).TargetMethods.Where(m => m.Name.EndsWith("SetItem"))
                            .SelectMany(m => Of(m)).Select(x => x.Type).FirstOrDefault(x => x.Assembly == game);
        }

        static T Resolve<T>(Func<T> f) where T : class { try { return f(); } catch (Exception) { return null; } }

        // Follows each method's instructions, keeping what the value on top of the stack came from: a field (or
        // this, or a parameter), through indexing, casts, copies (Instantiate), .gameObject/.transform/.parent and
        // the locals it is kept in. An ask checked against null at once (GetComponent<T>() != null) asks for nothing.
        static void Read(MethodBase m, Type self)
        {
            var il = Resolve(() => m.GetMethodBody()?.GetILAsByteArray());
            if (il == null) return;
            var mod = m.Module;
            Type[] ta = m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, ma = m.IsGenericMethod ? m.GetGenericArguments() : null;
            object target = null, list = null;   // what the top value came from; the list whose source is being set
            Type source = null, token = null;
            int index = -1, up = 0;
            string text = null, asset = null, loading = null;   // asset: the name of the asset load on top
            (object on, string kind, Type type)? ask = null;
            bool maybe = false;   // the ask was followed by ldnull: a comparison next drops it
            var held = new Dictionary<object, (object target, string asset)>();   // what the locals (and iterators' fields) hold
            for (int i = 0; i < il.Length;)
            {
                var op = il[i] == 0xFE ? ops[unchecked((short)(0xFE00 | il[i + 1]))] : ops[il[i]];
                i += op.Size;
                int arg = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone: break;
                    case OperandType.ShortInlineI: arg = (sbyte)il[i++]; break;
                    case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineVar: arg = il[i++]; break;
                    case OperandType.InlineVar: arg = BitConverter.ToUInt16(il, i); i += 2; break;
                    case OperandType.InlineI8: case OperandType.InlineR: i += 8; break;
                    case OperandType.InlineSwitch: i += 4 + 4 * BitConverter.ToInt32(il, i); break;
                    default: arg = BitConverter.ToInt32(il, i); i += 4; break;
                }
                string name = op.Name, was = text, load = loading;
                var c = name == "call" || name == "callvirt" || name == "newobj" ? Resolve(() => mod.ResolveMethod(arg, ta, ma)) : null;
                var n = c?.Name ?? "";
                if (ask is var (on, kind, type) && n != "op_Implicit" && !(maybe && (n == "op_Equality" || n == "op_Inequality")))
                {
                    if (name == "ldnull" && !maybe) { maybe = true; continue; }
                    Note(on, kind, type);
                }
                maybe = false;
                text = loading = null;
                ask = null;
                if (load != null && !name.StartsWith("st")) asset = load;   // used at once: Resources.Load("x") as T
                int local = name.Length > 6 && char.IsDigit(name[6]) ? name[6] - '0' : arg;   // ldloc.N, stloc.N, ldarg.N
                if (name == "ldstr") text = Resolve(() => mod.ResolveString(arg));
                else if (name.StartsWith("ldc.i4")) index = op.OperandType == OperandType.InlineNone ? (name == "ldc.i4.m1" ? -1 : name[7] - '0') : arg;
                else if (name == "ldtoken") token = Resolve(() => mod.ResolveType(arg, ta, ma));
                else if (name == "ldarg.0" && !m.IsStatic && m.DeclaringType == self) target ??= self;
                else if (name.StartsWith("ldarg") && target == null)
                {
                    var ps = m.GetParameters();
                    int p = m.IsStatic ? local : local - 1;
                    if (p >= 0 && p < ps.Length && IsPart(ps[p].ParameterType)) target = m;
                }
                else if (name.StartsWith("ldloc") || name == "ldfld" || name == "ldsfld")
                {
                    var f = name.StartsWith("ldloc") ? null : Resolve(() => mod.ResolveField(arg, ta, ma));
                    if (held.TryGetValue(f != null ? Key(f) : local, out var h)) { if (target == null || f != null) (target, asset) = h; }
                    else if (f == null) { if (!name.StartsWith("ldloc")) target = null; }
                    else if (f.FieldType == self) target = self;
                    else if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                    {
                        target = f; up = 0; index = -1;
                        if (typeof(VirtualList.AbstractVirtualList).IsAssignableFrom(f.FieldType)) { list = f; source = null; }
                    }
                }
                else if (name.StartsWith("stloc") || name == "stfld")
                {
                    var key = name == "stfld" ? Resolve(() => mod.ResolveField(arg, ta, ma)) is FieldInfo f ? Key(f) : null : (object)local;
                    if (key != null && (target != null || load != null || asset != null)) held[key] = (target, load ?? asset);
                    target = null; asset = null;
                }
                else if (name.StartsWith("ldelem"))
                {
                    if (target is FieldInfo && index >= 0) Note(target, Index, null, index + 1);
                    index = -1;
                }
                else if (name == "isinst" || name == "castclass" || name == "unbox.any")
                {
                    var t = Resolve(() => mod.ResolveType(arg, ta, ma));
                    if (asset != null && t != null && t != typeof(GameObject) && t != typeof(Object)) Assets.TryAdd(asset, t);
                }
                else if (c != null)
                {
                    var g = c.IsGenericMethod ? c.GetGenericArguments()[0] : null;
                    if (name == "newobj" && typeof(VirtualList.IListSource).IsAssignableFrom(c.DeclaringType)) source = c.DeclaringType;
                    else if (n == "SetSource" && list != null) { Note(list, Cell, source ?? self); list = null; }
                    else if (n == "get_Item")
                    {
                        if (target is FieldInfo && index >= 0) Note(target, Index, null, index + 1);
                        index = -1;
                    }
                    else if (n == "get_parent") { if (target is FieldInfo) Note(target, Parents, null, ++up); }
                    else if (n == "GetComponent" || n == "GetComponentInChildren" || n == "FindOrCreate")
                    {
                        var x = g ?? (c.GetParameters().FirstOrDefault()?.ParameterType == typeof(Type) ? token : null);
                        if (x != null)
                        {
                            ask = (target, n == "GetComponentInChildren" ? Child : Beside, x);
                            if (asset != null && typeof(Component).IsAssignableFrom(x) && x.Assembly == mod.Assembly) Assets.TryAdd(asset, x);
                        }
                        target = null; asset = null;
                    }
                    else if (n == "ConvertObject" || (n == "GetAsset" && g != null))
                    {
                        if (asset != null && g != typeof(GameObject) && g != typeof(Object)) Assets.TryAdd(asset, g);
                    }
                    else if (n.StartsWith("Load") && was != null) { loading = was.Substring(was.LastIndexOf('/') + 1); target = null; }
                    else if (n == "Instantiate")
                    {
                        Note(target as FieldInfo, Copied, null);
                        if (target is FieldInfo f) target = new Copy { Of = f };   // a copy: asked as its template is, not used in place
                    }
                    else if (n != "get_gameObject" && n != "get_transform" && n != "GetAsset" && n != "GetTypeFromHandle")
                    {
                        if (target is FieldInfo && !c.IsStatic && typeof(Object).IsAssignableFrom(c.DeclaringType) && !n.StartsWith("GetComponent")) Note(target, Used, null);
                        target = null; asset = null;
                    }
                }
                else if (!name.StartsWith("ldarg") && !name.StartsWith("conv") && name != "dup" && name != "nop") { target = null; asset = null; }
            }
        }

        static bool IsPart(Type t) => typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject);
    }

    // The console commands, run on the main thread between frames; each returns how long to run frames before the next.
    // They act on what a person sees (Views), at a PATH as screen prints it or a unique ending of one.
    public static class Commands
    {
        const string Help = "commands: screen | click PATH | type PATH TEXT | toggle PATH | slide PATH VALUE | choose PATH N | wait SECONDS | quit";
        static readonly IFormatProvider number = System.Globalization.CultureInfo.InvariantCulture;

        public static float Run(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0;
            string value = parts.Length > 2 ? parts[2] : null;
            if ((parts[0] == "slide" || parts[0] == "choose") && value == null) { Out("missing VALUE"); return 0; }
            switch (parts[0])
            {
                case "screen": Screen(); return 0;
                case "wait": return float.Parse(parts[1], number);
                case "quit": Application.Quit(); return 0;
                case "click": Click(parts); return 0;
                case "toggle": if (Get<Toggle>(parts) is Toggle t) t.isOn = !t.isOn; return 0;
                case "type":
                    if (Get<InputField>(parts) is InputField input)
                    {
                        input.ActivateInputField();
                        input.text = value ?? "";
                        input.DeactivateInputField();
                    }
                    return 0;
                // A slider dragged to VALUE, a dropdown's option N picked: as by hand, their onValueChanged runs.
                case "slide": if (Get<Slider>(parts) is Slider s) s.value = float.Parse(value, number); return 0;
                case "choose": if (Get<Dropdown>(parts) is Dropdown d) d.value = int.Parse(value); return 0;
            }
            Out(Help);
            return 0;
        }

        static void Out(string s) => Console.WriteLine("> " + s);

        // A button's click; a place of the 3D world (a RaycastClickable) is tapped: a touch begins and, a frame
        // later, ends on its point of the screen, where the game's raycast finds it.
        static void Click(string[] parts)
        {
            var c = Get<Component>(parts, x => x is Button || (x is RaycastClickable && x.GetComponent<Collider>() != null));
            if (c is Button b)
            {
                if (!b.IsActive() || !b.IsInteractable()) Out(parts[1] + " is disabled");
                else b.OnPointerClick(new PointerEventData(EventSystem.current));
            }
            else if (c != null)
            {
                if (!(OnScreen(c.transform) is Vector3 at)) { Out(parts[1] + " is not on the screen"); return; }
                var touch = new Touch { position = new Vector2(at.x, at.y), phase = TouchPhase.Began };
                Input.touches = new[] { touch };
                Action step = null;
                step = () =>
                {
                    if (touch.phase == TouchPhase.Began) { touch.phase = TouchPhase.Ended; Input.touches = new[] { touch }; return; }
                    Input.touches = new Touch[0];
                    EngineLoop.AfterLateUpdate -= step;
                };
                EngineLoop.AfterLateUpdate += step;
            }
        }

        // Where a 3D object shows on the screen, seen by the camera that taps go through; null when off it.
        static Vector3? OnScreen(Transform t)
        {
            var cam = RaycastClickable.raycastCamera != null ? RaycastClickable.raycastCamera : Camera.main;
            if (cam == null) return null;
            var at = cam.WorldToScreenPoint(t.position);
            return at.z > 0f && at.x >= 0f && at.y >= 0f && at.x <= UnityEngine.Screen.width && at.y <= UnityEngine.Screen.height ? at : (Vector3?)null;
        }

        // What a person sees: each entered panel that shows (no panel above hides its canvas), then each canvas
        // outside the panels (the sector map's, with its markers and places), then the space world while its camera shows it.
        static IEnumerable<Component> Views()
        {
            var panel = Scene.UIPanel;
            if (panel == null) yield break;
            foreach (Component p in Object.FindObjectsOfType(panel))
                if ((bool)panel.GetProperty("Entered").GetValue(p) && p.GetComponent<Canvas>()?.enabled != false) yield return p;
            foreach (var c in Object.FindObjectsOfType<Canvas>())
                if (c.enabled && c.transform.parent?.GetComponentInParent<Canvas>() == null && c.gameObject.GetComponentInChildren(panel, true) == null
                    && !c.transform.SelfAndAncestors().Any(t => t.GetComponent(panel) != null))
                    yield return c;
            if (TelveVia.SpaceWorld.exists && TelveVia.SpaceWorld.instance.rendering && SpaceCamera.exists && SpaceCamera.instance.cam.enabled)
                yield return TelveVia.SpaceWorld.instance;
        }

        // The objects showing in a view, with their paths: active, not under a disabled canvas or a faded-out
        // CanvasGroup. Siblings that share a name (a list's rows) are told apart by their place among the showing ones
        // (row#2), top to bottom then left to right as they show, listed together where the first of them is.
        static IEnumerable<(string path, GameObject go)> Showing(Component view) =>
            Hidden(view.transform) ? Enumerable.Empty<(string, GameObject)>() : Tree(view.transform, view.name);

        static bool Hidden(Transform t) => !t.gameObject.activeInHierarchy || t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f)
            || t.GetComponents<Canvas>().Any(c => !c.enabled);

        static IEnumerable<(string, GameObject)> Tree(Transform t, string path)
        {
            yield return (path, t.gameObject);
            var shown = t.Cast<Transform>().Where(c => !Hidden(c)).ToList();
            shown = shown.OrderBy(c => shown.FindIndex(k => k.name == c.name)).ThenByDescending(c => c.localPosition.y).ThenBy(c => c.localPosition.x).ToList();
            foreach (var c in shown)
            {
                var same = shown.Where(k => k.name == c.name).ToList();
                foreach (var x in Tree(c, path + "/" + c.name + (same.Count > 1 ? "#" + (same.IndexOf(c) + 1) : ""))) yield return x;
            }
        }

        static string TextOf(GameObject go) => go == null ? null : go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;

        // Each view, and what shows in it: texts (not empty; a button's label and an input field's text on their lines), buttons, toggles,
        // sliders, input fields, dropdowns with their options, and places of the 3D world that can be tapped.
        static void Screen()
        {
            foreach (var view in Views())
            {
                var lines = new List<string>();
                foreach (var (path, go) in Showing(view))
                    foreach (var c in go.GetComponents<Component>())
                        switch (c)
                        {
                            case Graphic g when g.enabled && TextOf(go) is string text:
                                if (text != "" && !(go.name == "label" && go.transform.parent.GetComponent<Button>() != null)
                                    && go.transform.parent?.GetComponent<InputField>()?.textComponent?.gameObject != go) lines.Add("text     " + path + " = \"" + text + "\"");
                                break;
                            case Button b:
                                var label = TextOf(b.transform.Find("label")?.gameObject);
                                lines.Add("button   " + path + (string.IsNullOrEmpty(label) ? "" : " \"" + label + "\"") + (b.IsInteractable() ? "" : " (disabled)"));
                                break;
                            case Toggle t: lines.Add("toggle   " + path + " = " + (t.isOn ? "on" : "off")); break;
                            case Slider s: lines.Add("slider   " + path + " = " + s.value.ToString(number)); break;
                            case InputField i: lines.Add("input    " + path + " = \"" + i.text + "\""); break;
                            case Dropdown d:
                                lines.Add("dropdown " + path + " = " + d.value + (d.value < d.options.Count ? " \"" + d.options[d.value].text + "\"" : "")
                                    + " of " + string.Join(" | ", d.options.Select((o, n) => n + " \"" + o.text + "\"")));
                                break;
                            case RaycastClickable _ when go.GetComponent<Collider>() != null:
                                lines.Add("place    " + path + (OnScreen(go.transform) == null ? " (off the screen)" : ""));
                                break;
                        }
                bool panel = Scene.UIPanel.IsInstanceOfType(view);
                if (panel || lines.Count > 0) Out((panel ? "panel " : view is Canvas ? "canvas " : "world ") + view.name);
                foreach (var l in lines) Out("  " + l);
            }
        }

        // The showing component at PATH that fits (a path printed by screen, or a unique ending of one).
        static T Get<T>(string[] parts, Func<Component, bool> fits = null) where T : Component
        {
            if (parts.Length < 2) { Out("missing PATH"); return null; }
            var path = parts[1];
            var found = Views().SelectMany(Showing)
                .SelectMany(x => x.go.GetComponents<T>().Where(c => fits == null || fits(c)).Take(1).Select(c => (x.path, c))).ToList();
            var exact = found.Where(x => x.path == path).ToList();
            var hits = exact.Count > 0 ? exact : found.Where(x => x.path.EndsWith("/" + path)).ToList();
            if (hits.Count == 1) return hits[0].c;
            var what = fits == null ? typeof(T).Name : "button or place";
            Out(hits.Count == 0 ? "no " + what + " at " + path : "several: " + string.Join(", ", hits.Select(h => h.path)));
            return null;
        }
    }
}
