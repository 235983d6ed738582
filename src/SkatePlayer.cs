/*
 * Runs one attempt at a side-scrolling skate level. Start reads saved progress from PlayerPrefs,
 * builds either a tutorial piece or a seeded course of parts laid end to end, and sets up the UI.
 * After the first tap, Update pushes the body right every frame and turns hold and release into
 * grinds, manuals and jumps. Swipes from SwipeManager become tricks through MakeTrick, which adds
 * to the open combo and sets trickDelay. Landing with the combo done banks it in endCombo; landing
 * mid-trick, spikes or falling below y 0 go to die, and the Goal trigger goes to levelClear. Only
 * showEndGameScreen sets gameEnded, which stops Update and swipes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SkatePlayer : MonoBehaviour
{
    /// <summary>
    /// Set by contact with "Ground" colliders (enter and stay) and cleared when that contact ends.
    /// </summary>
    private bool isGrounded;
    private Rigidbody2D rb;
    /// <summary>
    /// Jumps left before the next ground contact; refilled to maxJumps on landing and on every
    /// grind frame.
    /// </summary>
    private int numJumps;
    /// <summary>
    /// Set in showEndGameScreen to either gameEndedWin or gameEndedLost.
    /// </summary>
    private GameObject gameEndedScreen;
    public GameObject gameEndedWin;
    public GameObject gameEndedLost;
    public GameObject confetti;
    public float maxSpeed = 4.0f;
    public float jumpForce = 200f;
    public int maxJumps = 2;
    private GameObject character;
    public Animator animator;
    /// <summary>
    /// Trick name to count for the open combo only, with counts stored as boxed ints; endCombo
    /// replaces it with an empty map.
    /// </summary>
    Dictionary<string, object> tricksCount = new Dictionary<string, object>();
    public TextMesh trickTextMesh;
    public GameObject trickComboText;
    public GameObject comboPointsText;
    /// <summary>
    /// Start captures both default positions so showTrickFeedback2 can move the texts back after
    /// OnComboEnded flies them to the score.
    /// </summary>
    private Vector2 trickComboTextDefaultPos;
    private Vector2 comboPointsTextDefaultPos;
    /// <summary>
    /// Counts for the whole run, never cleared here; used for the end-screen trick list and the
    /// analytics event.
    /// </summary>
    Dictionary<string, object> allTricks = new Dictionary<string, object>();
    /// <summary>
    /// Combo text rebuilt from tricksCount on every counted trick, such as "Ollie + Kickflip x 2".
    /// </summary>
    string trickCombo = string.Empty;
    public Text currentScoreText;
    public Text currentScoreTextRecord;
    public GameObject gameStart;
    public Text startGoal;
    /// <summary>
    /// isSpecialReady compares this with specialTime; DoSpecial resets it to 0.
    /// </summary>
    private int specialPoints;
    public float specialTime = 3600.0f;
    public ParalaxScrolling paralax;
    public ParticleSystem grindParticles;
    /// <summary>
    /// Running x where the next part is placed. Once building is done it holds the course end,
    /// which Update uses as the progress-bar length.
    /// </summary>
    float posXOffset = -10;
    /// <summary>
    /// Any value other than -1 makes getRandomPart return that part index every time.
    /// </summary>
    [SerializeField] public int testTrack = -1;
	public List<GameObject> parts = new List<GameObject>();
	/// <summary>
	/// Parallel to parts by index: part i can only be drawn when currentLevel &gt;=
	/// partsMinLevel[i].
	/// </summary>
	public List<int> partsMinLevel = new List<int>();
	public List<Sprite> sprites = new List<Sprite>();
    /// <summary>
    /// Random seed for each level, indexed by currentLevel - 1; createCourse uses the level number
    /// itself past the end of the list.
    /// </summary>
    public List<int> levels = new List<int>();
    public List<int> levelGoals = new List<int>();
    public bool resetSaveData;
    public int SEED;
    public List<Sprite> backgroundSprites = new List<Sprite>();
    private int currentTutorialLevel; 
    public int currentLevel;
    public Text levelText;
    public Text levelTextCorner;
    public Text levelGoalText;
    public Image progressionBar;
    public GameObject background;
    public GameObject buildings;
    public GameObject loading;
    bool firstGrindFrame = true;
    bool firstManualFrame = true;
    public GameObject gameplayUI;
    /// <summary>
    /// Update calls left in the running trick, counted down once per Update. While it is positive,
    /// new tricks are refused, and grinding or landing kills the player.
    /// </summary>
    int trickDelay = 0;
    /// <summary>
    /// Sum of the points of every trick in the open combo, held tricks included once per frame. It
    /// is banked as trickComboPoints * multiplier.
    /// </summary>
    float trickComboPoints = 0.0f;
    /// <summary>
    /// Number of tricks in the open combo; 0 means no combo is open, which is what allows a manual
    /// to start.
    /// </summary>
    int multiplier = 0;
    bool canGrind = false;
    bool isGrinding;
    bool gameEnded;
    /// <summary>
    /// Banked score. temporaryScore holds pending trick points that UpdateScore shows multiplied
    /// but does not bank.
    /// </summary>
    float currentScore = 0;
    float scoreRecord = 0;
    float lastPartW;
    /// <summary>
    /// Horizontal speed factor. Each Boost trigger stay adds 0.06, capped at maxBoostSpeed, and
    /// Update takes away 0.01 per frame down to 1.
    /// </summary>
    float boost = 1.0f;
    bool isDoingManual = false;
    bool madeNewHighscore = false;
    bool started = false;
    /// <summary>
    /// Set to 120 when the landing tutorial opens and reduced once per manual frame; releasing
    /// while it is still positive reopens a tutorial instead of jumping.
    /// </summary>
    int manualTutoHoldingFrames;
    /// <summary>
    /// Press position for checkSpecialInput; the four flags record which 100-pixel thresholds the
    /// current drag has crossed.
    /// </summary>
    Vector2 startPos;
    bool traveledRight;
    bool traveledLeft;
    bool traveledUp;
    bool traveledDown;
    //TUTORIAL
    public List<GameObject> tutorial = new List<GameObject>();
    /// <summary>
    /// Looping sounds are kept in fields so that grind, landing and end of run can stop them.
    /// </summary>
    Sound grindLoopSound = null;
    Sound groundLoopSound = null;
    Sound rolamentoSound = null;
    public GameObject goalPart;
    float temporaryScore;
    bool needToShowManualTutorial;
    bool needToShowGrindTutorial;
    int grindTutoHoldingFrames;
    bool forceLanding = false;
    bool isTutorial = true;
    public float maxBoostSpeed = 1.8f;
    /// <summary>
    /// Order matters: the save reset must run before any PlayerPrefs read, and currentLevel must be
    /// known before the course, background and goal texts are built.
    /// </summary>
    void Start()
    {
        loading.SetActive(true);
        if (resetSaveData)
        {
            PlayerPrefs.DeleteAll();
        }

        currentTutorialLevel = PlayerPrefs.GetInt("currentTutorialLevel", 1);
        currentLevel = PlayerPrefs.GetInt("currentLevel", 1);
        // With three tutorial prefabs, saved tutorial levels 1 to 3 build tutorials, and once
        // levelClear saves 4 the normal course is built.
        isTutorial = currentTutorialLevel <= tutorial.Count;

        if (isTutorial)
        {
            createTutorial();
        }
        else
        {
            createCourse();
        }

        // Backgrounds cycle with the level: with 5 sprites, level 7 gives (7 - 1) % 5 = 1. Indices
        // 3 and up also hide the buildings layer.
        var backgroundIndex = (currentLevel - 1) % (backgroundSprites.Count);
        background.GetComponent<SpriteRenderer>().sprite = backgroundSprites[backgroundIndex];
        if (backgroundIndex >= 3)
        {
            buildings.SetActive(false);
        }

        levelGoalText.text = "Goal: " + getCurrentLevelGoal();
        startGoal.text = "Goal: Score " + getCurrentLevelGoal();

        if (isTutorial)
        {
            levelGoalText.gameObject.SetActive(false);
            startGoal.gameObject.SetActive(false);
            currentScoreTextRecord.gameObject.SetActive(false);
        }

        levelText.text = "Level " + getCurrentLevel();
        levelTextCorner.text = levelText.text;
        gameplayUI.SetActive(false);
        rb = GetComponent<Rigidbody2D>();
        numJumps = maxJumps;
        // Child 1 is the board moved by the flip and lean tweens; child 2 holds the character,
        // whose first child carries the sprite and a Rigidbody2D used by fallFromSkate.
        character = this.transform.GetChild(2).GetChild(0).gameObject;
        trickComboTextDefaultPos = trickComboText.transform.position;
        comboPointsTextDefaultPos = comboPointsText.transform.position;
        trickTextMesh.gameObject.SetActive(false);
        scoreRecord = PlayerPrefs.GetFloat("scoreRecord", 0);
        currentScoreTextRecord.text = "" + (int)scoreRecord;

        // Subscribed once here and removed in both levelClear and showEndGameScreen, so swipes
        // stop reaching this object when the run ends.
        SwipeManager.OnSwipeDetected += OnSwipeDetected;
        loading.SetActive(false);
    }

    /// <summary>
    /// Places the tutorial prefab at x -10 and moves posXOffset right by the summed renderer widths
    /// of its direct children; the final 5 is taken off the length the progress bar divides by.
    /// </summary>
    private void createTutorial()
    {
        var part = Instantiate(tutorial[currentTutorialLevel - 1], new Vector2(-10, 7.2f), new Quaternion());
        for (var i = 0; i < part.transform.childCount; i++)
        {
            var renderer = part.transform.GetChild(i).gameObject.GetComponent<Renderer>();
            if (renderer != null)
            {
                this.posXOffset += renderer.bounds.size.x;
            }
        }

        posXOffset -= 5;
    }

    /// <summary>
    /// Takes the goal from levelGoals while currentLevel is within the list's count. Past that the
    /// goal grows linearly, so level 12 needs 800 * 12 = 9600.
    /// </summary>
    private int getCurrentLevelGoal()
    {
        if (currentLevel <= levelGoals.Count)
        {
            return levelGoals[currentLevel - 1];
        }

        return 800 * currentLevel;
    }


    /// <summary>
    /// Swipes are ignored before the first tap and after the run ends. Tutorial is notified before
    /// the checks below, so even a swipe that is dropped counts as a swipe.
    /// </summary>
    private void OnSwipeDetected(Swipe direction, Vector2 swipeVelocity)
    {
        if (gameEnded || !started)
        {
            return;
        }
        
        Tutorial.instance.notifySwipe();
        if (direction == Swipe.Right)
        {
            Tutorial.instance.notifySwipedRight();
        }

        // When the held drag already crossed the threshold the opposite way and a special is
        // ready, the swipe is dropped. The release is then left to checkSpecialInput's DoSpecial;
        // dragging right past 100 px and swiping back left does this.
        if (direction == Swipe.Left && traveledRight && isSpecialReady())
        {
            return;
        }
        if (direction == Swipe.Right && traveledLeft && isSpecialReady())
        {
            return;
        }
        if (direction == Swipe.Up && traveledDown && isSpecialReady())
        {
            return;
        }
        if (direction == Swipe.Down && traveledUp && isSpecialReady())
        {
            return;
        }
        var trick = TrickManager.instance.getTrick(direction);
        if (trick != null)
        {
            MakeTrick(trick);
        }
    }

    /// <summary>
    /// PlayerSprite values are used directly as indices into sprites; the pose is frozen once the
    /// run has ended.
    /// </summary>
    private void changePlayerSprite(PlayerSprite sprite)
    {
        if (!gameEnded)
        {
            this.transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = this.sprites[(int)sprite];
        }
    }

    /// <summary>
    /// Counts the trick in both the combo map and the run map, then rebuilds the combo text from
    /// the combo map alone.
    /// </summary>
    private void CountTricks(string trickName)
    {
        addTrickonMap(trickName, tricksCount);
        addTrickonMap(trickName, allTricks);
        trickCombo = fillStringWithTricks(string.Empty, tricksCount);
    }

    /// <summary>
    /// Values are boxed, so the old count is unboxed as int before adding 1; a new name starts at
    /// 1.
    /// </summary>
    private void addTrickonMap(string trickName, Dictionary<string, object> tricksMap)
    {
        if (!tricksMap.ContainsKey(trickName))
        {
            tricksMap.Add(trickName, 1);
        }
        else
        {
            tricksMap[trickName] = (int)tricksMap[trickName] + 1;
        }
    }

    private void removeTrickonMap(string trickName, Dictionary<string, int> tricksMap)
    {
        if (tricksMap.ContainsKey(trickName))
        {
            tricksMap.Remove(trickName);
        }
        else
        {
            tricksMap[trickName] -= 1;
        }
    }

    /// <summary>
    /// Held tricks (Grind, Manual) call this every frame with incrementMultiplier false. They get
    /// no woosh and no count here, because their callers count them on the first frame only, and
    /// they do not reset the pose.
    /// </summary>
    void MakeTrick(Trick t, bool incrementMultiplier = true)
    {
        // A trick already running blocks the new one completely: no text, no points and no
        // animation.
        if (trickDelay > 0)
        {
            return;
        }

        if (incrementMultiplier)
        {
            SoundMananger.instance.Play("Woosh");
        }

        var trickPoints = t.points;
        var trickName = t.name;
        if (incrementMultiplier)
        {
            CountTricks(trickName);
            unLeanSkate();
            this.transform.rotation = new Quaternion();
        }

        // Animations are picked by exact trick name; a name with no match still gets its text,
        // points and trickDelay.
        if (t.name == "Backflip")
        {
            doBackflipAnimation(t, 360);
        }

        if (t.name == "Frontflip")
        {
            doBackflipAnimation(t, -360);
        }

        if (t.name == "Impossible")
        {
            doSkateFlipRotation(t, 360);
        }

        if (t.name == "Pop Shove-it")
        {
            doSkateFlipRotation(t, -360);
        }

        if (t.name is "Kickflip" or "Double Kickflip" or "Triple Kickflip")
        {
            doAnimation(t.delay, "isKickflip");
        }

        if (t.name is "Hellflip")
        {
            doAnimation(t.delay, "isHellflip");
        }

        if (t.name is "Fs Pop Shove-it")
        {
            doSkateFlipRotation(t, 360);
        }

        if (t.name is "360 Varial Flip")
        {
            doVarialFlip(t, 360);
        }

        if (t.name == "Double Backflip")
        {
            doBackflipAnimation(t, 720);
        }

        if (t.name is "1080 Pop Shove-it")
        {
            doSkateFlipRotation(t, -1080);
        }

        if (t.name is "720 Varial Flip")
        {
            doVarialFlip(t, 720);
        }

        if (t.name == "Where's my board")
        {
            // The board tweens 15 units right over half the delay, then jumps to world x -15 and
            // tweens back to its saved x over the other half.
            var lastX = transform.GetChild(1).transform.position.x;
            doAnimation(t.delay, "isKickflip");
            transform.GetChild(1).DOMoveX(15, t.delay / 2).SetRelative().OnComplete(() =>
            {
                this.transform.GetChild(1).transform.position =
                    new Vector2(-15, this.transform.GetChild(1).transform.position.y);
                this.transform.GetChild(1).DOMoveX(lastX, t.delay / 2);
            });
        }

        if (t.name == "Forgot my board")
        {
            // The character sprite spins 360 in the first half of the delay and the board spins
            // 360 in the second half.
            transform.GetChild(2).GetChild(0).DOLocalRotate(new Vector3(0, 0, 360), t.delay / 2).SetRelative();
            transform.GetChild(1).DORotate(new Vector3(0, 0, 360), t.delay / 2).SetRelative().SetDelay(t.delay / 2);
        }

        if (t.name is "Handstand Flip")
        {
            // The character holder turns 180 in 1 s, plays the kickflip animation, then turns the
            // other 180 after a 1 s wait, ending upright.
            transform.GetChild(2).DOLocalRotate(new Vector3(0, 0, 180), 1f)
                .SetRelative().SetEase(Ease.Linear).OnComplete(() =>
                {
                    doAnimation(t.delay / 3, "isKickflip");
                    transform.GetChild(2).DOLocalRotate(new Vector3(0, 0, 180), 0.5f).SetRelative().SetDelay(1f);
                });
        }


        // Delay in seconds becomes a frame count: 0.5 s gives 30 Update calls during which
        // trickDelay stays positive.
        trickDelay = (int)(t.delay * 60);
        showTrickText(t, trickPoints, incrementMultiplier);
        // Counted tricks with a delay add their points only when the delay ends. Held tricks add
        // theirs at once on every frame, so temporaryScore grows for as long as the hold lasts.
        if (incrementMultiplier && t.delay > 0)
        {
            DOVirtual.DelayedCall(t.delay, () =>
            {
                SoundMananger.instance.Play("TrickCompleted");
                unLeanSkate();
                temporaryScore += trickPoints;
            });
        }
        else
        {
            temporaryScore += trickPoints;
        }
    }

    /// <summary>
    /// Killing the text's transform and material tweens first lets a new trick restart the display
    /// cleanly over one that is still animating.
    /// </summary>
    void showTrickText(Trick t, float trickPoints, bool incrementMultiplier = true)
    {
        trickTextMesh.gameObject.SetActive(true);
        trickTextMesh.text = t.name;
        trickTextMesh.transform.DOKill();
        trickTextMesh.GetComponent<MeshRenderer>().material.DOKill();
        trickComboPoints += trickPoints;
        if (incrementMultiplier)
        {
            multiplier++;
        }

        if (multiplier > 1)
        {
            // For example, 120 points over 3 tricks shows "120 x 3"; a single trick shows only the
            // points.
            comboPointsText.GetComponent<Text>().text = (int)trickComboPoints + " x " + multiplier;
        }
        else
        {
            comboPointsText.GetComponent<Text>().text = "" + (int)trickComboPoints;
        }

        // The 0.01 s fade mainly serves to run the setup below once the material is opaque.
        trickTextMesh.GetComponent<MeshRenderer>().material.DOFade(1f, 0.01f).OnComplete(() =>
        {
            trickTextMesh.transform.localScale = new Vector2(0.08f, 0.08f);
            // The text starts red and blends to green; held tricks start green.
            trickTextMesh.GetComponent<MeshRenderer>().material.color = new Color(1, 0, 0, 1);
            if (!incrementMultiplier)
            {
                trickTextMesh.GetComponent<MeshRenderer>().material.color = new Color(0, 1, 0, 1);
            }

            // With a 1 s delay the blend starts after 0.4 s and lasts 0.5 s. Tricks shorter than
            // 0.2 s start blending at once.
            var fadeOutDelay = 0.5f;
            if (t.delay < 0.2f)
            {
                fadeOutDelay = 0.1f;
            }

            trickTextMesh.GetComponent<MeshRenderer>().material.DOBlendableColor(new Color(0, 1, 0, 1), t.delay - fadeOutDelay)
                .SetEase(Ease.Linear).SetDelay(fadeOutDelay - 0.1f).OnComplete(() =>
                {
                    trickTextMesh.transform
                        .DOScale(new Vector3(0f, 0f, 0f), 0.5f);
                    if (incrementMultiplier)
                    {
                        MMVibrationManager.Haptic(HapticTypes.LightImpact);
                    }

                    if (!gameEnded)
                    {
                        showTrickFeedback2(trickCombo, trickComboText, Color.green);
                    }
                });
        });
    }

    /// <summary>
    /// Both texts are reset to their captured positions and to unit scale first, because
    /// OnComboEnded or OnComboDropped may have moved or shrunk them. Only the combo text gets the
    /// punch.
    /// </summary>
    void showTrickFeedback2(string text, GameObject textfield, Color color)
    {
        comboPointsText.SetActive(true);
        comboPointsText.transform.DOKill();
        comboPointsText.transform.position = comboPointsTextDefaultPos;
        comboPointsText.transform.localScale = new Vector2(1f, 1f);
        
        var pos = textfield.transform.position;
        textfield.transform.DOKill();
        textfield.transform.position = trickComboTextDefaultPos;
        textfield.transform.localScale = new Vector2(1f, 1f);
        textfield.SetActive(true);
        textfield.GetComponent<Text>().color = color;
        textfield.GetComponent<Text>().text = text;
        textfield.transform.DOPunchScale(new Vector2(1.05f, 1.05f), 0.45f, 10, 1);
    }

    /// <summary>
    /// The kickflip animation runs for a fixed 0.4 s whatever the trick's delay, while the board
    /// spin uses the delay.
    /// </summary>
    void doVarialFlip(Trick t, int rotation)
    {
        doAnimation(0.4f, "isKickflip");
        doSkateFlipRotation(t, rotation);
    }

    /// <summary>
    /// Keeps the animator bool true for delay seconds, then clears it.
    /// </summary>
    void doAnimation(float delay, string anim)
    {
        this.animator.SetBool(anim, true);
        DOVirtual.DelayedCall(delay, () => { this.animator.SetBool(anim, false); });
    }

    /// <summary>
    /// Rotates the whole player by the given degrees relative to now; Update resets the rotation
    /// once the player is airborne and no trick is running.
    /// </summary>
    private void doBackflipAnimation(Trick t, int rotation)
    {
        transform.DORotate(new Vector3(0, 0, rotation), t.delay).SetRelative()
            .SetEase(Ease.Linear);
    }

    private void doSkateFlipRotation(Trick t, int rotation)
    {
        transform.GetChild(1).DOLocalRotate(new Vector3(0, 0, rotation), t.delay).SetRelative();
    }

    /// <summary>
    /// Seeding with the level's value makes the same level build the same part sequence each time.
    /// The course is parts[0], then 4 + currentLevel random parts, then the goal: level 3 gives 1 +
    /// 7 + 1 = 9 pieces.
    /// </summary>
    void createCourse()
    {
        if (currentLevel <= levels.Count)
        {
            UnityEngine.Random.seed = levels[currentLevel - 1];
        }
        else
        {
            UnityEngine.Random.seed = currentLevel;
        }

        float y = 7.2f;
        var first = Instantiate(parts[0],
            new Vector2(posXOffset, y), new Quaternion());
        // Every piece is named "Ground" because the collision handlers recognise ground by that
        // name.
        first.name = "Ground";
        posXOffset += first.GetComponent<Renderer>().bounds.size.x;
        for (int i = 1; i < 5 + currentLevel; i++)
        {
            var part = Instantiate(this.getRandomPart(),
                new Vector2(posXOffset, y), new Quaternion());
            part.name = "Ground";
            var size = part.GetComponent<Renderer>().bounds.size.x;
            posXOffset += size;
        }

        var goal = Instantiate(goalPart,
            new Vector2(posXOffset, y), new Quaternion());
        goal.name = "Ground";
        posXOffset += goal.GetComponent<Renderer>().bounds.size.x;
    }

    /// <summary>
    /// Draws uniformly and, when the part is locked for this level, draws again by recursion; every
    /// draw uses up the seeded sequence, so the course stays repeatable.
    /// </summary>
    private GameObject getRandomPart()
    {
        if (testTrack != -1)
        {
            return parts[testTrack];
        }

        var partIndex = UnityEngine.Random.Range(0, parts.Count);
        if (currentLevel >= partsMinLevel[partIndex])
        {
            return parts[partIndex];
        }

        return getRandomPart();
    }

    /// <summary>
    /// Before the first tap, any release starts the run and nothing else happens that frame.
    /// </summary>
    void Update()
    {
        if (!started)
        {
            if (Input.GetMouseButtonUp(0))
            {
                gameStart.gameObject.SetActive(false);
                started = true;
                paralax.Play();
                gameplayUI.SetActive(true);
            }

            return;
        }

        if (gameEnded)
        {
            return;
        }

        checkSpecialInput();
        UpdateScore();
        trickTextMesh.transform.position = new Vector2(this.transform.position.x, this.transform.position.y + 1.2f);
        trickDelay--;
        // Holding on a rail grinds unless a trick is still running, which counts as a fall.
        // Holding on the ground only makes a manual when a combo is already open.
        if (Input.GetMouseButton(0))
        {
            if (canGrind && !isDoingManual)
            {
                if (trickDelay > 0)
                {
                    die("Fall_Grind");
                }
                else
                {
                    // The grind pins the player at y 3.3 with zero vertical speed and refills the
                    // jumps, so a jump is always available when leaving a rail.
                    this.transform.position = new Vector2(this.transform.position.x, 3.3f);
                    numJumps = maxJumps;
                    var t = TrickManager.instance.getTrickByName("Grind");
                    MakeTrick(t, false);
                    isDoingManual = false;
                    firstManualFrame = true;
                    isGrinding = true;
                    rb.velocity = new Vector2(rb.velocity.x, 0);
                    grindTutoHoldingFrames--;
                    // Only the first frame on a rail counts the trick, bumps the multiplier and
                    // starts the loop; OnTriggerExit2D and OnTriggerEnter2D re-arm this flag.
                    if (firstGrindFrame)
                    {
                        SoundMananger.instance.Play("Grind");
                        CountTricks(t.name);
                        multiplier++;
                        unLeanSkate();
                        grindLoopSound = SoundMananger.instance.PlayLoop("GrindLoop");
                        if (rolamentoSound != null)
                        {
                            rolamentoSound.source.Stop();
                        }
                    }

                    grindParticles.gameObject.transform.position = this.transform.position;
                    grindParticles.gameObject.SetActive(true);
                    firstGrindFrame = false;
                }
            }
            else if (isGrounded && multiplier > 0)
            {
                doManual();
            }
        }

        // Progress runs from x = -5 toward posXOffset; Image clamps fillAmount to 0..1, so the
        // cursor moves between 28 and 272 on the bar.
        progressionBar.fillAmount = Math.Max(0, (this.transform.position.x + 5) / posXOffset);
        var cursorTransform = progressionBar.transform.GetChild(0);
        cursorTransform.localPosition = new Vector2(28 + (244 * progressionBar.fillAmount), cursorTransform.localPosition.y);
        if (Input.GetMouseButtonUp(0))
        {
            // Releasing too early during a hold tutorial pauses the game and shows the next prompt
            // instead of jumping.
            if (manualTutoHoldingFrames > 0 || grindTutoHoldingFrames > 0)
            {
                Tutorial.showSecondJump(onTutorialFinished);
                Time.timeScale = 0f;
            }
            else
            {
                if (isDoingManual)
                {
                    stopManual();
                }

                if (canGrind)
                {
                    this.transform.position = new Vector2(this.transform.position.x, 3.3f);
                }

                isGrinding = false;
                if (numJumps > 0)
                {
                    numJumps--;
                    // With the default jumpForce of 200 the force is 20000, applied upward in the
                    // body's own axes.
                    rb.AddRelativeForce(new Vector2(0f, 100f * jumpForce));
                    var t = TrickManager.instance.getTrickByName("Ollie");
                    MakeTrick(t);
                    SoundMananger.instance.Play("Ollie");
                    this.rolamentoSound = SoundMananger.instance.Play("Rolamento");

                    // The lean only happens when no trick is running after the Ollie call, which
                    // is the case when the Ollie's delay is shorter than one 60th of a second.
                    if (trickDelay <= 0)
                    {
                        leanSkate(new Vector2(0.523f, -0.36f), 20);
                    }

                    firstManualFrame = true;
                }
            }
        }

        // Once airborne with no trick running, any tilt left by finished flips is cleared every
        // frame.
        if (!isGrounded && trickDelay < 0)
        {
            this.transform.rotation = new Quaternion();
        }

        checkPlayerSprite();
        // Horizontal speed is overwritten every frame, so physics only decides vertical motion. A
        // boost of 1.8 decays back to 1 in 80 frames.
        rb.velocity = new Vector2(maxSpeed * boost, rb.velocity.y);
        boost -= 0.01f;
        if(boost < 1)
        {
            boost = 1;
        }

        if (this.transform.position.y < 0)
        {
            die("Out of bounds");
        }
    }

    /// <summary>
    /// Priority is trick, then grind, then ground (manual or ready), then jump. When airborne with
    /// almost no vertical speed, the sprite is left unchanged.
    /// </summary>
    private void checkPlayerSprite()
    {
        if (trickDelay > 0)
        {
            changePlayerSprite(PlayerSprite.TRICK);
        }
        else if (isGrinding)
        {
            changePlayerSprite(PlayerSprite.GRIND);
        } else if (isGrounded)
        {
            if (isDoingManual)
            {
                changePlayerSprite(PlayerSprite.MANUAL);
            }
            else
            {
                changePlayerSprite(PlayerSprite.READY);
            }
        } else if (Mathf.Abs(rb.velocity.y) > 0.1f)
        {
            changePlayerSprite(PlayerSprite.JUMP);
        }
    }

    /// <summary>
    /// Shows banked score plus pending points times multiplier: 500 banked with 120 pending at x3
    /// shows 860. The goal check then parses that displayed text.
    /// </summary>
    void UpdateScore()
    {
        if (temporaryScore > 0)
        {
            currentScoreText.text = "" + ((int)currentScore + (int)(temporaryScore * multiplier));
        }
        else
        {
            currentScoreText.text = "" + (int)currentScore;
        }

        currentScoreTextRecord.text = "" + (int)scoreRecord;

        if (int.Parse(currentScoreText.text) >= getCurrentLevelGoal())
        {
            currentScoreText.color = Color.green;
        }
    }

    void stopManual()
    {
        firstManualFrame = true;
        isDoingManual = false;
        unLeanSkate();
    }

    /// <summary>
    /// Called every frame while a manual is held. Only the first frame, re-armed by stopManual,
    /// jumping or grinding, counts the trick and raises the multiplier.
    /// </summary>
    void doManual()
    {
        var t = TrickManager.instance.getTrickByName("Manual");


        MakeTrick(t, false);
        manualTutoHoldingFrames--;
        if (firstManualFrame)
        {
            Debug.Log("FMF");
            CountTricks(t.name);
            multiplier++;
            leanSkate(new Vector2(0.354f, -0.316f));
        }

        firstManualFrame = false;
        isDoingManual = true;
        needToShowManualTutorial = false;
    }

    /// <summary>
    /// The board turns rot degrees in 0.1 s and snaps to the given local offset; unLeanSkate clears
    /// the world rotation and moves it back to (0, -0.78).
    /// </summary>
    void leanSkate(Vector2 pos, int rot = 25)
    {
        transform.GetChild(1).DOLocalRotate(new Vector3(0, 0, rot), 0.1f);
        transform.GetChild(1).DOLocalMove(pos, 0.01f);
    }

    void unLeanSkate()
    {
        transform.GetChild(1).transform.rotation = new Quaternion();
        transform.GetChild(1).DOLocalMove(new Vector2(0, -0.78f), 0.01f);
    }

    /// <summary>
    /// Triggers are told apart only by collider name, so a renamed object stops having its effect.
    /// </summary>
    void OnTriggerEnter2D(Collider2D col)
    {
        var name = col.name;
        if (name == "Spike")
        {
            die("Spike");
        }

        if (name == "Rail")
        {
            // Entering a rail re-arms the first grind frame, so each new rail counts as a new
            // grind in the combo.
            canGrind = true;
            firstGrindFrame = true;
        }


        if (name == "Goal")
        {
            levelClear();
        }

        if (name == "SwipeTutorial")
        {
            DOVirtual.DelayedCall(0.8f, doSwipeTutorial);
        }
        if (name == "ManualTutorial")
        {
            needToShowManualTutorial = true;
        }
        if (name == "GrindTutorial")
        {
            // Pauses with a prompt only when the player is not already holding; the 120-frame hold
            // requirement applies either way.
            if (!Input.GetMouseButton(0))
            {
                Tutorial.showFirstJump("Hold to grind the rail", onTutorialFinished);
                Time.timeScale = 0f;
            }

            grindTutoHoldingFrames = 120;
        }
    }

    /// <summary>
    /// Runs 0.8 s after the trigger and is skipped when a trick is running at that moment.
    /// </summary>
    void doSwipeTutorial()
    {
        if (trickDelay <= 0)
        {
            Time.timeScale = 0;
            Tutorial.instance.showAirTutorial(onAirTutorialDismissed);
        }
    }

    void onAirTutorialDismissed()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Banks the open combo first; the fields are zeroed, so the same banking step in
    /// showEndGameScreen then adds 0. Tutorial levels always count as won, while course levels need
    /// the goal score.
    /// </summary>
    void levelClear()
    {
        if (gameEnded)
        {
            return;
        }

        var trickComboReal = trickComboPoints * multiplier;
        currentScore += trickComboReal;
        trickComboPoints = 0;
        multiplier = 0;

        if (isTutorial)
        {
            showEndGameScreen(true);
            SoundMananger.instance.Play("LevelWin");

            currentTutorialLevel++;
            PlayerPrefs.SetInt("currentTutorialLevel", currentTutorialLevel);
            PlayerPrefs.Save();
        }
        else if (currentScore >= getCurrentLevelGoal())
        {
            showEndGameScreen(true);
            SoundMananger.instance.Play("LevelWin");
            currentLevel++;
            PlayerPrefs.SetInt("currentLevel", currentLevel);
            PlayerPrefs.Save();
        }
        else
        {
            SoundMananger.instance.Play("LevelLost");
            sendLevelLostEvent("Points");
            showEndGameScreen(false);
        }

        SwipeManager.OnSwipeDetected -= OnSwipeDetected;
    }

    void OnTriggerStay2D(Collider2D col)
    {
        if (col.name == "Boost")
        {
            // Added on each physics step inside the zone while Update removes 0.01 per frame, so
            // staying in the zone builds speed up to maxBoostSpeed.
            boost = Mathf.Min(boost + 0.06f, maxBoostSpeed);
        }

        if (col.name == "Rail")
        {
            canGrind = true;
        }
    }

    /// <summary>
    /// Leaving a rail ends the grind state, hides the particles and stops the loop; the next rail
    /// starts fresh.
    /// </summary>
    void OnTriggerExit2D(Collider2D col)
    {
        if (col.name == "Rail")
        {
            canGrind = false;
            isGrinding = false;
            firstGrindFrame = true;
            grindParticles.gameObject.SetActive(false);
            if (grindLoopSound != null)
            {
                grindLoopSound.source.Stop();
            }
        }
    }

    /// <summary>
    /// The guard makes only the first cause of death count; passing fall true skips the level-goal
    /// animation and keeps the velocity fallFromSkate sets.
    /// </summary>
    private void die(string reason)
    {
        if (gameEnded)
        {
            return;
        }

        sendLevelLostEvent(reason);
        showEndGameScreen(false, true);
    }

    /// <summary>
    /// Win and loss share the banking, the sound stops and the summary; win stops the body and may
    /// save a new record, while loss detaches the rider.
    /// </summary>
    void showEndGameScreen(bool win, bool fall = false)
    {
        if (!fall)
        {
            levelGoalText.transform.DOPunchScale(new Vector2(1.5f, 1.5f), 1f, 10, 1);
            if (!win)
            {
                levelGoalText.color = Color.red;
                animateLevelCleared(gameplayUI.transform.GetChild(6).gameObject);
            } else {
                levelGoalText.color = Color.green;
                animateLevelCleared(gameplayUI.transform.GetChild(5).gameObject);
            }
        }
        

        transform.DOKill();

        var trickComboReal = trickComboPoints * multiplier;
        currentScore += trickComboReal;
        trickComboPoints = 0;
        multiplier = 0;
        if (rolamentoSound != null)
        {
            rolamentoSound.source.Stop();
        }
        if (groundLoopSound != null)
        {
            groundLoopSound.source.Stop();
        }

        UpdateScore();

        if (win)
        {
            gameEndedScreen = gameEndedWin;
            MMVibrationManager.Haptic(HapticTypes.Success);
            OnComboEnded(comboPointsText);
            OnComboEnded(trickComboText);
            FacebookSdkManager.LogAchievedLevelEvent("Level: " + getCurrentLevel());
            if (currentTutorialLevel == tutorial.Count)
            {
                FacebookSdkManager.LogCompletedTutorialEvent("Tutorial Clear", true);
            }
            rb.velocity = new Vector2(0f, 0f);
            unLeanSkate();
            if (currentScore > scoreRecord)
            {
                scoreRecord = currentScore;
                PlayerPrefs.SetFloat("scoreRecord", scoreRecord);
                PlayerPrefs.Save();
                madeNewHighscore = true;
            }
        }
        else
        {
            gameEndedScreen = gameEndedLost;
            MMVibrationManager.Haptic(HapticTypes.Failure);
            OnComboDropped(comboPointsText);
            OnComboDropped(trickComboText);
            playPainSound();
            fallFromSkate();
            if (!fall)
            {
                rb.velocity = new Vector2(0f, 0f);
            }
        }

        trickTextMesh.gameObject.SetActive(false);

        SwipeManager.OnSwipeDetected -= OnSwipeDetected;
        float delay = 3.8f;
        if (fall)
        {
            delay = 2f;
        }

        // The fade mostly serves as a timer. After 3.8 s (2 s for a fall) its start either reloads
        // scene 0 for tutorials, which rebuild from the saved progress, or shows the end panel.
        gameEndedScreen.transform.GetChild(0).GetComponent<Image>().DOFade(0.8f, 0.5f).SetDelay(delay).OnStart(
            () =>
            {
                if (isTutorial)
                {
                    SceneManager.LoadScene(0);
                }
                else
                {
                    gameEndedScreen.SetActive(true);
                    gameplayUI.SetActive(false);
                }
            });


        FacebookSdkManager.LogEvent("Score", currentScore);
        // Texts are taken by order among the panel's children: 0 level, 1 goal, 3 score, 5 record,
        // 6 new-highscore badge, 7 trick list; 4 to 6 are hidden on a loss.
        var texts = gameEndedScreen.GetComponentsInChildren<Text>();
        texts[0].text = "Level: " + getCurrentLevel();
        texts[1].text = "Goal: " + getCurrentLevelGoal();
        texts[3].text = "" + (int) currentScore;
        texts[5].text = "" + (int) scoreRecord;
        // The record is only raised on a win, so on a loss this can only be true when the score
        // equals or beats the saved record.
        var newhighscore = currentScore >= scoreRecord;
        texts[6].gameObject.SetActive(newhighscore);
        if (newhighscore)
        {
            FacebookSdkManager.LogEvent("Best Score", scoreRecord);
        }

        FacebookSdkManager.LogEvent("Tricks", allTricks.Count, allTricks);

        var trickComboFinal = fillStringWithTricks(string.Empty, allTricks);
        if (trickComboFinal != string.Empty)
        {
            texts[7].text = trickComboFinal;
        }

        if (!win)
        {
            texts[4].gameObject.SetActive(false);
            texts[5].gameObject.SetActive(false);
            texts[6].gameObject.SetActive(false);
        }

        confetti.SetActive(win);
        gameEnded = true;
    }

    private void sendLevelLostEvent(string reason)
    {
        FacebookSdkManager.LogEvent("Level Lost: " + reason);
        Debug.Log("Level Lost: " + reason);
    }

    void animateLevelCleared(GameObject levelCleared)
    {
        // Fills the "XX" placeholder with the level number, drops the text in from 1500 units
        // above after 1 s, and fades it out at 3 s.
        levelCleared.GetComponent<Text>().text = levelCleared.GetComponent<Text>().text.Replace("XX", getCurrentLevel());
        var y = levelCleared.transform.position.y;
        levelCleared.transform.position = new Vector2(levelCleared.transform.position.x, y + 1500);
        levelCleared.transform.DOMoveY(y, 1.0f).SetDelay(1f).SetEase(Ease.OutBack).OnStart(() =>
        {
            levelCleared.SetActive(true);
        });
        levelCleared.GetComponent<Text>().DOFade(0f, 0.35f).SetDelay(3f);
    }

    /// <summary>
    /// Tutorial levels count toward the displayed level. With 3 tutorials, finishing them saves
    /// tutorial level 4, so course level 1 shows as "Level 4"; tutorial 2 shows as "Level 2".
    /// </summary>
    private string getCurrentLevel()
    {
        return "" + (currentTutorialLevel + currentLevel - 1);
    }

    /// <summary>
    /// Detaches the character so its own Rigidbody2D takes over, and pushes the body along its
    /// right axis at speed 4.
    /// </summary>
    void fallFromSkate()
    {
        character.transform.parent = null;
        character.GetComponent<Rigidbody2D>().simulated = true;
        this.rb.velocity = transform.right * 4;
    }


    /// <summary>
    /// Plays two sounds at once, then after 0.4 s one random cry with a random second argument
    /// between 0.8 and 1.6.
    /// </summary>
    private static void playPainSound()
    {
        SoundMananger.instance.Play("Cair");
        string[] ouchs = {"Ouch1", "Ouch2", "Ouch3", "Pain"};
        SoundMananger.instance.Play("Death");
        DOVirtual.DelayedCall(0.4f, () =>
        {
            SoundMananger.instance.Play(ouchs[UnityEngine.Random.Range(0, ouchs.Length)],
                UnityEngine.Random.Range(0.8f, 1.6f));
        });
    }

    void OnComboDropped(GameObject textfield)
    {
        textfield.GetComponent<Text>().color = Color.red;
        textfield.transform
            .DOScale(new Vector2(0, 0), 0.45f);
    }

    /// <summary>
    /// Joins entries with " + " in the map's enumeration order and adds " x n" for counts above 1:
    /// {Ollie: 1, Kickflip: 2} gives "Ollie + Kickflip x 2". An empty map returns the input
    /// unchanged.
    /// </summary>
    string fillStringWithTricks(string trickString, Dictionary<string, object> tricksMap)
    {
        foreach (var key in tricksMap.Keys)
        {
            var keyFormatted = key;
            if ((int) tricksMap[key] > 1)
            {
                keyFormatted = keyFormatted + " x " + tricksMap[key];
            }

            if (trickString == string.Empty)
            {
                trickString = keyFormatted;
            }
            else
            {
                trickString = trickString + " + " + keyFormatted;
            }
        }

        return trickString;
    }

    /// <summary>
    /// Banks the combo on landing: points times the multiplier. The claps scale with the
    /// multiplier. The texts fly to the score after 0.4 s so the total stays readable first; the
    /// combo itself is cleared at once, so a trick made in that time opens the next one.
    /// </summary>
    void endCombo()
    {
        temporaryScore = 0;
        tricksCount = new Dictionary<string, object>();
        var multiplied = trickComboPoints * multiplier;
        currentScore += multiplied;
        comboPointsText.GetComponent<Text>().text = "" + (int)multiplied;
        // One trick or fewer plays small claps only when the combo text is not empty; 2 or 3
        // tricks play medium claps, and 4 or more play big claps.
        if (multiplier <= 1)
        {
            if (trickComboText.GetComponent<Text>().text != string.Empty)
            {
                SoundMananger.instance.Play("SmallClaps");
            }
        }
        else if (multiplier < 4)
        {
            SoundMananger.instance.Play("MediumClaps");
        }
        else
        {
            SoundMananger.instance.Play("BigClaps");
        }

        multiplier = 0;
        trickCombo = string.Empty;
        trickComboPoints = 0;

        DOVirtual.DelayedCall(0.4f, () =>
        {
            OnComboEnded(comboPointsText);
            OnComboEnded(trickComboText);
        });
    }

    /// <summary>
    /// Flies the text to the score display while shrinking it to nothing over 0.5 s.
    /// </summary>
    void OnComboEnded(GameObject textfield)
    {
        textfield.transform
            .DOMove(currentScoreText.transform.position, 0.5f);
        textfield.transform
            .DOScale(new Vector2(0, 0), 0.5f);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.name == "Ground")
        {
            // Touching ground always refills jumps; the landing sound plays only for a real
            // landing from the air during the run, and holding gives the perfect version.
            numJumps = maxJumps;
            if (!isGrounded && !gameEnded && started)
            {
                if (Input.GetMouseButton(0))
                {
                    SoundMananger.instance.Play("PerfectLanding");
                }
                else
                {
                    SoundMananger.instance.Play("RegularLanding");
                }
            }

            isGrounded = true;
            // Holding through the landing leaves the combo open so Update can turn it into a
            // manual; a pending manual tutorial also keeps it open.
            if (multiplier > 0 && !Input.GetMouseButton(0) && trickDelay <= 0 && !needToShowManualTutorial)
            {
                endCombo();
            }

            // Touching ground while a trick is still running is a fall, even when the combo was
            // kept open.
            if (trickDelay > 0)
            {
                die("Fall");
            }

            if (!Input.GetMouseButton(0) && !needToShowManualTutorial)
            {
                unLeanSkate();
            }

            if (rolamentoSound != null)
            {
                rolamentoSound.source.Stop();
            }

            // Releasing on landing while the manual tutorial is pending pauses the game and asks
            // the player to hold for 120 frames.
            if (!Input.GetMouseButton(0) && needToShowManualTutorial)
            {
                Tutorial.instance.showLandingTutorial(onTutorialFinished);
                needToShowManualTutorial = false;
                Time.timeScale = 0f;
                manualTutoHoldingFrames = 120;
            }
        }
    }

    private void onTutorialFinished()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Starts at most one ground loop, the manual loop if a manual is being held; OnCollisionExit2D
    /// clears the field so the next contact can start a new one.
    /// </summary>
    void OnCollisionStay2D(Collision2D col)
    {
        if (col.gameObject.name == "Ground")
        {
            isGrounded = true;
            if (groundLoopSound == null && started && !gameEnded)
            {
               
                if (Input.GetMouseButton(0) && isDoingManual)
                {
                    groundLoopSound = SoundMananger.instance.PlayLoop("ManualLoop");
                }
                else
                {
                    groundLoopSound = SoundMananger.instance.PlayLoop("GroundLoop");
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D col)
    {
        if (col.gameObject.name == "Ground")
        {
            if (groundLoopSound != null)
            {
                groundLoopSound.source.Stop();
                groundLoopSound = null;
            }

            isGrounded = false;
        }
    }

    /// <summary>
    /// A drag counts once it goes more than 100 pixels from the press point. Pressing at x 300,
    /// dragging to 420 and releasing at 290 gives special 0; the order is right, left, up, down,
    /// and the first match wins.
    /// </summary>
    void checkSpecialInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            startPos = Input.mousePosition;
        }

        if (Input.GetMouseButton(0))
        {
            if (Input.mousePosition.x - startPos.x > 100)
            {
                traveledRight = true;
            }

            if (Input.mousePosition.x - startPos.x < -100)
            {
                traveledLeft = true;
            }

            if (Input.mousePosition.y - startPos.y > 100)
            {
                traveledUp = true;
            }

            if (Input.mousePosition.y - startPos.y < -100)
            {
                traveledDown = true;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (traveledRight && Input.mousePosition.x <= startPos.x)
            {
                DoSpecial(0);
            }
            else if (traveledLeft && Input.mousePosition.x >= startPos.x)
            {
                DoSpecial(1);
            }
            else if (traveledUp && Input.mousePosition.y <= startPos.y)
            {
                DoSpecial(2);
            }
            else if (traveledDown && Input.mousePosition.y >= startPos.y)
            {
                DoSpecial(3);
            }

            traveledRight = false;
            traveledLeft = false;
            traveledUp = false;
            traveledDown = false;
        }
    }

    /// <summary>
    /// Needs a ready special and no running trick; spends all special points and uses specialType
    /// as an index into the list of special tricks.
    /// </summary>
    void DoSpecial(int specialType)
    {
        if (!isSpecialReady() || trickDelay > 0)
        {
            return;
        }

        Tutorial.instance.notifySpecialSwipe();

        specialPoints = 0;
        SoundMananger.instance.Play("Special");
        var specialTricks = TrickManager.instance.getSpecialTricks();
        var trick = specialTricks[specialType];
        if (trick != null)
        {
            MakeTrick(trick);
        }
    }

    bool isSpecialReady()
    {
        return specialPoints >= specialTime;
    }
}
