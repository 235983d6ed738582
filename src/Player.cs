/*
 * Drives a 2D character that swims under a water line, leaps into the air and scores by peak
 * altitude. Each Update splits on waterHeigth. Above it, gravity applies and turning is summed
 * into a spin count. Below it, velocity is rebuilt from the body's facing plus a decaying speed
 * bonus, acc. The first frame back in the water pays out backflip bonuses and, with autoSpin, uses
 * DOTween to slide the body to the other side and turn it for the next launch. Peak and record
 * heights are tracked and saved to PlayerPrefs, and collisions either end the run or add a bonus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Base swim speed. The water velocity uses speed + acc, and the on-screen multiplier is (speed
    /// + acc) / speed; for example, acc 2.05 gives 22.55 / 20.5 = 1.1X.
    /// </summary>
    public float speed = 20.5f;

    /// <summary>
    /// Upward part of the water velocity, applied along transform.up.
    /// </summary>
    public float floatation = 5f;

    public float normalRotationSpeed = 2.5f;
    /// <summary>
    /// Degrees added to rb.rotation per frame while the mouse is held in the air with autoWater on
    /// and autoSpin off; normalRotationSpeed is the per-frame amount when autoWater is off.
    /// </summary>
    public float rotationSpeed = 2.5f;

    public float rotationIncrement = 0.5f;
    public float rotationMax = 11;

    public float perfectAngleDiference = 5;
    public float perfectAngleSpeedBoost = 1.5f;

    public float okAngleDiference = 15;
    public float okAngleSpeedBoost = 1.2f;

    public float badAngleDiference = 30;

    /// <summary>
    /// Bonus for the first spin in checkRotation; spin i adds this times
    /// multipleSpinsDecreaseRatio^i.
    /// </summary>
    public float backflipSpeedBoost = 2f;

    /// <summary>
    /// Added to acc on each collision with anything not named "airplane" or "DEEP_BOUNDS".
    /// </summary>
    public float destructionBonus = 1f;

    public float rightHeigthRatio = .7f;

    public float deathRangeMin = 90f;
    public float deathRangeMax = 220f;


    /// <summary>
    /// Taken from acc once per Update frame below water, clamped at zero.
    /// </summary>
    public float waterDesaceleration = .001f;
    public float waterHeigth = 5.9f;

    public GameObject debugData;

    private Rigidbody2D rb;

    private bool stopMovement;

    /// <summary>
    /// Highest y reached this session, raised in updateDebugData; it is the score and places
    /// currentLine.
    /// </summary>
    public float maxHeigth;

    /// <summary>
    /// Loaded in Start and saved whenever maxHeigth passes it.
    /// </summary>
    private float maxHeigthRecord;
    /// <summary>
    /// Set when the record is beaten; Update plays the Highscore sound once the body starts
    /// falling.
    /// </summary>
    private bool madeNewHighscore;

    public GameObject oops;

    public GameObject altitudeText;
    public GameObject maxAltitudeText;
    public GameObject maxAltitudeRecordText;

    public GameObject recordLine;
    public GameObject currentLine;

    public GameObject backflipText;
    public GameObject diveText;
    public GameObject destructionText;
    public GameObject plusText;
    public GameObject tutorial;

    private float lastRotation;
    /// <summary>
    /// Degrees of turning summed over one jump, from the absolute change of rb.rotation each air
    /// frame.
    /// </summary>
    private float rotatedAmount;

    private float diveAnimDelay = 1.1f;

    public bool resetHighscore;

    public bool gameStarted;
    private bool gameEnded;

    public GameObject currentSpeedText;

    public GameObject greatPlace;
    public GameObject howToPlay;

    public Button restartButton;

    public GameObject gameEndedScreen;
    public GameObject confetti;
    private GameObject character;


    /// <summary>
    /// When on, startGame freezes rotation and x, and mouse spin input applies only while out of
    /// water.
    /// </summary>
    public bool autoWater = true;
    /// <summary>
    /// When on, the game starts at once in Start, and each landing runs the tween-driven turn and
    /// side switch.
    /// </summary>
    public bool autoSpin = true;
    [HideInInspector] public bool autoSpinRightAngle = true;

    /// <summary>
    /// The first exit from water uses a fixed outAngle of 80 instead of the body's z angle.
    /// </summary>
    [HideInInspector] public bool firstDive = true;

    public float altitudeAngleRatio = 5f;
    public float maxAngleBonus = 10f;
    /// <summary>
    /// Seconds each landing rotation tween waits before starting; rotationTime is its duration.
    /// </summary>
    public float deepnessToStartRotation = 4f;
    public float startAngle = 80f;
    public float rotationTime = .5f;

    [HideInInspector] public bool needShowTutorial = true;

    /// <summary>
    /// Peak y since the last landing, reset to 0 on each landing.
    /// </summary>
    public float lastJumpMaxHeigth;
    /// <summary>
    /// Gravity scale above water; below it, gravity is 0 and drag is 1.
    /// </summary>
    public float airGravity = 1f;
    public float multipleSpinsDecreaseRatio = .1f;

    /// <summary>
    /// Speed bonus added to speed under water; backflips and hits raise it and water frames decay
    /// it.
    /// </summary>
    private float acc;
    /// <summary>
    /// True while above waterHeigth; its change from true to false marks a landing.
    /// </summary>
    private bool outOfWater;
    [HideInInspector] public float outAngle;
    private Quaternion outRotation;
    /// <summary>
    /// Highest spin count already announced with a sound this jump.
    /// </summary>
    private int lastSpins;
    private bool playedHighscoreSound;
    /// <summary>
    /// Chooses whether the next autoSpin landing slides to x = 15 or x = 0; it flips on every such
    /// landing.
    /// </summary>
    private bool isLeft = true;


    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.HasKey("maxHeigthRecord"))
        {
            maxHeigthRecord = PlayerPrefs.GetFloat("maxHeigthRecord");
        }
        else
        {
            maxHeigthRecord = 0;
        }

        // Zeroes only the in-memory record; the stored key is overwritten as soon as
        // updateDebugData sees a greater height.
        if (resetHighscore)
        {
            maxHeigthRecord = 0;
        }

        restartButton.onClick.AddListener(delegate
        {
            SoundMananger.instance.Play("ButtonPress");
            // Reloading scene 0 rebuilds this component, so every field starts fresh.
            SceneManager.LoadScene(0);
        });


        if (autoSpin)
        {
            startGame();
        }
        else
        {
            // Without autoSpin, time is frozen on the how-to-play panel until Update sees a click.
            greatPlace.SetActive(false);
            howToPlay.SetActive(true);
            Time.timeScale = 0;
        }
    }

    private void startGame()
    {
        Destroy(howToPlay.gameObject);
        gameStarted = true;
        if (autoWater)
        {
            // Physics no longer changes rotation or x; the DOTween calls in Update move the
            // transform instead.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
        }
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Gravity starts at 0, so the body floats in the water until Update switches it.
        rb.gravityScale = 0;
        rb.rotation = 280f;
        // The fourth child is the visible character, which die detaches.
        character = transform.GetChild(3).gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        // Resumes time and starts the idle RotateJetUp/RotateJetDown loop; gameStarted stays false
        // here, so water speed stays fixed at 10.
        if (!autoSpin && !autoWater && Time.timeScale == 0 && Input.GetMouseButton(0))
        {
            Time.timeScale = 1;
            howToPlay.SetActive(false);
            StartCoroutine(RotateJetUp());
            Destroy(howToPlay.gameObject);
        }

        // Runs first so the texts and lines below show this frame's heights.
        updateDebugData();

        altitudeText.GetComponent<Text>().text = "" + (int) transform.position.y;
        maxAltitudeText.GetComponent<Text>().text = "" + (int) maxHeigth;
        maxAltitudeRecordText.GetComponent<Text>().text = "" + (int) maxHeigthRecord;

        recordLine.transform.position = new Vector3(
            transform.position.x,
            maxHeigthRecord,
            0
        );
        currentLine.transform.position = new Vector3(
            transform.position.x,
            maxHeigth,
            0
        );
        currentLine.SetActive(gameStarted);
        recordLine.SetActive(gameStarted);

        // Once the session peak reaches the record, the two lines would coincide, so only the
        // record line stays.
        if (maxHeigthRecord <= maxHeigth)
        {
            currentLine.SetActive(false);
        }

        if (madeNewHighscore)
        {
            // playedHighscoreSound limits the sound to once per session, and die reads it to log
            // the best score.
            if (rb.velocity.y < 0)
            {
                if (!playedHighscoreSound)
                    SoundMananger.instance.Play("Highscore");
                madeNewHighscore = false;
                playedHighscoreSound = true;
            }
        }

        // After death the body keeps the drift that die gave it, out of the water's and the air's
        // reach.
        if (gameEnded)
        {
            return;
        }

        if (transform.position.y > waterHeigth)
        {
            rb.gravityScale = airGravity;
            rb.drag = 0;

            if (!outOfWater)
            {
                if (firstDive)
                {
                    // Seeding below uses outAngle * 2, so on the first dive 160 degrees count in
                    // advance and 200 more complete the first spin.
                    outAngle = 80;
                }
                else
                {
                    outAngle = transform.localEulerAngles.z;
                }

                firstDive = false;
                outRotation = transform.localRotation;
                lastRotation = rb.rotation;
                rotatedAmount = outAngle * 2;
            }

            // The absolute difference means turning in either direction adds to the total.
            rotatedAmount += Math.Abs(rb.rotation - lastRotation);
            lastRotation = rb.rotation;

            // For example, rotatedAmount 740 gives 2 rotations.
            int rotations = (int) (rotatedAmount / 360);

            if (rotations > 0 && rotations > lastSpins)
            {
                // Pitch rises by 0.1 per spin, so a second spin plays at 1.1.
                SoundMananger.instance.Play("Backflip", 0.9f + 0.1f * rotations);
                lastSpins = rotations;
            }

            outOfWater = true;
        }
        else
        {
            // outOfWater is still true on the first frame back below the surface, so this block
            // runs once per landing before the flag is cleared below.
            if (outOfWater)
            {
                autoSpinRightAngle = false;
                if (gameStarted)
                {
                    // A bad entry angle returns early here; it does not end the game on its own.
                    bool badAngle = checkAngle();
                    if (badAngle)
                    {
                        return;
                    }

                    checkRotation();
                    SoundMananger.instance.Play("EnterWater");
                    lastSpins = 0;
                }

                if (gameStarted && autoSpin)
                {
                    var angleBonus = Mathf.Min(maxHeigth / altitudeAngleRatio, maxAngleBonus);
                    float eulerAgle = 360f - transform.localEulerAngles.z;
                    // With the defaults, the body levels to 0 from 4 to 4.5 s. The one-second
                    // slide then finishes, and the relative +90 turn runs from 5 to 5.5 s. At 90
                    // degrees, transform.right points up, so the water velocity launches the body
                    // upward.
                    transform.DORotate(new Vector3(0, 0, 0), rotationTime)
                        .SetEase(Ease.Linear)
                        .SetDelay(deepnessToStartRotation);

                    if (isLeft)
                    {
                        transform.DOMoveX(15, 1).OnComplete(() =>
                        {
                            stopMovement = false;
                            transform.DORotate(new Vector3(0, 0, 90), rotationTime)
                                .SetRelative()
                                .SetEase(Ease.Linear)
                                .SetDelay(deepnessToStartRotation);
                        });
                    }
                    else
                    {
                        transform.DOMoveX(0, 1).OnComplete(() =>
                        {
                            stopMovement = false;
                            transform.DORotate(new Vector3(0, 0, 90), rotationTime)
                                .SetRelative()
                                .SetEase(Ease.Linear)
                                .SetDelay(deepnessToStartRotation);
                        });
                    }

                    isLeft = !isLeft;
                    // Stays true until the x slide completes.
                    stopMovement = true;
                }

                lastJumpMaxHeigth = 0;
            }

            outOfWater = false;
            rb.gravityScale = 0;
            rb.drag = 1f;
            float currSpeed = speed + acc;
            if (!gameStarted)
            {
                // Before the game starts, the swim speed is fixed and acc is ignored.
                currSpeed = 10;
            }

            // Velocity is overwritten on every water frame, so gravity or collisions cannot build
            // it up here.
            rb.velocity = transform.up * floatation + transform.right * currSpeed;
            acc = Mathf.Max(0, acc - waterDesaceleration);
        }


        if (!gameStarted || gameEnded)
        {
            return;
        }

        Debug.Log("-1");

        if (autoWater)
        {
            Debug.Log("0");
            if (outOfWater)
            {
                Debug.Log("1");
                if (autoSpin)
                {
                    // In autoSpin mode, a click only logs; it never changes rotation.
                    if (Input.GetMouseButton(0))
                    {
                        if (!autoSpinRightAngle)
                        {
                            Debug.Log("click");
                        }
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    rb.rotation += rotationSpeed;
                }
            }
        }
        else if (Input.GetMouseButton(0))
        {
            rb.rotation += normalRotationSpeed;
        }
    }

    /// <summary>
    /// Idle loop before the game starts. Every 0.1 s it checks whether y is below 4, then tilts to
    /// 80 and hands over to RotateJetDown. It repeats by restarting the coroutine, and once
    /// gameStarted is true it ends after a single yield.
    /// </summary>
    IEnumerator RotateJetUp()
    {
        if (gameStarted)
        {
            yield return new WaitForSeconds(0);
        }
        else
        {
            yield return new WaitForSeconds(.1f);
            if (this.transform.position.y < 4)
            {
                this.transform.DORotate(new Vector3(0, 0, 80), 0.5f).OnComplete(() =>
                {
                    if (!gameStarted)
                    {
                        StartCoroutine(RotateJetDown());
                    }
                });
            }
            else
            {
                StartCoroutine(RotateJetUp());
            }
        }
    }


    /// <summary>
    /// Waits until y is above 8, then turns to 150 and to 280 in two 0.25 s tweens. The second is
    /// delayed 0.251 s so they do not overlap. Control then returns to RotateJetUp.
    /// </summary>
    IEnumerator RotateJetDown()
    {
        if (gameStarted)
        {
            yield return new WaitForSeconds(0);
        }
        else
        {
            yield return new WaitForSeconds(.1f);
            if (!gameStarted)
            {
                if (this.transform.position.y > 8)
                {
                    this.transform.DORotate(new Vector3(0, 0, 150), 0.25f).SetEase(Ease.Linear);
                    this.transform.DORotate(new Vector3(0, 0, 280), 0.25f)
                        .SetDelay(.251f).SetEase(Ease.Linear)
                        .OnComplete(() => { StartCoroutine(RotateJetUp()); });
                }
                else
                {
                    StartCoroutine(RotateJetDown());
                }
            }
        }
    }

    /// <summary>
    /// Sums a shrinking series per spin; for example, 3 spins with boost 2 and ratio 0.1 add 2 +
    /// 0.2 + 0.02 = 2.22 to acc. Two or more spins also trigger claps, in tiers at 2, 5 and 8.
    /// </summary>
    private void checkRotation()
    {
        int rotations = (int) (rotatedAmount / 360);

        if (rotations > 0)
        {
            float bonus = 0;
            for (int i = 0; i < rotations; i++)
            {
                bonus += backflipSpeedBoost *
                         (float) Math.Pow(multipleSpinsDecreaseRatio, i);
            }

            acc += bonus;
            showTrickFeedback("Backflip x" + rotations, backflipText, Color.green);
        }

        if (rotations >= 8)
        {
            SoundMananger.instance.Play("BigClaps");
        }
        else if (rotations >= 5)
        {
            SoundMananger.instance.Play("MediumClaps");
        }
        else if (rotations >= 2)
        {
            SoundMananger.instance.Play("SmallClaps");
        }
    }

    /// <summary>
    /// Fades the text in over 0.4 s, holds it for 1 s, then flies it to currentSpeedText while
    /// shrinking it to zero. It then hides the text and restores its place and scale. The speed
    /// text pulses only when it is at scale 1 and canAnimSpeedText is true, so pulses never stack.
    /// </summary>
    private void showTrickFeedback(string text, GameObject textfield, Color color)
    {
        Vector3 initPos = textfield.transform.position;
        textfield.SetActive(true);
        textfield.GetComponent<Text>().color = color;
        // Sets alpha to zero instantly, so the fade-in starts from invisible.
        textfield.GetComponent<Text>().DOFade(0, 0);
        textfield.GetComponent<Text>().text = text;

        textfield.GetComponent<Text>().DOFade(1, .4f).OnComplete(delegate
        {
            textfield.GetComponent<RectTransform>()
                .DOMove(new Vector2(currentSpeedText.transform.position.x, currentSpeedText.transform.position.y),
                    0.5f)
                .SetDelay(1);
            textfield.GetComponent<RectTransform>()
                .DOScale(new Vector3(), .6f)
                .SetDelay(1)
                .OnComplete(delegate
                {
                    textfield.SetActive(false);
                    if (currentSpeedText.transform.localScale.x == 1 && canAnimSpeedText)
                    {
                        canAnimSpeedText = false;
                        currentSpeedText.GetComponent<Text>().text = ((speed + acc) / speed).ToString("0.0") + "X";
                        currentSpeedText.transform.DOScale(1.2f, 0.3f)
                            .SetEase(Ease.InOutElastic)
                            .SetLoops(2, LoopType.Yoyo);

                        currentSpeedText.GetComponent<Text>().DOColor(color, 0.5f)
                            .SetEase(Ease.InOutElastic)
                            .SetLoops(2, LoopType.Yoyo)
                            .OnComplete(delegate { canAnimSpeedText = true; });
                    }

                    textfield.transform.position = initPos;
                    textfield.transform.localScale = new Vector2(1, 1);
                });
        });

        // The nested call turns plusText on first, so its own check fails and it does not call
        // again.
        if (backflipText.gameObject.activeInHierarchy && diveText.gameObject.activeInHierarchy &&
            !plusText.gameObject.activeInHierarchy)
        {
            showTrickFeedback("+", plusText, color);
        }
    }

    private bool canAnimSpeedText = true;

    /// <summary>
    /// Besides the debug text, this is where the session peak, the saved record and
    /// lastJumpMaxHeigth are updated, so Update depends on it every frame.
    /// </summary>
    void updateDebugData()
    {
        // Negating y and z mirrors the exit rotation, in the same way as getInAngle.
        Quaternion outRotationInverseX = new Quaternion(outRotation.x, -outRotation.y, -outRotation.z, outRotation.w);
        if (transform.position.y > maxHeigth)
        {
            maxHeigth = transform.position.y;

            if (maxHeigth > maxHeigthRecord)
            {
                maxHeigthRecord = maxHeigth;
                // Saves on every frame that sets a new record while climbing.
                PlayerPrefs.SetFloat("maxHeigthRecord", maxHeigthRecord);
                PlayerPrefs.Save();
				madeNewHighscore = true;
            }
        }

        if (transform.position.y > lastJumpMaxHeigth)
        {
            lastJumpMaxHeigth = transform.position.y;
        }

        debugData.GetComponent<Text>().text = "Speed: " + speed +
                                              "\nIn Angle: " +
                                              outRotationInverseX.eulerAngles.z.ToString("F") +
                                              "\nAcc Bonus: " +
                                              acc +
                                              "\nCur Height: " +
                                              transform.position.y.ToString("F") +
                                              "\nMax Height: " +
                                              maxHeigth.ToString("F");
    }

    bool checkAngle()
    {
        // Always false, so each landing goes on to checkRotation.
        return false;
    }

    void die()
    {
        // The gameEnded guard makes the sound, events and end screen happen once; zeroing gravity
        // runs on every call.
        if (!gameEnded)
        {
            SoundMananger.instance.Play("Death");
            // Logs an app event with the session's peak height.
            FB.LogAppEvent("Score", maxHeigth);
            if (playedHighscoreSound)
            {
                FB.LogAppEvent("Best Score", maxHeigthRecord);
            }
            gameEndedScreen.SetActive(true);
            gameEndedScreen.transform.GetChild(0).GetComponent<Image>().DOFade(.8f, .5f);
            

            var texts = gameEndedScreen.GetComponentsInChildren<Text>();
            texts[0].text = "" + (int) maxHeigth;
            texts[1].text = "" + (int) maxHeigthRecord;

            // The record is raised during play, so this is true exactly when this session set or
            // matched it.
            bool hasMadeNewRecord = maxHeigth >= maxHeigthRecord;
            texts[2].gameObject.SetActive(hasMadeNewRecord);
            confetti.SetActive(hasMadeNewRecord);

            gameEnded = true;
            // Detaching the character keeps it where it is while the body drifts right at 4.
            character.transform.parent = null;
            rb.velocity = transform.right * 4;
        }
        rb.gravityScale = 0;
    }

    public Quaternion getInAngle()
    {
        return new Quaternion(transform.localRotation.x, -transform.localRotation.y,
            -transform.localRotation.z, transform.localRotation.w);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Only "airplane" ends the run; "DEEP_BOUNDS" does nothing, and every other hit adds
        // destructionBonus again.
        if (col.collider.name == "airplane")
        {
            die();
        }
        else if (col.collider.name != "DEEP_BOUNDS")
        {
            acc += destructionBonus;
            SoundMananger.instance.Play("HitDrone");
            showTrickFeedback("Destruction x1", destructionText,
                Color.green);
        }
    }
}
