// The host's scenes: what each mode's scene file would hold, built in code. The objects, their
// child order as the scripts read it, the inspector values, plain boxes for the geometry and blank
// placeholder art. Prefabs are kept under an inactive holder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Program checks its first argument against these keys and calls the factory inside the
    /// registered scene build, so each load or reload runs the builder again and gets a new script
    /// to set fields on.
    /// </summary>
    public static readonly Dictionary<string, Func<MonoBehaviour>> byMode = new Dictionary<string, Func<MonoBehaviour>>
    {
        { "Player", () => Player() },
        { "Skate", () => Skate() },
        { "SkatePlayer", () => SkatePlayer() }
    };

    /// <summary>The jet above the water at y = 5.9, a drone and the airplane above it.</summary>
    public static Player Player()
    {
        // The canvas Transform from Managers is the parent of every label and screen below;
        // objects given a null parent sit at the scene root in world coordinates.
        Transform ui = Managers();
        // The children come out as Jet at 0, Flame at 1 and Bubbles at 2, so the Rider sprite that
        // Rider hangs under child 2 lands under Bubbles.
        GameObject jet = Rider(0, 8, "Jet", "Flame", "Bubbles");
        // Character is added after Rider returns, so it becomes child 3 and leaves the indices 0
        // to 2 that Rider set up unchanged.
        Obj("Character", jet.transform, 0, 0, typeof(SpriteRenderer));
        Player player = jet.AddComponent<Player>();
        player.debugData = Label("DebugData", ui);
        // Hidden labels start inactive, and Program's show lists only objects active in the
        // hierarchy, so Oops and the other hidden texts print only once something activates them.
        player.oops = Hidden(Label("Oops", ui, "Oops"));
        player.altitudeText = Label("Altitude", ui);
        player.maxAltitudeText = Label("MaxAltitude", ui);
        player.maxAltitudeRecordText = Label("MaxAltitudeRecord", ui);
        // Both lines sit at the scene root rather than under the canvas, so they live in world
        // space at the origin.
        player.recordLine = Obj("RecordLine", null, 0, 0, typeof(SpriteRenderer));
        player.currentLine = Obj("CurrentLine", null, 0, 0, typeof(SpriteRenderer));
        player.backflipText = Hidden(Label("BackflipText", ui));
        player.diveText = Hidden(Label("DiveText", ui));
        player.destructionText = Hidden(Label("DestructionText", ui));
        player.plusText = Hidden(Label("PlusText", ui));
        player.tutorial = Hidden(Label("Tutorial", ui, "Hold to spin"));
        player.currentSpeedText = Label("CurrentSpeed", ui, "1.0X");
        player.greatPlace = Label("GreatPlace", ui, "Great place to dive");
        player.howToPlay = Label("HowToPlay", ui, "Tap to play");
        // Program's press Restart finds this object by name and invokes its Button's onClick, so
        // the name must match the command text.
        player.restartButton = Obj("Restart", ui, 0, 0, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        // Each name=text entry becomes a label with that fixed text, and each bare name becomes a
        // blank label.
        player.gameEndedScreen = EndScreen("GameEnded", ui, "EndHeight", "EndRecord", "EndNewRecord=New record!");
        player.confetti = Hidden(Obj("Confetti", null, 0, 0, typeof(ParticleSystem)));
        // These three are solid colliders with no sprite: DEEP_BOUNDS spans x -200 to 200 with its
        // top at y = -15, the Drone box is 2 by 1 at (15, 15), and the airplane box is 6 by 2 at
        // (0, 20).
        Box("DEEP_BOUNDS", null, 0, -16, 400, 2);
        Box("Drone", null, 15, 15, 2, 1);
        Box("airplane", null, 0, 20, 6, 2);
        return player;
    }

    /// <summary>The rider on a halfpipe whose floor and feet, LeftBottom and RightBottom, top out at y = 2.</summary>
    public static Skate Skate()
    {
        Transform ui = Managers();
        // The start sits over LeftBottom: the bottom of the 0.5 box, at 3.15 - 0.25 = 2.9, is 0.9
        // above that foot's top at 2.
        GameObject rider = Rider(-2.86f, 3.15f, "Shadow", "Board", "Body");
        Skate skate = rider.AddComponent<Skate>();
        skate.landSprite = Art("RiderLand");
        skate.airSprite = Art("RiderAir");
        // These fields take the Text component, so the GameObject that Label returns is unwrapped;
        // fields assigned without GetComponent take the GameObject itself.
        skate.currentScoreText = Label("Score", ui, "0").GetComponent<Text>();
        skate.currentScoreTextRecord = Label("ScoreRecord", ui, "0").GetComponent<Text>();
        // Titles with fixed text alternate with blank value labels, in the child order listed.
        skate.gameEndedScreen = EndScreen("GameEnded", ui, "EndTitle=Score", "EndScore", "EndRecord", "EndNewRecord=New record!",
            "EndHeightLabel=Height", "EndHeight", "EndSpeedLabel=Speed", "EndSpeed", "EndTricks");
        skate.confetti = Hidden(Obj("Confetti", null, 0, 0, typeof(ParticleSystem)));
        skate.tapToStart = Label("TapToStart", ui, "Tap to start").GetComponent<Text>();
        skate.altitudeText = Label("Altitude", ui);
        skate.maxAltitudeText = Label("MaxAltitude", ui);
        skate.maxAltitudeRecordText = Label("MaxAltitudeRecord", ui);
        skate.recordLine = Obj("RecordLine", null, 0, 0, typeof(SpriteRenderer));
        skate.currentLine = Obj("CurrentLine", null, 0, 0, typeof(SpriteRenderer));
        skate.currentSpeedText = Label("CurrentSpeed", ui, "1.0X");
        skate.trickText = Hidden(Label("TrickText", ui));
        skate.trickComboText = Label("TrickCombo", ui);
        skate.comboPointsText = Label("ComboPoints", ui);
        // The trick text is a world-space TextMesh, not a canvas Text; Program's show still prints
        // it, because it reads TextMesh as well as Text.
        skate.trickTextMesh = TrickTextMesh();
        // This is the Animator that Rider put on the Player object itself, not on a child.
        skate.animator = rider.GetComponent<Animator>();
        skate.perfectLandingParticles = Hidden(Obj("PerfectLandingParticles", null, 0, 0, typeof(ParticleSystem)));
        // Nests Special, SpecialFrame and SpecialBar under the canvas, three levels deep, with the
        // filled Image at the bottom; its fill starts at 0.
        GameObject specialFrame = Obj("SpecialFrame", Obj("Special", ui, 0, 0, typeof(RectTransform)).transform, 0, 0, typeof(RectTransform));
        skate.specialBar = Obj("SpecialBar", specialFrame.transform, 0, 0, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        skate.specialBar.fillAmount = 0;
        Tutorial(ui);
        // The three boxes share y = 0 and height 4, so every top is at 2, and they abut exactly:
        // LeftBottom covers x -3.36 to -2.36, Floor -2.36 to 2.36 and RightBottom 2.36 to 3.36.
        Box("LeftBottom", null, -2.86f, 0, 1, 4);
        Box("Floor", null, 0, 0, 4.72f, 4);
        Box("RightBottom", null, 2.86f, 0, 1, 4);
        return skate;
    }

    /// <summary>
    /// The runner, the course parts (ground top at y = 1.25, rails around y = 3), the goal part
    /// and one tutorial level.
    /// </summary>
    public static SkatePlayer SkatePlayer()
    {
        Transform ui = Managers();
        // The runner starts at x = -10 with the bottom of its 0.5 box at 2.5 - 0.25 = 2.25, one
        // unit above the ground top at 1.25.
        GameObject runner = Rider(-10, 2.5f, "Shadow", "Board", "Body");
        runner.GetComponent<Rigidbody2D>().mass = 50;
        SkatePlayer player = runner.AddComponent<SkatePlayer>();
        // The win and lost screens are built the same way, so their labels sit at the same child
        // positions under different names.
        player.gameEndedWin = EndScreen("GameEndedWin", ui, "WinLevel", "WinGoal", "WinScoreLabel=Score", "WinScore",
            "WinRecordLabel=Record", "WinRecord", "WinNewRecord=New record!", "WinTricks");
        player.gameEndedLost = EndScreen("GameEndedLost", ui, "LostLevel", "LostGoal", "LostScoreLabel=Score", "LostScore",
            "LostRecordLabel=Record", "LostRecord", "LostNewRecord=New record!", "LostTricks");
        player.confetti = Hidden(Obj("Confetti", null, 0, 0, typeof(ParticleSystem)));
        player.animator = runner.GetComponent<Animator>();
        player.trickTextMesh = TrickTextMesh();
        player.trickComboText = Label("TrickCombo", ui);
        player.comboPointsText = Label("ComboPoints", ui);
        player.gameStart = Label("GameStart", ui, "Tap to start");
        // StartGoal is a child of the GameStart label, so deactivating GameStart hides it too.
        player.startGoal = Label("StartGoal", player.gameStart.transform).GetComponent<Text>();
        player.grindParticles = Hidden(Obj("GrindParticles", null, 0, 0, typeof(ParticleSystem))).GetComponent<ParticleSystem>();
        // Background at y = 5 and Buildings at y = 3 are root sprites; listed in that order,
        // ParalaxScrolling moves Background at speed times 1 and Buildings at speed times 2, which
        // at the default 0.5 gives 0.5 and 1 unit per second once Play runs.
        player.background = Obj("Background", null, 0, 5, typeof(SpriteRenderer));
        player.buildings = Obj("Buildings", null, 0, 3, typeof(SpriteRenderer));
        player.paralax = Obj("Paralax", null, 0, 0, typeof(ParalaxScrolling)).GetComponent<ParalaxScrolling>();
        player.paralax.layers = new List<Transform> { player.background.transform, player.buildings.transform };
        player.loading = Hidden(Label("Loading", ui, "Loading"));
        // GameplayUI groups the score, level, goal and progress objects below, so switching it off
        // hides all of them at once.
        player.gameplayUI = Obj("GameplayUI", ui, 0, 0, typeof(RectTransform));
        Transform gameplay = player.gameplayUI.transform;
        player.currentScoreText = Label("Score", gameplay, "0").GetComponent<Text>();
        player.currentScoreTextRecord = Label("ScoreRecord", gameplay, "0").GetComponent<Text>();
        player.levelTextCorner = Label("LevelCorner", gameplay).GetComponent<Text>();
        player.levelGoalText = Label("LevelGoal", gameplay).GetComponent<Text>();
        player.progressionBar = Obj("ProgressionBar", gameplay, 0, 0, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        Obj("Cursor", player.progressionBar.transform, 28, 0, typeof(RectTransform));
        Hidden(Label("LevelCleared", gameplay, "Level XX Cleared"));
        Hidden(Label("LevelFailed", gameplay, "Level XX Failed"));
        player.levelText = Label("Level", ui).GetComponent<Text>();
        // Each name is Rider plus the word, so the list holds RiderBottom at index 0 through
        // RiderGrind at index 5, in this order.
        player.sprites = new[] { "Bottom", "Ready", "Jump", "Manual", "Trick", "Grind" }.Select(n => Art("Rider" + n)).ToList();
        // The background art is 40 by 20 units, not the 1 by 1 default of Art.
        player.backgroundSprites = new[] { "City", "Park", "Beach", "Night" }.Select(n => Art(n, 40, 20)).ToList();
        player.levels = new List<int> { 9, 7, 11 };
        player.levelGoals = new List<int> { 50, 100, 150, 200 };

        // Everything under this inactive holder is inactive in the hierarchy, so the parts and the
        // tutorial level below never appear in show output.
        Transform prefabs = Hidden(Obj("Prefabs", null, 0, 0)).transform;
        // Each trigger Box is made at the root and then moved under its part; the holder and the
        // parts sit at the origin, so its local y equals the value given. Once a part stands at y
        // = 7.2, the Rail at -4.2 centres at 3.0 and spans 2.4 to 3.6.
        player.parts = new List<GameObject>
        {
            Part(prefabs, "Flat", 12, 12),
            Part(prefabs, "RailPart", 12, 12, Box("Rail", null, 0, -4.2f, 8, 1.2f, true)),
            Part(prefabs, "BoostPart", 12, 12, Box("Boost", null, 0, -5.7f, 2, 2, true)),
            Part(prefabs, "SpikePart", 12, 12, Box("Spike", null, 2, -5.7f, 1, 2, true)),
            Part(prefabs, "GapPart", 12, 5)
        };
        // There is one entry per part, paired by index with the list above: Flat, RailPart and
        // BoostPart take 1, and SpikePart and GapPart take 2.
        player.partsMinLevel = new List<int> { 1, 1, 1, 2, 2 };
        // The goal part is kept out of parts; its Goal trigger is 12 tall at local x = 4.
        player.goalPart = Part(prefabs, "GoalPart", 12, 12, Box("Goal", null, 4, -5.7f, 1, 12, true));
        GameObject tutorialLevel = Obj("TutorialLevel1", prefabs, 0, 0);
        // Part puts the ground at local x = 0; moving it to 20 makes the 60-wide art and ground
        // span x -10 to 50 of the tutorial level.
        Part(tutorialLevel.transform, "Ground", 60, 60).transform.localPosition = new Vector3(20, 0, 0);
        // The hint triggers and the rail are children of the level, not of Ground, so their x
        // values count from the level's origin: the rail covers 31.5 to 41.5, just after
        // GrindTutorial at 31, and Goal at 45 lies inside the ground's end at 50.
        Box("SwipeTutorial", tutorialLevel.transform, 2, -5.7f, 1, 2, true);
        Box("ManualTutorial", tutorialLevel.transform, 13, -5.7f, 1, 2, true);
        Box("GrindTutorial", tutorialLevel.transform, 31, -4.2f, 1, 1.2f, true);
        Box("Rail", tutorialLevel.transform, 36.5f, -4.2f, 10, 1.2f, true);
        Box("Goal", tutorialLevel.transform, 45, -5.7f, 1, 12, true);
        player.tutorial = new List<GameObject> { tutorialLevel };
        Tutorial(ui);
        return player;
    }

    /// <summary>The sound, trick and swipe managers, and the canvas that the UI hangs from.</summary>
    private static Transform Managers()
    {
        Obj("SoundMananger", null, 0, 0, typeof(SoundMananger));
        Obj("TrickManager", null, 0, 0, typeof(TrickManager));
        Obj("SwipeManager", null, 0, 0, typeof(SwipeManager));
        // The three managers are separate root objects; only the canvas Transform comes back, for
        // callers to parent UI under.
        return Obj("Canvas", null, 0, 0, typeof(RectTransform)).transform;
    }

    /// <summary>
    /// The object named "Player" with its body, box and animator: children 0 and 1 as named, and
    /// child 2's child 0 the rider sprite with its own body, not simulated until it falls.
    /// </summary>
    private static GameObject Rider(float x, float y, params string[] children)
    {
        // Every mode names this object Player, and Program's show looks it up by that name with
        // GameObject.Find to print its position.
        GameObject rider = Obj("Player", null, x, y, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator));
        // With a 0.5 by 0.5 collider, the body's bottom is 0.25 below its y.
        rider.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        // Children are added in argument order; GetChild(2) below needs at least three of them,
        // and each caller here passes exactly three.
        foreach (string child in children)
        {
            Obj(child, rider.transform, 0, 0, typeof(SpriteRenderer));
        }

        GameObject sprite = Obj("Rider", rider.transform.GetChild(2), 0, 0, typeof(SpriteRenderer), typeof(Rigidbody2D));
        sprite.GetComponent<SpriteRenderer>().sprite = Art("RiderNormal");
        sprite.GetComponent<Rigidbody2D>().simulated = false;
        return rider;
    }

    /// <summary>The first hint's hand is child 0, the third and fourth hints' child 1, the special hint's child 2.</summary>
    private static void Tutorial(Transform ui)
    {
        // The Tutorial script sits at the root, while its hints hang under the canvas and Fade is
        // a hidden world sprite.
        Tutorial tutorial = Obj("Tutorial", null, 0, 0, typeof(Tutorial)).GetComponent<Tutorial>();
        tutorial.firstJump = Hint("FirstJump", ui, 0, "Tap just before landing");
        tutorial.secondJump = Hint("SecondJump", ui, 0, "Tap again before landing");
        tutorial.thirdJump = Hint("ThirdJump", ui, 1, "Swipe in the air");
        tutorial.forthJump = Hint("FourthJump", ui, 1, "Swipe another way");
        tutorial.specialJump = Hint("SpecialJump", ui, 2, "Drag out and back");
        tutorial.fade = Hidden(Obj("Fade", null, 0, 0, typeof(SpriteRenderer)));
    }

    /// <summary>
    /// Arrows are added before the hand, so the hand lands at index handIndex: ThirdJump with 1
    /// gets ThirdJumpArrow0 at 0, ThirdJumpHand at 1 and ThirdJumpText at 2; with 0, the hand is
    /// child 0 and the text child 1.
    /// </summary>
    private static GameObject Hint(string name, Transform ui, int handIndex, string text)
    {
        GameObject hint = Hidden(Obj(name, ui, 0, 0, typeof(RectTransform)));
        for (int i = 0; i < handIndex; i++)
        {
            Obj(name + "Arrow" + i, hint.transform, 0, 0, typeof(RectTransform), typeof(Image));
        }

        Obj(name + "Hand", hint.transform, 0, 0, typeof(RectTransform), typeof(Image));
        Label(name + "Text", hint.transform, text);
        return hint;
    }

    /// <summary>
    /// Hidden; child 0 is the Image that fades in, then the Texts in the order given, each "name"
    /// or "name=its fixed text".
    /// </summary>
    private static GameObject EndScreen(string name, Transform ui, params string[] texts)
    {
        GameObject screen = Hidden(Obj(name, ui, 0, 0, typeof(RectTransform)));
        Obj(name + "Fade", screen.transform, 0, 0, typeof(RectTransform), typeof(Image));
        // A name without = gets blank text; with one, the part after = becomes the label's text.
        foreach (string[] text in texts.Select(t => t.Split('=')))
        {
            Label(text[0], screen.transform, text.Length > 1 ? text[1] : "");
        }

        return screen;
    }

    private static TextMesh TrickTextMesh()
    {
        // Builds a root TextMesh, with the MeshRenderer it draws through, at the world origin.
        return Obj("TrickTextMesh", null, 0, 0, typeof(TextMesh), typeof(MeshRenderer)).GetComponent<TextMesh>();
    }

    /// <summary>
    /// A course part placed at y = 7.2: its art as wide as the part, and a ground box 6.45 below,
    /// from the part's left end, topping out at y = 1.25.
    /// </summary>
    private static GameObject Part(Transform holder, string name, float width, float groundWidth, params GameObject[] triggers)
    {
        // The part's own SpriteRenderer and BoxCollider2D carry its art and ground; the triggers
        // come in already built.
        GameObject part = Obj(name, holder, 0, 0, typeof(SpriteRenderer), typeof(BoxCollider2D));
        part.GetComponent<SpriteRenderer>().sprite = Art(name, width, 1);
        BoxCollider2D ground = part.GetComponent<BoxCollider2D>();
        ground.size = new Vector2(groundWidth, 1);
        // The offset shifts a narrower ground to the part's left end: GapPart, 12 wide with ground
        // 5, gets offset x (5 - 12) / 2 = -3.5, so its ground covers -6 to -1 and the right 7
        // units are open; equal widths give offset 0.
        ground.offset = new Vector2((groundWidth - width) / 2, -6.45f);
        foreach (GameObject trigger in triggers)
        {
            // Box placed the trigger at the root; since the part sits at the origin of a holder at
            // the origin, the trigger's position reads the same before and after this reparenting.
            trigger.transform.parent = part.transform;
        }

        return part;
    }

    private static GameObject Box(string name, Transform parent, float x, float y, float width, float height, bool trigger = false)
    {
        GameObject box = Obj(name, parent, x, y, typeof(BoxCollider2D));
        box.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
        // The default false makes a solid collider; the course triggers pass true.
        box.GetComponent<BoxCollider2D>().isTrigger = trigger;
        return box;
    }

    private static GameObject Label(string name, Transform parent, string text = "")
    {
        GameObject label = Obj(name, parent, 0, 0, typeof(RectTransform), typeof(Text));
        label.GetComponent<Text>().text = text;
        return label;
    }

    private static GameObject Obj(string name, Transform parent, float x, float y, params Type[] components)
    {
        var obj = new GameObject(name, components);
        // The parent is set before the position, so x and y are local to the parent, or world
        // coordinates when the parent is null.
        obj.transform.parent = parent;
        obj.transform.localPosition = new Vector3(x, y, 0);
        return obj;
    }

    private static GameObject Hidden(GameObject obj)
    {
        // Returns the same object, so the call can wrap a builder inline.
        obj.SetActive(false);
        return obj;
    }

    private static Sprite Art(string name, float width = 1, float height = 1)
    {
        // Builds a blank sprite of the given size in units, 1 by 1 unless set.
        return new Sprite(name, new Vector2(width, height));
    }
}
