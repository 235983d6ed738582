/*
 * Drives one halfpipe run: a rigidbody rider rolls along the pipe while at or below halfpipeHeight
 * and flies straight up and down above it, and Update switches between the two each frame. Swipes
 * (OnSwipeDetected) and drag-and-return gestures (checkSpecialInput, DoSpecial) feed MakeTrick,
 * which plays the animation, adds to the combo text and points and sets trickDelay. A tap in the
 * air opens the landingTime window, and on touching the pipe CheckLanding either scores the combo
 * through MakeLanding, which also raises speed and the special meter, or calls die, which ends the
 * run and fills the end screen. Records and tutorial flags persist in PlayerPrefs, and several
 * tutorial steps pause play by setting Time.timeScale to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using MoreMountains.NiceVibrations;

public class Skate : MonoBehaviour
{
	private Rigidbody2D rb;
	/// <summary>
	/// Starts true and is recomputed every started frame as "y above halfpipeHeight"; it decides
	/// between the air branch and the rolling branch of Update.
	/// </summary>
	private bool inAir = true;
	private float halfpipeHeight = 2.65f;
	public float halfpipeHeightOffset = 0.5f;
	/// <summary>
	/// True while rolling in the pipe; its change from true to false marks the launch frame, and
	/// from false to true marks the landing frame.
	/// </summary>
	private bool isInHalf;
	/// <summary>
	/// Side the rider travels toward; it is flipped at each launch and picks the sign of the
	/// rolling velocity and of flip rotations.
	/// </summary>
	private bool isLeft = true;

	private Sprite normalSprite;
	public Sprite landSprite;
	public Sprite airSprite;

	private int jumps = -1;
	[Tooltip("The limit speed when falling")]
	public float descentSpeedLimit = 20f;

	public int perfectLandingTime = 10;
	/// <summary>
	/// Frames left in the landing window opened by a tap in the air; CheckLanding needs it above 0,
	/// and a value above landingTimeFrames - perfectLandingTime counts as a perfect landing.
	/// </summary>
	int landingTime = 10;
	/// <summary>
	/// Lock-out counter after a tap: another tap is taken only once it is below 0, so with 250
	/// frames a second tap in the same jump is normally ignored.
	/// </summary>
	private int landingTimeDelay;
	public float speedIncrement = 0.5f;
	public int landingTimeFrames = 100;
	public int landingTimeDelayFrames = 250;
	private bool gameEnded;
	private float currentScore;
	private float scoreRecord;
	public int speed = 15;
	public Text currentScoreText;
	public Text currentScoreTextRecord;
	private float maxHeigth;
	private bool playedHighscoreSound;
	private float maxHeigthRecord;
	public GameObject gameEndedScreen;
	public GameObject confetti;
	GameObject character;
	public float jumpAccIncrement = 2.5f;
	public float jumpAccIncrementPerfectLandingBonus = 5;
	/// <summary>
	/// Speed added on top of speed for rolling; it only grows, by jumpAccIncrement per landing plus
	/// the perfect bonus.
	/// </summary>
	float acc;
	int totalPerfectLandings;
	public Text tapToStart;
	bool started;
	private bool canAnimSpeedText = true;
	public GameObject altitudeText;

	public GameObject maxAltitudeText;
	public GameObject maxAltitudeRecordText;
	public GameObject recordLine;
	public GameObject currentLine;
	public GameObject currentSpeedText;
	public GameObject trickText;
	public GameObject trickComboText;
	public GameObject comboPointsText;

	private Vector2 trickComboTextDefaultPos;
	private Vector2 comboPointsTextDefaultPos;

	private Dictionary<string, int> allTricks = new Dictionary<string, int>();
	private Dictionary<string, int> tricksCount = new Dictionary<string, int>();
	private string trickCombo = string.Empty;
	bool madeNewHighscore;
	public TextMesh trickTextMesh;
	public bool resetSaveData;
	public Animator animator;

	private bool needtoShowTutorial;
	private bool needtoShowSpecialTutorial;
	private bool canShowlandingTutoAgain = true;
	/// <summary>
	/// True until the first launch, so the first touch of the pipe after the start tap neither
	/// scores nor kills and swipes are ignored.
	/// </summary>
	bool firstJump = true;
	public GameObject perfectLandingParticles;
	public Image specialBar;
	private int specialPoints;
	/// <summary>
	/// Trick types of the last trick, compared in MakeTrick to decide whether a second trick can
	/// join it as a double trick.
	/// </summary>
	private TrickType[] lastTrickTypes;
	private bool canFlip = true;

	Trick lastTrick;
	bool doubleTrick;
	/// <summary>
	/// Frames left for the running trick; Update lowers it by one per started frame, and it goes
	/// negative once the trick is over.
	/// </summary>
	int trickDelay;
	float trickComboPoints;
	/// <summary>
	/// Count of showTrickText calls in the current combo; it multiplies the combo points at landing
	/// and is reset to 0 there.
	/// </summary>
	int multiplier;
	Sound halfPipeSound;
	Vector2 startPos;
	/// <summary>
	/// Set by checkSpecialInput once the held pointer has moved more than 100 pixels in that
	/// direction, and cleared on release.
	/// </summary>
	bool traveledRight;
	bool traveledLeft;
	bool traveledUp;
	bool traveledDown;
	bool forceLanding;

	int airTutoJump;
	bool finishedFirstLandingTutorial;
	// Use this for initialization
	void Start()
	{

		if (resetSaveData)
			PlayerPrefs.DeleteAll();
		// The floor for "in air" sits halfpipeHeightOffset below the start position. For example,
		// a start y of 3.15 with an offset of 0.5 gives 2.65. The first tap in Update puts the
		// rider back at floor + offset, which is the start height.
		halfpipeHeight = transform.position.y - halfpipeHeightOffset;
		// A stored 0, or no key, means the tutorial is still due; MakeLanding and
		// onSpecialTutorialDismissed store 1 once they are done.
		needtoShowTutorial = PlayerPrefs.GetInt("needToShowTutorial", 0) == 0;
		needtoShowSpecialTutorial = PlayerPrefs.GetInt("needToShowSpecialTutorial", 0) == 0;
		// With no stored record, the height record starts at 18.
		maxHeigthRecord = PlayerPrefs.GetFloat("maxHeigthRecord", 18);
		scoreRecord = PlayerPrefs.GetFloat("scoreRecord", 0);
		// The handler is removed again in die, so swipes stop counting after the run ends.
		SwipeManager.OnSwipeDetected += OnSwipeDetected;
		trickComboTextDefaultPos = trickComboText.transform.position;
		comboPointsTextDefaultPos = comboPointsText.transform.position;
		rb = GetComponent<Rigidbody2D>();
		// Gravity stays off until the start tap in Update, so the rider waits in place.
		rb.gravityScale = 0;
		// The rolling sprite is read from the character child here, so the landing branch of
		// Update can put it back after air and landing sprites.
		normalSprite = transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite;
		character = transform.GetChild(2).GetChild(0).gameObject;
		trickTextMesh.gameObject.SetActive(false);
	}

	void OnSwipeDetected(Swipe direction, Vector2 swipeVelocity)
	{
		// A double trick allows no third trick, and swipes do nothing while rolling or before the
		// first launch.
		if (doubleTrick || isInHalf || firstJump)
			return;
		if (needtoShowTutorial && !Tutorial.instance.secondTutorialEnded || Tutorial.instance.specialJump.activeInHierarchy)
			return;
		Tutorial.instance.notifySwipe();
		if (direction == Swipe.Right)
			Tutorial.instance.notifySwipedRight();
		// While the special is ready, a swipe that returns against an earlier drag is left to
		// checkSpecialInput, which reads that gesture as a special instead of a normal trick.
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
		// A swipe direction with no trick gives null and nothing happens.
		Trick t = TrickManager.instance.getTrick(direction);
		if (t != null)
		{
			MakeTrick(t);
		}
	}

	void MakeTrick(Trick t)
	{
		// A trick still running (trickDelay above 0) can only be joined by a trick that shares
		// none of its trick types; one shared type drops the new trick.
		if (trickDelay > 0 && lastTrickTypes != null)
		{
			for (int i = 0; i < t.trickType.Length; i++)
			{
				TrickType trickType = t.trickType[i];
				int index = Array.IndexOf(lastTrickTypes, trickType);
				if (index > -1)
				{
					return;
				}
			}
			doubleTrick = true;
		}
		lastTrickTypes = t.trickType;
		SoundMananger.instance.Play("Woosh");
		float trickPoints = t.points;
		string trickName = t.name;
		if (doubleTrick)
		{
			// The name with fewer points goes first; equal points put the new trick first.
			if (lastTrick.points < t.points)
				trickName = lastTrick.name + " " + t.name;
			else
				trickName = t.name + " " + lastTrick.name;
			
			// Combined points are the sum plus half of it, cut to a whole number: 10 and 25 give
			// 35 + 17 = 52.
			float sum = t.points + lastTrick.points;
			trickPoints = sum + (int)(sum * 0.5f);
			// The last trick's points and counts were already added, so they are taken out again
			// and the combined trick replaces them; showTrickText then adds 52 in the example.
			trickComboPoints -= lastTrick.points;
			removeTrickonMap(lastTrick.name, tricksCount);
			removeTrickonMap(lastTrick.name, allTricks);
		}
		CountTricks(trickName);
		lastTrick = t;
		
		if (t.name == "Backflip")
		{
			// Flip direction depends on the travel side, so the same trick turns the rider the
			// same way relative to its motion.
			if (isLeft)
				doBackflipAnimation(t, -360);
			else
				doBackflipAnimation(t, 360);
		}

		if (t.name == "Frontflip")
		{
			if (isLeft)
				doBackflipAnimation(t, 360);
			else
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
		if (t.name == "Kickflip")
		{
			animator.SetBool("isKickflip", true);
			DOVirtual.DelayedCall(t.delay, () =>
			{
				animator.SetBool("isKickflip", false);
			});
		}

		if (t.name == "Hellflip")
		{
			doAnimation(t.delay, "isHellflip");
		}

		if (t.name == "Fs Pop Shove-it")
		{
			doSkateFlipRotation(t, 360);
		}

		if (t.name == "360 Varial Flip")
		{
			doVarialFlip(t, 360);
		}

		if (t.name == "Crazy Backflip")
		{
			if (isLeft)
				doBackflipAnimation(t, -1800);
			else
				doBackflipAnimation(t, 1800);
		}

		Debug.Log(t.name);

		if (t.name == "Where's my board")
		{
			var lastX = transform.GetChild(1).transform.position.x;
			doAnimation(t.delay, "isKickflip");
			// Child 1, the part the skate-flip tricks spin, moves 15 units right over half the
			// trick time, jumps to x = -15 and slides back to its old x over the other half.
			transform.GetChild(1).DOMoveX(15, t.delay / 2).SetRelative().OnComplete(() =>
			{
				transform.GetChild(1).transform.position = new Vector2(-15, transform.GetChild(1).transform.position.y);
				transform.GetChild(1).DOMoveX(lastX, t.delay / 2);
			});
		}

		if (t.name == "Forgot my board")
		{
			// The character spins during the first half of the trick, then child 1 spins during
			// the second half through its half-time delay.
			transform.GetChild(2).GetChild(0).DOLocalRotate(new Vector3(0, 0, 360), t.delay / 2, RotateMode.FastBeyond360).SetRelative();
			transform.GetChild(1).DORotate(new Vector3(0, 0, 360), t.delay / 2, RotateMode.FastBeyond360).SetRelative().SetDelay(t.delay / 2);
		}

		if (t.name == "Handstand Flip")
		{
			// Child 2 turns half a turn in one second, the kickflip pose plays, and after a
			// one-second delay it turns another half, a full turn in all.
			transform.GetChild(2).DOLocalRotate(new Vector3(0, 0, 180), 1, RotateMode.FastBeyond360).SetRelative().SetEase(Ease.Linear).OnComplete(() =>
			{
				doAnimation(t.delay / 3, "isKickflip");
				transform.GetChild(2).DOLocalRotate(new Vector3(0, 0, 180), .5f, RotateMode.FastBeyond360).SetRelative().SetDelay(1f);

			});
		}


		// Trick time in seconds becomes frames at 60 per second: a delay of 1.5 gives 90 frames.
		float nextTime = t.delay * 60;
		if (doubleTrick)
		{
			// A double trick keeps whichever remaining time is longer, so the pair ends with the
			// slower of the two.
			if (nextTime > trickDelay)
				trickDelay = (int)nextTime;
		}
		else
			trickDelay = (int)nextTime;
		showTrickText(t, trickPoints);
		DOVirtual.DelayedCall(t.delay, () =>
		{
			SoundMananger.instance.Play("TrickCompleted");
		});
		// Setting this to 0 lets a landing tap through again from the next frame, once trickDelay
		// has also run out.
		landingTimeDelay = 0;
	}

	void doVarialFlip(Trick t, int rotation)
	{
		// The kickflip pose runs for a fixed 0.4 s while child 1 spins for the whole trick time.
		doAnimation(0.4f, "isKickflip");
		doSkateFlipRotation(t, 360);
	}

	void doAnimation(float delay, string anim)
	{
		animator.SetBool(anim, true);
		DOVirtual.DelayedCall(delay, () =>
		{
			animator.SetBool(anim, false);
		});
	}

	void CountTricks(string trickName)
	{
		addTrickonMap(trickName, tricksCount);
		addTrickonMap(trickName, allTricks);
		// The combo text is rebuilt from the per-jump counts each time, so a double trick's
		// removed entry vanishes from it.
		trickCombo = fillStringWithTricks(string.Empty, tricksCount);
	}

	/// <summary>
	/// Joins entries with " + " in the dictionary's enumeration order and adds " x n" for counts
	/// above one: Kickflip twice and Backflip once give "Kickflip x 2 + Backflip".
	/// </summary>
	string fillStringWithTricks(string trickString, Dictionary<string, int> tricksMap)
	{
		foreach (KeyValuePair<string, int> trick in tricksMap)
		{
			string key = trick.Key;
			if (trick.Value > 1)
				key += " x " + trick.Value;
			if (trickString == string.Empty)
				trickString = key;
			else
				trickString += " + " + key;
		}
		return trickString;
	}

	void addTrickonMap(string trickName, Dictionary<string, int> tricksMap)
	{
		if (!tricksMap.ContainsKey(trickName))
			tricksMap.Add(trickName, 1);
		else
			tricksMap[trickName]++;
	}

	/// <summary>
	/// A missing name is ignored; a count of 1 removes the entry rather than leaving a zero.
	/// </summary>
	void removeTrickonMap(string trickName, Dictionary<string, int> tricksMap)
	{
		if (!tricksMap.ContainsKey(trickName))
			return;
		if (tricksMap[trickName] > 1)
			tricksMap[trickName]--;
		else
			tricksMap.Remove(trickName);
	}

	void showTrickText(Trick t, float trickPoints)
	{
		// The floating text above the rider (Update keeps it 1.2 units above) fades in, turns from
		// red to green over the trick time less 0.5 s, then shrinks away with a light haptic.
		trickTextMesh.gameObject.SetActive(true);
		trickTextMesh.text = t.name;
		trickTextMesh.transform.DOKill();
		trickTextMesh.GetComponent<MeshRenderer>().material.DOFade(1, 0.1f).OnComplete(() =>
		{
			trickTextMesh.transform.localScale = new Vector2(0.08f, 0.08f);
			trickTextMesh.GetComponent<MeshRenderer>().material.color = new Color(1, 0, 0, 1);
			trickTextMesh.GetComponent<MeshRenderer>().material.DOBlendableColor(new Color(0, 1, 0, 1), t.delay - 0.5f).SetEase(Ease.Linear).SetDelay(0.4f).OnComplete(() =>
			{
				trickTextMesh.transform.DOScale(new Vector3(0, 0, 0), 0.5f);
				MMVibrationManager.Haptic(HapticTypes.LightImpact);
			});
		});
		trickComboPoints += trickPoints;
		// Every trick, double ones included, raises the multiplier by one, so two tricks in a jump
		// double the combo at landing.
		multiplier++;
		if (multiplier > 1)
			comboPointsText.GetComponent<Text>().text = trickComboPoints + " x " + multiplier;
		else
			comboPointsText.GetComponent<Text>().text = string.Empty + trickComboPoints;
		showTrickFeedback2(trickCombo, trickComboText, Color.green);

	}

	void doBackflipAnimation(Trick t, int rotation)
	{
		// Rotations are relative and may pass 360 degrees, so -1800 gives five full turns of the
		// whole rider.
		transform.DORotate(new Vector3(0, 0, rotation), t.delay, RotateMode.FastBeyond360).SetRelative();
	}

	void doSkateFlipRotation(Trick t, int rotation)
	{
		transform.GetChild(1).DOLocalRotate(new Vector3(0, 0, rotation), t.delay, RotateMode.FastBeyond360).SetRelative();
	}


	// Update is called once per frame
	void Update()
	{
		// The record sound waits for the way down and plays at most once, since
		// playedHighscoreSound is never cleared.
		if (madeNewHighscore)
		{
			if (rb.velocity.y < 0)
			{
				if (!playedHighscoreSound)
					SoundMananger.instance.Play("Highscore");
				madeNewHighscore = false;
				playedHighscoreSound = true;
			}
		}
		// Height and score records are written to PlayerPrefs as soon as they are passed, not at
		// the end of the run.
		if (transform.position.y > maxHeigth)
		{
			maxHeigth = transform.position.y;
			if (maxHeigth > maxHeigthRecord)
			{
				maxHeigthRecord = maxHeigth;
				PlayerPrefs.SetFloat("maxHeigthRecord", maxHeigthRecord);
				PlayerPrefs.Save();
				madeNewHighscore = true;
			}
		}
		if (currentScore > scoreRecord)
		{
			scoreRecord = currentScore;
			PlayerPrefs.SetFloat("scoreRecord", scoreRecord);
			PlayerPrefs.Save();
			madeNewHighscore = true;
		}

		recordLine.transform.position = new Vector3(0, maxHeigthRecord, 0);
		currentLine.transform.position = new Vector3(0, maxHeigth, 0);
		altitudeText.GetComponent<Text>().text = string.Empty + (int)transform.position.y;
		maxAltitudeText.GetComponent<Text>().text = string.Empty + (int)maxHeigth;
		maxAltitudeRecordText.GetComponent<Text>().text = string.Empty + (int)maxHeigthRecord;
		currentScoreText.text = string.Empty + currentScore;
		currentScoreTextRecord.text = string.Empty + scoreRecord;
		currentLine.SetActive(started);
		recordLine.SetActive(started);
		// Gesture tracking runs even before the start tap and after the run has ended; DoSpecial
		// rejects those cases itself.
		checkSpecialInput();
		if (trickDelay <= 0)
		{
			doubleTrick = false;
		}

		// Once the current best height reaches the record, only the record line stays shown.
		if (maxHeigthRecord <= maxHeigth)
			currentLine.SetActive(false);
		if (!started)
		{
			if (Input.GetMouseButtonDown(0))
			{
				tapToStart.gameObject.SetActive(false);
				// The start tap places the rider at x = -2.86, the same x the left wall collision
				// snaps to, and turns it to -90 degrees.
				transform.position = new Vector2(-2.86f, halfpipeHeight + halfpipeHeightOffset);
				transform.DORotate(new Vector3(0, 0, -90), 0.05f);
				started = true;
				rb.gravityScale = 1f;
			}
			return;
		}

		trickTextMesh.transform.position = new Vector2(transform.position.x, transform.position.y + 1.2f);
		trickDelay--;
		// Computed before the gameEnded check, so trickDelay keeps counting down after death while
		// the rest of Update stops.
		inAir = transform.position.y > halfpipeHeight;
		if (gameEnded)
			return;

		// When the landing window runs out, the landing pose goes back to the air sprite.
		if (landingTime == 0)
		{
			transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = airSprite;
		}

		if (inAir)
		{
			// In the air only vertical movement is left, so the rider rises and falls on one x.
			rb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
			if (isInHalf)
			{
				isInHalf = false;
				firstJump = false;
				transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = airSprite;
				// The launch frame turns the direction around, so the next touch of the pipe rolls
				// the other way.
				isLeft = !isLeft;

				SoundMananger.instance.Play("Ollie", 1.1f);
				SoundMananger.instance.Play("Rolamento", 2);
				halfPipeSound.source.Stop();


				if (needtoShowTutorial && Tutorial.instance.secondTutorialEnded && !Tutorial.instance.tutorialEnded && Tutorial.firstAirTutorialShowed)
					DOVirtual.DelayedCall(0.3f, showAirTutorial);

				if (needtoShowSpecialTutorial && isSpecialReady())
					DOVirtual.DelayedCall(0.1f, showSpecialTutorial);

			}

			// The fall is capped at descentSpeedLimit, and the horizontal speed is set to 0 at the
			// same time.
			if (rb.velocity.y < -descentSpeedLimit)
				rb.velocity = new Vector2(0, -descentSpeedLimit);

			// At the top of the jump the sprite is mirrored once; canFlip is set true again on
			// landing.
			if (rb.velocity.y < 0 && canFlip && !firstJump)
			{
				flipSprite();
				canFlip = false;
				if (needtoShowTutorial && Tutorial.instance.secondTutorialEnded && !Tutorial.instance.tutorialEnded && !Tutorial.firstAirTutorialShowed)
				{
					showAirTutorial();
				}
			}

			if (rb.velocity.y < 0 && !firstJump && canShowlandingTutoAgain && needtoShowTutorial && !Tutorial.instance.tutorialEnded && !Tutorial.hasShowFirstJump)
			{
				float tutoHeight = 1;
				// In the landing tutorial the game pauses once the rider falls within 1 unit above
				// halfpipeHeight.
				if (transform.position.y < halfpipeHeight + tutoHeight)
				{
					Time.timeScale = 0;
					Tutorial.instance.showLandingTutorial(onLandingTutorialDismissed);
					needtoShowTutorial = false;
					halfPipeSound.source.Stop();
					canShowlandingTutoAgain = false;
				}
			}

			// A hold counts only when not paused, with no trick running and no lock-out;
			// landingTime gets 100 frames and the lock-out 250 by default.
			if (Input.GetMouseButton(0) && landingTimeDelay < 0 && Time.timeScale == 1 && trickDelay <= 0)
			{
				transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = landSprite;
				landingTime = landingTimeFrames;
				landingTimeDelay = landingTimeDelayFrames;
			}

			// Both counters fall on every air frame, so a landing tap on the tap frame leaves
			// landingTime at 99, and with defaults a perfect landing must come while it is still
			// above 90.
			landingTime--;
			landingTimeDelay--;
		}
		else
		{
			// This block runs only on the first rolling frame after a jump, so CheckLanding is
			// called once per touch of the pipe.
			if (!isInHalf)
			{
				canFlip = true;
				transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = normalSprite;
				if (!gameEnded)
				{
					halfPipeSound = SoundMananger.instance.Play("HalfPipe");
				}
				CheckLanding();
				canShowlandingTutoAgain = true;
			}
			// A tap's window never lasts into the next jump, and the lock-out of 0 lets a tap
			// through from the second air frame.
			landingTime = -1;
			landingTimeDelay = 0;
			rb.constraints = RigidbodyConstraints2D.FreezeRotation;
			// The first rolling frame only sets the angle and returns; velocity along the rider's
			// right axis is set from the next frame on.
			if (isLeft)
			{
				if (!isInHalf)
				{
					rb.rotation = -90;
					isInHalf = true;
					return;
				}
				rb.velocity = transform.right * (speed + acc);
			}
			else
			{
				if (!isInHalf)
				{
					rb.rotation = 90;
					isInHalf = true;
					return;
				}
				rb.velocity = transform.right * -(speed + acc);
			}
			isInHalf = true;
		}
	}

	private void showSpecialTutorial()
	{
		Time.timeScale = 0;
		Tutorial.instance.showSpecialTutorial(onSpecialTutorialDismissed);
		transform.DOKill();
		int rotation = 90;
		if (isLeft) rotation = -90;
		// The paused view shows the rider at its side angle of plus or minus 90 degrees and child
		// 1 with no rotation, not caught halfway through a tween.
		transform.rotation = Quaternion.Euler(0, 0, rotation);
		transform.GetChild(1).transform.DOKill();
		transform.GetChild(1).transform.rotation = new Quaternion();


	}

	void checkSpecialInput()
	{
		// The press point is the start of a possible special gesture; 100 pixel moves from it set
		// the traveled flags.
		if (Input.GetMouseButtonDown(0))
			startPos = Input.mousePosition;
		if (Input.GetMouseButton(0))
		{
			if (Input.mousePosition.x - startPos.x > 100)
				traveledRight = true;
			if (Input.mousePosition.x - startPos.x < -100)
				traveledLeft = true;

			if (Input.mousePosition.y - startPos.y > 100)
				traveledUp = true;
			if (Input.mousePosition.y - startPos.y < -100)
				traveledDown = true;
		}
		if (Input.GetMouseButtonUp(0))
		{
			// A special is a drag of more than 100 pixels that is released back at or past the
			// start point: press at x 500, drag to 620, let go at 480 gives special 0. Only the
			// first matching direction fires, in the order right, left, up, down.
			if (traveledRight && Input.mousePosition.x <= startPos.x)
			{
				Debug.Log("SPECIAL");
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

	void DoSpecial(int specialType)
	{
		// Like swipe tricks, no special while rolling or after the run has ended.
		if (!isSpecialReady() || isInHalf || gameEnded)
			return;
		// Stricter than the swipe rule: the previous trick's frame count must be below 0, not just
		// 0.
		if (trickDelay >= 0)
			return;
		Tutorial.instance.notifySpecialSwipe();
		// Using the special empties the meter at once, and the fill bar animates down to match.
		specialPoints = 0;
		specialBar.DOKill();
		specialBar.color = Color.yellow;
		specialBar.gameObject.transform.parent.parent.DOPunchScale(new Vector2(1.2f, 1.2f), 0.5f, 10, 1);
		SoundMananger.instance.Play("Special");
		specialBar.DOFillAmount(0f, 0.5f);
		List<Trick> specialTricks = TrickManager.instance.getSpecialTricks();
		// specialType is 0 to 3 from checkSpecialInput, so the list must hold at least four
		// entries.
		Trick t = specialTricks[specialType];
		Debug.Log(t);
		if (t != null)
		{
			MakeTrick(t);
		}
	}

	bool isSpecialReady()
	{
		// Regular landings add 1 and perfect ones 2, so ten regular or five perfect landings fill
		// it.
		return specialPoints >= 10;
	}

	void showAirTutorial()
	{
		airTutoJump++;
		// The second call only counts and returns, so that time no tutorial is shown.
		if (airTutoJump == 2)
			return;
		Time.timeScale = 0;
		Tutorial.instance.showAirTutorial(onAirTutorialDismissed);
		transform.DOKill();
		int rotation = 90;
		if (isLeft) rotation = -90;
		transform.rotation = Quaternion.Euler(0, 0, rotation);
		transform.GetChild(1).transform.DOKill();
		transform.GetChild(1).transform.rotation = new Quaternion();


	}

	void CheckLanding()
	{
		if (!firstJump)
		{
			// A landing counts only with the tap window still open and no trick running; otherwise
			// the run ends, except during the landing tutorial step, which pauses and forces a
			// landing.
			if (landingTime > 0 && trickDelay <= 0)
			{
				MakeLanding();
				if (finishedFirstLandingTutorial)
					Tutorial.instance.nextStep();
			}
			else
			{
				if (needtoShowTutorial && !Tutorial.instance.tutorialEnded && Tutorial.hasShowFirstJump && !Tutorial.instance.secondTutorialEnded)
				{
					Time.timeScale = 0;
					Tutorial.instance.showLandingTutorial(onLandingTutorialDismissed);
					forceLanding = true;
					needtoShowTutorial = false;
					halfPipeSound.source.Stop();
					canShowlandingTutoAgain = false;

				}
				else
				{
					die();
				}

			}
		}
	}

	void onLandingTutorialDismissed()
	{
		// A large window makes the next CheckLanding pass, and as it is above the perfect
		// threshold that landing counts as perfect.
		landingTime = 999999;
		if (forceLanding)
			MakeLanding();
		// Tutorial.nextStep in CheckLanding starts only after this half-second delay.
		DOVirtual.DelayedCall(0.5f, () =>
		{
			finishedFirstLandingTutorial = true;
		});
		needtoShowTutorial = true;
	}

	void onAirTutorialDismissed()
	{
		needtoShowTutorial = true;
	}

	void onSpecialTutorialDismissed()
	{
		needtoShowSpecialTutorial = false;
		PlayerPrefs.SetInt("needToShowSpecialTutorial", 1);
		PlayerPrefs.Save();
		FacebookSdkManager.LogCompletedTutorialEvent("SpecialTutorial", true);
	}

	void MakeLanding()
	{
		if (needtoShowTutorial && Tutorial.instance.tutorialEnded)
		{
			needtoShowTutorial = false;
			Tutorial.isInTutorial = false;
			PlayerPrefs.SetInt("needToShowTutorial", 1);
			PlayerPrefs.Save();
			FacebookSdkManager.LogCompletedTutorialEvent("BasicTutorial", true);
		}

		jumps++;
		acc += jumpAccIncrement;
		// Read before the meter is raised, so the flashing and sound below happen only on the
		// landing that first makes the special ready.
		bool showSpecial = specialPoints < 10;
		int extraPoints = 1;
		// With defaults, landingTime above 90 means the landing came within about the first 9 air
		// frames after the tap.
		if (landingTime > landingTimeFrames - perfectLandingTime)
		{
			// Turning the particles off and on again restarts them even when they are still
			// playing.
			perfectLandingParticles.SetActive(false);
			perfectLandingParticles.SetActive(true);
			totalPerfectLandings++;
			// A perfect landing adds 2.5 + 5 = 7.5 speed, so at speed 15 the total shows 1.5X.
			acc += jumpAccIncrementPerfectLandingBonus;
			showTrickFeedback("Perfect Landing", trickText, Color.green);
			trickComboText.GetComponent<Text>().text += " + Perfect Landing";
			extraPoints = 2;
			SoundMananger.instance.Play("PerfectLanding");
			MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
			if (!Tutorial.isInTutorial)
				specialPoints += 2;
		}
		else
		{
			MMVibrationManager.Haptic(HapticTypes.LightImpact);
			SoundMananger.instance.Play("RegularLanding");
			if (!Tutorial.isInTutorial)
				specialPoints++;
		}
		if (showSpecial && isSpecialReady())
		{
			specialBar.gameObject.transform.parent.parent.DOPunchScale(new Vector2(1.2f, 1.2f), 0.5f, 10, 1);
			specialBar.DOColor(Color.white, 0.4f).SetLoops(-1, LoopType.Yoyo);
			SoundMananger.instance.Play("Special");
		}
		specialBar.DOFillAmount(specialPoints / 10f, 0.5f);
		// Per-jump counts start over, while allTricks keeps the whole run for the end screen.
		tricksCount = new Dictionary<string, int>();
		// Two tricks worth 30 points in total with a perfect landing give 30 * 2 * 2 = 120.
		float totalPoints = trickComboPoints * multiplier * extraPoints;
		currentScore += totalPoints;
		comboPointsText.GetComponent<Text>().text = string.Empty + totalPoints;
		// No tricks or one trick gives small claps only when combo text is shown, two or three
		// tricks give medium claps and four or more give big claps.
		if (multiplier <= 1)
		{
			if (trickComboText.GetComponent<Text>().text != string.Empty)
				SoundMananger.instance.Play("SmallClaps");
		}
		else if (multiplier < 4)
		{
			SoundMananger.instance.Play("MediumClaps");
		}
		else
		{
			SoundMananger.instance.Play("BigClaps");

		}
		// The combo state is cleared at once, so a trick right after the next launch opens a new
		// combo; the texts fly to the score 0.4 s later.
		trickCombo = string.Empty;
		trickComboPoints = 0;
		multiplier = 0;
		DOVirtual.DelayedCall(0.4f, () =>
		{
			OnComboEnded(comboPointsText);
			OnComboEnded(trickComboText);

		});
	}

	void die()
	{
		if (!gameEnded)
		{
			MMVibrationManager.Haptic(HapticTypes.Failure);
			trickTextMesh.gameObject.SetActive(false);
			OnComboDropped(comboPointsText);
			OnComboDropped(trickComboText);
			//do death
			SwipeManager.OnSwipeDetected -= OnSwipeDetected;
			SoundMananger.instance.Play("Cair");
			string[] ouchs = { "Ouch1", "Ouch2", "Ouch3", "Pain" };
			SoundMananger.instance.Play("Death");
			DOVirtual.DelayedCall(0.4f, () =>
			{
				SoundMananger.instance.Play(ouchs[UnityEngine.Random.Range(0, ouchs.Length)], UnityEngine.Random.Range(0.8f, 1.6f));
			});
			halfPipeSound.source.Stop();
			gameEndedScreen.transform.GetChild(0).GetComponent<Image>().DOFade(.8f, 0.5f).SetDelay(2).OnStart(() => gameEndedScreen.SetActive(true));
			FacebookSdkManager.LogEvent("Score", currentScore);
			// The end screen's Text children are used by index, so their order in its hierarchy
			// must stay as these indexes expect.
			Text[] texts = gameEndedScreen.GetComponentsInChildren<Text>();
			texts[1].text = string.Empty + (int)currentScore;
			texts[2].text = string.Empty + (int)scoreRecord;
			// Update has already raised the record to the current score, so equality means this
			// run set or tied the best; a run without points sets none.
			bool hasMadeNewRecord = currentScore > 0 && currentScore >= scoreRecord;
			texts[3].gameObject.SetActive(hasMadeNewRecord);
			if (hasMadeNewRecord)
				FacebookSdkManager.LogEvent("Best Score", scoreRecord);
			texts[5].text = string.Empty + (int)maxHeigth;
			texts[7].text = string.Empty + getTotalSpeed();
			string allTricksText = fillStringWithTricks(string.Empty, allTricks);
			if (totalPerfectLandings > 0)
				allTricksText += " + Perfect Landing x " + totalPerfectLandings;
			texts[8].text = allTricksText;
			confetti.SetActive(hasMadeNewRecord);
			gameEnded = true;
			// The character is taken off the rider and its own rigidbody is simulated, so it falls
			// on its own while the rider gets a push of 4 along its right axis.
			character.transform.parent = null;
			character.GetComponent<Rigidbody2D>().simulated = true;
			rb.velocity = transform.right * 4;
		}
	}

	void OnCollisionEnter2D(Collision2D col)
	{
		if (gameEnded)
			return;
		// Hitting the bottom on the side of travel turns the rider flat over 0.16 s; hitting the
		// other side turns it to the wall angle, snaps x to that wall and sets the rolling speed.
		if (col.gameObject.name == "LeftBottom")
		{
			if (isLeft)
			{
				transform.DORotate(new Vector3(0, 0, 0), 0.16f).SetEase(Ease.Linear);
			}
			else
			{
				transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = landSprite;
				transform.DORotate(new Vector3(0, 0, -90), 0.06f).SetEase(Ease.Linear).OnComplete(() =>
				 {
					 transform.position = new Vector2(-2.86f, transform.position.y);
					 float totalSpeed = speed + acc;
					 rb.velocity = -transform.right * totalSpeed;
				 });
			}
		}
		if (col.gameObject.name == "RightBottom")
		{
			if (!isLeft)
			{
				transform.DORotate(new Vector3(0, 0, 0), 0.16f).SetEase(Ease.Linear);
			}
			else
			{
				transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite = landSprite;
				transform.DORotate(new Vector3(0, 0, 90), 0.06f).SetEase(Ease.Linear).OnComplete(() =>
					 {
						 transform.position = new Vector2(2.86f, transform.position.y);
						 float totalSpeed = speed + acc;
						 rb.velocity = transform.right * totalSpeed;
					 });
			}
		}
	}

	void showTrickFeedback(string text, GameObject textfield, Color color)
	{
		Vector3 initPos = textfield.transform.position;
		textfield.SetActive(true);
		textfield.GetComponent<Text>().color = color;
		textfield.GetComponent<Text>().DOFade(0, 0);
		textfield.GetComponent<Text>().text = text;
		textfield.GetComponent<Text>().DOFade(1, 0.4f).OnComplete(() =>
		{
			// After a one-second delay the text flies to the speed readout and shrinks;
			// SetUpdate(true) lets it run while Time.timeScale is 0.
			textfield.GetComponent<Text>().rectTransform.DOMove(new Vector2(currentSpeedText.transform.position.x, currentSpeedText.transform.position.y), 0.5f).SetDelay(1).SetUpdate(true);
			textfield.GetComponent<Text>().rectTransform.DOScale(new Vector2(0, 0), 0.6f).SetDelay(1).OnComplete(() =>
			{
				textfield.SetActive(false);
				// The speed readout pulses only when it is at rest, scale 1, and not already
				// pulsing, so overlapping feedback does not stack.
				if (currentSpeedText.transform.localScale.x == 1 && canAnimSpeedText)
				{
					canAnimSpeedText = false;
					currentSpeedText.GetComponent<Text>().text = getTotalSpeed();
					currentSpeedText.transform.DOScale(1.2f, 0.3f).SetEase(Ease.InOutElastic).SetLoops(2, LoopType.Yoyo);
					currentSpeedText.GetComponent<Text>().DOColor(color, 0.5f).SetEase(Ease.InOutElastic).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
					{
						canAnimSpeedText = true;
					});
				}
				// Position and scale are put back so the same text object can be reused.
				textfield.transform.position = initPos;
				textfield.transform.localScale = new Vector2(1, 1);
			}).SetUpdate(true);

		});
	}

	string getTotalSpeed()
	{
		// Speed as a multiple of base speed with one decimal: speed 15 and acc 7.5 give "1.5X".
		return ((speed + acc) / speed).ToString("0.0") + "X";
	}

	void showTrickFeedback2(string text, GameObject textfield, Color color)
	{
		
		comboPointsText.SetActive(true);
		// Running tweens are killed and the default positions stored in Start are restored, since
		// OnComboEnded and OnComboDropped leave these texts moved and scaled to 0.
		comboPointsText.transform.DOKill();
		comboPointsText.transform.position = comboPointsTextDefaultPos;
		comboPointsText.transform.localScale = new Vector2(1, 1);


		Vector3 initPos = textfield.transform.position;
		textfield.transform.DOKill();
		textfield.transform.position = trickComboTextDefaultPos;
		textfield.transform.localScale = new Vector2(1, 1);
		textfield.SetActive(true);
		textfield.GetComponent<Text>().color = color;
		textfield.GetComponent<Text>().text = text;
		textfield.transform.DOPunchScale(new Vector2(1.05f, 1.05f), 0.45f, 10, 1);
	}

	void OnComboDropped(GameObject textfield)
	{
		textfield.GetComponent<Text>().color = Color.red;
		// On death the combo texts turn red and shrink instead of flying to the score.
		textfield.transform.DOScale(new Vector2(0, 0), 0.45f);
	}

	void OnComboEnded(GameObject textfield)
	{
		// At the end of a combo both texts move to the score text while shrinking to nothing.
		textfield.transform.DOMove(currentScoreText.transform.position, 0.5f);
		textfield.transform.DOScale(new Vector2(0, 0), 0.5f);
	}

	void flipSprite()
	{
		// Negating the x scale mirrors the rider and all its children.
		transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
	}
}
