// The boss floor, the CG scenes and the gallery.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Boss: the player, the boss with its bullet prefab, move area, laser and slider, BossEnter and the CSV panel.
    public static void Boss()
    {
        // The same player as in Scene01 but with no canvas, starting at (0, −4), so its joystick
        // and health UI have no canvas parent.
        GameObject player = Player(null, 0f, -4f);

        GameObject panel = UI("CSVPanel", active: false);
        // This CSV player gets no file or floor here; BossEnter and BossController each bring
        // their own pair of dialogue files.
        CSVPlayer csv = Add<CSVPlayer>(panel, p =>
        {
            p.displayText = Label("CSVText", panel.transform);
            p.targetImage = Add<Image>(UI("CSVImage", panel.transform));
            p.numberSprites = Enumerable.Range(0, 8).Select(i => Art("Portrait" + i)).ToArray();
        });
        // Ten clips, Line0 to Line9, go into a new array, whereas Scene01 fills an existing one
        // with Voice clips.
        Add<CSVLineAudioHelper>(panel, h => h.audioClips = Enumerable.Range(0, 10).Select(i => Sound("Line" + i)).ToArray());

        GameObject bullet = EngineHost.Prefab("StraightBullet");
        Add<Rigidbody2D>(bullet);
        Add<CircleCollider2D>(bullet, c => { c.radius = 0.3f; c.isTrigger = true; });
        Add<StraightBullet>(bullet);

        GameObject area = MakeAt("MoveArea", 0f, 2f);
        // The move area is centred on the boss at (0, 2) and scaled to 8 × 6.
        area.transform.localScale = new Vector3(8f, 6f, 1f);
        Add<SpriteRenderer>(area);
        // The laser starts inactive at the player's start point, as a trigger of radius 1.5.
        GameObject laser = Trigger("Laser", 0f, -4f, 1.5f, active: false);
        Add<LazerDamage>(laser);

        GameObject boss = MakeAt("Boss", 0f, 2f, tag: "Enemy");
        // Health of 1e9 makes the boss all but unkillable by damage; EnemyMain copies maxHealth
        // into currentHealth in Awake, and during a scene build the engine holds Awake back until
        // the build ends, so a value set while building is the one copied.
        Add<EnemyMain>(boss, e => e.maxHealth = 1e9f);
        Add<Animator>(boss);
        Add<SpriteRenderer>(boss);
        Add<Rigidbody2D>(boss);
        Add<CircleCollider2D>(boss, c => c.radius = 1f);
        Add<BossController>(boss, b =>
        {
            b.player = player.transform;
            b.straightBulletPrefab = bullet;
            b.moveAreaSprite = area.transform;
            b.skill2TargetPosition = MakeAt("Skill2Target", 0f, 1f).transform;
            b.laserObject = laser;
            b.healthSlider = Add<Slider>(UI("BossHealth"));
            // Two ending dialogues, good then bad; BossController chooses which one plays.
            b.csvFile = new[] { Data("MissionDialogue.csv", "BossEndGood"), Data("MissionDialogue.csv", "BossEndBad") };
            b.cSVPlayer = csv;
            b.CSVPanel = panel;
        });

        Add<BossEnter>(Make("BossEnter"), b =>
        {
            // Two intros, alone and with aitas; both enter objects start inactive.
            b.csvFile = new[] { Data("MissionDialogue.csv", "BossIntroAlone"), Data("MissionDialogue.csv", "BossIntroWithAitas") };
            b.cSVPlayer = csv;
            b.CSVPanel = panel;
            b.EnterObjects = new[] { Make("EnterObject0", active: false), Make("EnterObject1", active: false) };
            b.destorytime = 1f;
        });
        // timed removal: a warning sign (AutoDestory) and a teleport effect (teleDestroy)
        Add<AutoDestory>(Make("BossWarning"), a => a.destorytime = 2f);
        Add<teleDestroy>(MakeAt("TeleEffect", 0f, -4f), t => t.times = 1f);
    }

    // CGgame / CGgallery: the reader with one story file per language, the eight CG animators and the panel.
    public static void CG(bool inGame)
    {
        // Each language gets eight entries that all point at the same story file, because
        // Enumerable.Repeat repeats one reference.
        TextAsset[] Story(int language) => Enumerable.Repeat(Data($"CGStory{language}.txt"), 8).ToArray();
        Add<CGCSVLineReader>(Make("CGReader"), r =>
        {
            r.ifInGame = inGame;
            r.textFile0 = Story(0);
            r.textFile1 = Story(1);
            r.textFile2 = Story(2);
            r.displayText = Label("CGText", null);
            // Eight CG animators, CG0 to CG7, each made inactive and stored as its GameObject.
            r.aniNumber = Enumerable.Range(0, 8).Select(i => Animated("CG" + i, active: false).gameObject).ToArray();
            r.PanelAni = Animated("CGPanel");
        });
    }

    // gallery: the 32 thumbnails, the five CG groups with their button rows and panel, the way back.
    public static void Gallery()
    {
        GameObject shows = UI("GalleryShows");
        // 32 thumbnails, CGThumb0 to CGThumb31, as children of GalleryShows.
        Set(Add<GalleryShows>(shows), "targetObjects", Enumerable.Range(0, 32).Select(i => UI("CGThumb" + i, shows.transform)).ToArray());

        GalleryMain main = Add<GalleryMain>(Make("GalleryMain"));
        Set(main, "groupObjects", Enumerable.Range(0, 5).Select(g => Animated("Group" + g, active: false).gameObject).ToArray());
        // Five rows of five buttons named Button{g}_{i}; for example, Button2_4 is the last button
        // of the third row.
        Set(main, "buttonGroupParents", Enumerable.Range(0, 5).Select(g =>
        {
            Transform row = UI("Buttons" + g).transform;
            for (int i = 0; i < 5; i++) ButtonAt($"Button{g}_{i}", row);
            return row;
        }).ToArray());
        main.PanelAni = Animated("GalleryPanel");

        // Leaving the gallery returns to the A-Starts scene.
        Add<BackTrigger>(Make("BackToMenu"), b => b.MainMenu = "A-Starts");
    }
}
