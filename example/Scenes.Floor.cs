// The floor Scene01 (floor 1): the player and its skills, enemies and drops, the five aitas and Atali,
// missions, the floor's start and end, teleports and the defence area.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Masks are built from these numbers as 1 &lt;&lt; layer, so EnemyLayer 8 gives mask 256 and
    /// FollowerLayer 9 gives 512.
    /// </summary>
    public const int EnemyLayer = 8, FollowerLayer = 9;

    /// <summary>
    /// Builds a prefab that holds a trigger circle of the given radius and the skill behaviour T;
    /// the prefab stays out of every scene, so only its Instantiate clones run.
    /// </summary>
    static GameObject SkillPrefab<T>(string name, float radius) where T : Component
    {
        GameObject p = EngineHost.Prefab(name);
        Add<CircleCollider2D>(p, c => { c.radius = radius; c.isTrigger = true; });
        Add<T>(p);
        return p;
    }

    /// <summary>
    /// Pickup prefab: a trigger circle of radius 0.3 tagged "Pickup", whose ItemPickup holds the
    /// item kind and amount.
    /// </summary>
    static GameObject ItemPrefab(string name, ItemPickup.ItemType type, int amount)
    {
        GameObject p = EngineHost.Prefab(name);
        p.tag = "Pickup";
        Add<CircleCollider2D>(p, c => { c.radius = 0.3f; c.isTrigger = true; });
        Add<ItemPickup>(p, i => { i.itemType = type; i.amount = amount; });
        return p;
    }

    /// <summary>
    /// Makes a speech bubble named after its owner with a talk label inside; the label comes back
    /// through text, so a caller can give both the bubble and the label to one talker.
    /// </summary>
    static GameObject Bubble(string owner, out Text text)
    {
        GameObject bubble = UI(owner + "Bubble", null, false);
        text = Label(owner + "Talk", bubble.transform);
        return bubble;
    }

    // The player of Scene01 and Boss: its movement with the joystick, health, skills with SkillManager
    // and the object pool, pickup, teleport receiver and camera.
    public static GameObject Player(Transform canvas, float x, float y)
    {
        // The joystick's background and handle are separate objects, with the handle a child of
        // the background; their RectTransforms are handed to MainJoystick by field name.
        GameObject background = UI("JoystickBackground", canvas);
        GameObject handle = UI("JoystickHandle", background.transform);
        MainJoystick joystick = Add<MainJoystick>(UI("Joystick", canvas));
        Set(joystick, "background", background.GetComponent<RectTransform>());
        Set(joystick, "handle", handle.GetComponent<RectTransform>());
        Add<SkillManager>(Make("SkillManager"));
        Add<ObjectPoolManager>(Make("ObjectPool"));

        GameObject player = MakeAt("Player", x, y, null, true, "Player");
        Add<Rigidbody2D>(player);
        Add<CircleCollider2D>(player);
        SpriteRenderer playerSprite = Add<SpriteRenderer>(player);
        Animator playerAnimator = Add<Animator>(player);
        Add<MainMove>(player, m => { m.joystick = joystick; m.spriteRenderer = playerSprite; m.animator = playerAnimator; });
        PlayerHealth health = Add<PlayerHealth>(player);
        // The health bar's fill sits on the canvas that is passed in; Boss passes null, so there
        // it has no canvas parent.
        Set(health, "fillImage", Add<Image>(UI("HealthFill", canvas)));
        Add<PlayerController>(player, p =>
        {
            // The skill prefabs differ in trigger radius: sniper and tracking 0.2, force field and
            // thunder 1, vortex 1.5, laser 3, shockwave 4.
            p.sniperPrefab = SkillPrefab<SniperBullet>("SniperBullet", 0.2f);
            p.laserPrefab = SkillPrefab<Laser>("Laser", 3f);
            p.parentObject = player;
            p.trackingPrefab = SkillPrefab<TrackingBullet>("TrackingBullet", 0.2f);
            p.shockwavePrefab = SkillPrefab<Shockwave>("Shockwave", 4f);
            p.forceFieldPrefab = SkillPrefab<ForceField>("ForceField", 1f);
            p.vortexPrefab = SkillPrefab<Vortex>("Vortex", 1.5f);
            // Thunder reuses the Vortex behaviour; only its name and radius set it apart.
            p.thunderPrefab = SkillPrefab<Vortex>("Thunder", 1f);
        });
        Animator boom = Animated("Boom", player.transform);
        // The blast is a radius-5 trigger under the Boom animator and is passed false for its
        // active argument.
        GameObject blast = Trigger("BoomBlast", 0f, 0f, 5f, boom.transform, false);
        Add<ItemBoom>(blast);
        Add<PlayerPickup>(player, p => { p.ph = health; p.Boom = boom; p.parentTransform = player.transform; });
        Add<TeleportReceiver>(player);
        // The camera starts at the player's spot and follows it with a z offset of −10; the Camera
        // component is then added by looking the new object up by name.
        Add<CameraMove>(MakeAt("Main Camera", x, y), c => { c.target = player.transform; c.offset = new Vector3(0f, 0f, -10f); });
        Add<Camera>(GameObject.Find("Main Camera"));
        return player;
    }

    /// <summary>
    /// Builds Scene01 where objects refer to each other, so order matters: the player comes before
    /// the aitas and DeTracker, the CSV player before the missions and the floor end, and the timer
    /// is handed back to the CSV player once it exists.
    /// </summary>
    public static void Scene01()
    {
        // ---------- UI ----------
        GameObject canvas = UI("UICanvas");
        Add<Canvas>(canvas);
        Add<EventSystem>(Make("EventSystem"));
        ButtonAt("PauseButton", canvas.transform, 900f, 500f);

        // ---------- managers of the floor ----------
        Add<AutoSaveManager>(Make("AutoSave"));
        GameObject levelUpPanel = UI("LevelUpPanel", canvas.transform, false);
        // Three option buttons on the level-up panel; UISkillUpgrade and PlayLevel share the panel
        // on one object.
        Button[] options = { ButtonAt("Option0", levelUpPanel.transform), ButtonAt("Option1", levelUpPanel.transform), ButtonAt("Option2", levelUpPanel.transform) };
        GameObject levelObject = Make("PlayLevel");
        UISkillUpgrade upgrade = Add<UISkillUpgrade>(levelObject, u => { u.panel = levelUpPanel; u.optionButtons = options; });
        Add<PlayLevel>(levelObject, l =>
        {
            l.levelUpPanel = levelUpPanel;
            l.uISkillUpgrade = upgrade;
            l.expBar = Add<Image>(UI("ExpBar", canvas.transform));
        });

        // ---------- the player ----------
        GameObject player = Player(canvas.transform, 0f, 0f);

        // ---------- enemies and their drops ----------
        GameObject exp = ItemPrefab("ExpItem", ItemPickup.ItemType.Experience, 10);
        GameObject heal = ItemPrefab("HealthItem", ItemPickup.ItemType.Health, 20);
        GameObject bomb = ItemPrefab("BoomItem", ItemPickup.ItemType.Boom, 1);
        GameObject suck = ItemPrefab("SuckItem", ItemPickup.ItemType.Suck, 1);
        // Three enemies at (8, 0), (−8, 5) and (0, −9), each on EnemyLayer and tagged "Enemy".
        float[][] spots = { new[] { 8f, 0f }, new[] { -8f, 5f }, new[] { 0f, -9f } };
        for (int i = 0; i < spots.Length; i++)
        {
            GameObject enemy = MakeAt("Enemy" + i, spots[i][0], spots[i][1], null, true, "Enemy");
            enemy.layer = EnemyLayer;
            Add<CircleCollider2D>(enemy);
            Add<EnemyMain>(enemy);
            Add<EnemyDrop>(enemy, d =>
            {
                d.experiencePrefab = exp;
                // Extra drop chances are health 0.5, boom 0.2 and suck 0.2; how these combine with
                // the experience drop is decided in EnemyDrop.
                d.extraDrops = new List<EnemyDrop.DropItem>
                {
                    new EnemyDrop.DropItem { itemPrefab = heal, dropChance = 0.5f },
                    new EnemyDrop.DropItem { itemPrefab = bomb, dropChance = 0.2f },
                    new EnemyDrop.DropItem { itemPrefab = suck, dropChance = 0.2f },
                };
            });
        }

        // ---------- the talk panel (floor intro, missions, floor end) ----------
        GameObject csvPanel = UI("CSVPanel", canvas.transform, false);
        CSVPlayer csv = Add<CSVPlayer>(csvPanel, c =>
        {
            c.csvFile = Data("MissionDialogue.csv", "Floor1Intro");
            c.displayText = Label("CSVText", csvPanel.transform);
            c.floor = 1;
            c.targetImage = Add<Image>(UI("CSVPortrait", csvPanel.transform));
            c.numberSprites = new Sprite[8];
            for (int i = 0; i < 8; i++) c.numberSprites[i] = Art("Portrait" + i);
        });
        // This writes into audioClips without creating the array, so CSVLineAudioHelper must
        // already hold one of at least ten entries; Boss assigns a new array instead.
        Add<CSVLineAudioHelper>(csvPanel, h => { for (int i = 0; i < 10; i++) h.audioClips[i] = Sound("Voice" + i); });

        // ---------- the five aitas (0 Cat, 1 Shirt, 2 Jie with DeTracker, 3 Lab, 4 Maid) and Atali ----------
        GameObject[] aitas = new GameObject[5];
        // Spots around the player's start: four diagonals one unit out on each axis, and the fifth
        // at (0, 1.5).
        float[][] aitaSpots = { new[] { 1f, 1f }, new[] { -1f, 1f }, new[] { 1f, -1f }, new[] { -1f, -1f }, new[] { 0f, 1.5f } };
        for (int i = 0; i < 5; i++)
        {
            GameObject a = aitas[i] = MakeAt("Aita" + i, aitaSpots[i][0], aitaSpots[i][1]);
            a.layer = FollowerLayer;
            Add<CircleCollider2D>(a);
            Add<NavMeshAgent>(a);
            Animator ani = Add<Animator>(a);
            SpriteRenderer sprite = Add<SpriteRenderer>(a);
            GameObject bubble = Bubble(a.name, out Text talk);
            FollowerDialogueManager talker = Add<FollowerDialogueManager>(a, d =>
            {
                d.dialogueCSV = Data("FollowerDialogue.csv");
                d.talkBubble = bubble;
                d.talkText = talk;
                // 1 << 9 = 512, the mask of the layer every aita and Atali are put on.
                d.followerLayer = 1 << FollowerLayer;
            });
            // Picks the subclass by index, and ShirtAita and LabAita also get the animator
            // directly; the cast gives the conditional the common base type FollowerAI_NavMesh, so
            // the shared fields below can be set.
            FollowerAI_NavMesh ai = i == 0 ? Add<CatAita>(a) : i == 1 ? Add<ShirtAita>(a, s => s.ani = ani)
                : i == 2 ? Add<JieAita>(a) : i == 3 ? Add<LabAita>(a, l => l.ani = ani) : (FollowerAI_NavMesh)Add<MaidAita>(a);
            // The shared fields are set after the subclass is added: the player to follow, enemy
            // mask 256, the animator, the sprite and this aita's own talker.
            ai.player = player.transform;
            ai.enemyLayer = 1 << EnemyLayer;
            ai.animator = ani;
            ai.spriteRenderer = sprite;
            ai.dialogueManager = talker;
        }
        // Aita 2 gets DeTracker with the player's tracking-bullet prefab, so this line has to
        // follow both Player and the loop.
        Add<DeTracker>(aitas[2], d => d.trackingPrefab = player.GetComponent<PlayerController>().trackingPrefab);
        // Atali has a Rigidbody2D and no Animator or SpriteRenderer, and holds its own talk data
        // instead of a FollowerDialogueManager.
        GameObject atali = MakeAt("Atali", 2f, 0f);
        atali.layer = FollowerLayer;
        Add<CircleCollider2D>(atali);
        Add<Rigidbody2D>(atali);
        Add<NavMeshAgent>(atali);
        GameObject ataliBubble = Bubble("Atali", out Text ataliTalk);
        Add<AtaliAI>(atali, a =>
        {
            a.player = player.transform;
            a.followerLayer = 1 << FollowerLayer;
            a.dialogueCSV = Data("FollowerDialogue.csv");
            a.talkBubble = ataliBubble;
            a.talkText = ataliTalk;
        });
        // Trigger of radius 1 at (6, 6), tagged "Interactable".
        GameObject interactable = Trigger("Interactable", 6f, 6f, 1f);
        interactable.tag = "Interactable";

        Add<FloorStarts>(Make("FloorStarts"), f => { f.floor = 1; f.TalkSets = csvPanel; f.aitas = aitas; });

        // ---------- missions ----------
        Animator missionCG = Animated("MissionCG", canvas.transform);
        GameObject triggers = Make("TriggerEnters");
        GameObject selectPanel = UI("SelectPanel", canvas.transform, false);
        GameObject[] picks = new GameObject[5];
        for (int i = 0; i < 5; i++) picks[i] = ButtonAt("SelectAita" + i, selectPanel.transform).gameObject;
        Add<MissionOpen>(selectPanel, m =>
        {
            m.CGani = missionCG; m.selectPanel = selectPanel; m.talkPanel = csvPanel; m.TriggerEnters = triggers;
            // MissionOpen's aitas are the five selection buttons, not the aita objects.
            m.aitas = picks; m.floors = 1;
        });
        Sprite waiting = Art("MissionDefault"), done = Art("MissionSuccess");
        GameObject[] spotsOfMissions = new GameObject[5], areas = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            // A for loop shares one i across all iterations, so each mission takes its own copy
            // for the lambda; if the lambda ran later it would otherwise see a later value.
            int number = i;
            // Mission triggers sit in a row at y 12 with x = −20 + 10·i (Mission0 at −20, Mission4
            // at 20), all under TriggerEnters; each mission's spot and area are three units above,
            // at y 15.
            GameObject t = Trigger("Mission" + i, -20f + 10f * i, 12f, 1f, triggers.transform);
            Add<SpriteRenderer>(t);
            Add<MissionTriggerEnter>(t, m =>
            {
                m.panelToShow = selectPanel; m.floors = 1; m.number = number;
                m.csvFile = Data("MissionDialogue.csv", "Mission" + number); m.cSVPlayer = csv;
                m.defaults = waiting; m.Success = done;
            });
            spotsOfMissions[i] = MakeAt("MissionSpot" + i, -20f + 10f * i, 15f);
            areas[i] = MakeAt("MissionArea" + i, -20f + 10f * i, 15f, null, false);
        }
        GameObject countdownPanel = UI("CountdownPanel", canvas.transform, false);
        MissionTimer timer = Add<MissionTimer>(Make("MissionTimer"), m =>
        {
            m.floors = 1;
            m.optionPanel = countdownPanel;
            m.countdownText = Label("CountdownText", countdownPanel.transform);
            m.PanelAni = Animated("MissionPanelAni", canvas.transform);
            m.CGani = missionCG;
            m.Aita = aitas;
            m.MissionArea = areas;
            m.PublicGeners = Make("PublicGeners");
            m.MissionNum = spotsOfMissions;
            m.TriggerEnters = triggers;
            // An empty array rather than null.
            m.AitaPositionNum = new GameObject[0];
            m.PugCounts = Label("MissionCount", canvas.transform);
        });
        // The CSV player was built before the timer existed, so the link is set here afterwards.
        csv.missionTimer = timer;

        GameObject spawnArea = UI("SpawnArea", canvas.transform);
        spawnArea.GetComponent<RectTransform>().sizeDelta = new Vector2(800f, 400f);
        GameObject contact = EngineHost.Prefab("ContactText");
        // Adding the RectTransform replaces the plain Transform on the contact prefab; its label
        // is a child that holds a Text.
        contact.AddComponent<RectTransform>();
        GameObject contactLabel = new GameObject("ContactLabel");
        contactLabel.transform.SetParent(contact.transform, false);
        Add<Text>(contactLabel);
        Add<SoundTrigger>(contact, s => s.pickupSound = Sound("ContactPop"));
        Add<ContectsSpawer>(Make("ContectsSpawer"), c =>
        {
            c.csvFiles = new[] { Data("Contacts.csv") };
            c.prefab = contact;
            c.spawnArea = spawnArea.GetComponent<RectTransform>();
            c.pickupSound = Sound("ContactLoop");
        });

        // ---------- the floor's end ----------
        GameObject endPanel = UI("EndPanel", canvas.transform, false);
        // Floor-end trigger of radius 1 at (0, 24); its next-floor button lives inside endPanel.
        GameObject endTrigger = Trigger("FloorEnd", 0f, 24f, 1f);
        Add<SpriteRenderer>(endTrigger);
        Add<EndsTriggers>(endTrigger, e =>
        {
            e.floors = 1; e.panelToShow = endPanel; e.csvFile = Data("MissionDialogue.csv", "FloorEnd"); e.cSVPlayer = csv;
            e.defaults = waiting; e.Success = done; e.nextfloor = ButtonAt("NextFloorButton", endPanel.transform).gameObject;
        });
        GameObject cannot = UI("CannotRelieve", canvas.transform, false);
        Add<EndCannot>(cannot);
        Add<EndsTrance>(endPanel, e =>
        {
            // The floor-end transition uses aitas[1], the ShirtAita, and goes on to the Boss
            // scene.
            e.floors = 1; e.CSVPanel = csvPanel; e.aita = aitas[1]; e.CannotRelieve = cannot;
            e.aitaInPanel = UI("AitaInPanel", endPanel.transform, false);
            e.aitaCanNotPanel = UI("AitaCanNotPanel", endPanel.transform, false);
            e.aitaOutPanel = UI("AitaOutPanel", endPanel.transform, false);
            e.csvFile = Data("MissionDialogue.csv", "FloorEndTalk"); e.cSVPlayer = csv; e.targetSceneName = "Boss";
            e.aitaImage = Add<Image>(UI("AitaImage", endPanel.transform));
            e.aitaSprite1 = Art("AitaHappy"); e.aitaSprite2 = Art("AitaSad");
            e.AitaInMenu = UI("AitaInMenu", endPanel.transform, false);
            e.AitaOutMenu = UI("AitaOutMenu", endPanel.transform, false);
        });
        UI("AitaAllerts", canvas.transform, false);

        // ---------- teleports, back panel, demo end, defence area ----------
        MakeAt("TeleportPoint", 3f, -3f);
        GameObject teleUI = UI("TeleUI", canvas.transform, false);
        Add<TeleportButtonManager>(teleUI, t =>
        {
            t.AitasObj = Make("TeleAitas", null, false);
            t.destinations = new[]
            {
                new TeleportButtonManager.TeleportDestination { sceneName = "Scene01", targetEmptyObjName = "TeleportPoint" },
                new TeleportButtonManager.TeleportDestination { sceneName = "Boss", targetEmptyObjName = "TeleportPoint" },
            };
            // 25 teleport buttons, TeleButton0 to TeleButton24, all under TeleUI.
            t.sceneObjects = new GameObject[25];
            for (int i = 0; i < 25; i++) t.sceneObjects[i] = ButtonAt("TeleButton" + i, teleUI.transform).gameObject;
        });
        Add<TeleUIShow>(Make("TeleUIShow"), t => { t.TeleUI = teleUI; t.aitaTele = UI("AitaTele", canvas.transform, false); });
        GameObject demoPanel = UI("DemoEndPanel", canvas.transform, false);
        // DemoEnds is made before DefenceArea because DefenceArea's lambda finds it by name.
        Add<DemoEndsTrans>(Make("DemoEnds"), d => d.Panel = demoPanel);
        // Back area at (−12, −12), carrying the scene name Scene01.
        Add<BackPanel>(Trigger("BackArea", -12f, -12f, 1f), b => { b.panelToShow = UI("BackPanelUI", canvas.transform, false); b.transScene = "Scene01"; });
        GameObject defencePanel = UI("DefencePanel", canvas.transform, false);
        // Defence trigger at (12, −12); its callback is named EndSet and is aimed at the DemoEnds
        // object.
        Add<DefenceArea>(Trigger("DefenceArea", 12f, -12f, 1f), d =>
        {
            d.optionPanel = defencePanel; d.countdownText = Label("DefenceCountdown", defencePanel.transform);
            d.callbackMethodName = "EndSet"; d.targetObject = GameObject.Find("DemoEnds");
        });
    }
}
