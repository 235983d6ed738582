/*
 * Runs a one-time tutorial of five hint overlays, each shown with a darkening fade over the player
 * and a looping hand animation that runs on unscaled time. Callers use showLandingTutorial,
 * showAirTutorial or showSpecialTutorial, which store one shared dismissal callback and show the
 * next unshown hint, while static flags record what was shown. Update closes the first two hints
 * on a mouse press and the others once a notify method has flagged a swipe, then restores
 * timeScale to 1, runs the callback and hides the fade.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public enum PlayerSprite
{
	BOTTOM,
	READY,
    JUMP,
    MANUAL,
    TRICK,
    GRIND,
}

public class Tutorial : MonoBehaviour
{
	public GameObject firstJump;
	public GameObject secondJump;
    public GameObject thirdJump;
    public GameObject forthJump;
    public GameObject specialJump;
    public GameObject fade;

    /// <summary>
    /// Set by the first Start; every static show method reaches the hint objects through it, so
    /// none may run before that Start.
    /// </summary>
    public static Tutorial instance;

	public static bool hasShowFirstJump;
	private static bool hasShowSecondJump;

    private static bool hasShowThirdJump;
    private static bool hasShowFourthJump;
	public static bool isInTutorial;
	/// <summary>
	/// One shared callback, replaced by each show call that is given a non-null one; Update calls
	/// it on every dismissal, so it must be set before any hint can close.
	/// </summary>
	private static Action onTutorialDismissed;
	public bool secondTutorialEnded;
	/// <summary>
	/// Set when the fourth hint closes; it stops showLandingTutorial from showing the second hint
	/// afterwards.
	/// </summary>
	public bool tutorialEnded;
     
    private bool swipedRight;
    private bool swiped;
    public static bool firstAirTutorialShowed;

    private bool specialSwipe;

	// Use this for initialization
	void Start ()
	{
	    // A duplicate destroys its object and returns before the reset below, so only the
	    // surviving instance clears the static flags.
	    if (instance == null)
	    {
	        instance = this;
	        
	    }
	    else
	    {
            Destroy(gameObject);
	        return;
	    }

	    secondTutorialEnded = false;
		hasShowFirstJump = false;
		hasShowSecondJump = false;
        hasShowThirdJump = false;
        hasShowFourthJump = false;

        tutorialEnded = false;
	    swipedRight = false;
		isInTutorial = false;
	    firstAirTutorialShowed = false;
    }

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetMouseButtonDown(0))
		{
            // Checked together first so the callback runs once even if both hints are active.
            if (firstJump.gameObject.activeInHierarchy || secondJump.gameObject.activeInHierarchy)
            {
                Time.timeScale = 1f;
                onTutorialDismissed();
                instance.fade.SetActive(false);
            }

            if (firstJump.gameObject.activeInHierarchy)
            {
                firstJump.SetActive(false);
            }

            if (secondJump.gameObject.activeInHierarchy)
            {
                secondJump.SetActive(false);
                secondTutorialEnded = true;
            }
         }

        // swiped is cleared here, so the swipe that closes the third hint cannot also close the
        // fourth in the same frame.
        if (swiped && thirdJump.activeInHierarchy)
        {
            Time.timeScale = 1f;
            onTutorialDismissed();
            instance.fade.SetActive(false);
            thirdJump.SetActive(false);
            swiped = false;
        }

        if (swiped && forthJump.activeInHierarchy)
        {
            Time.timeScale = 1f;
            onTutorialDismissed();
            instance.fade.SetActive(false);
            tutorialEnded = true;
            forthJump.SetActive(false);
        }

        if (specialSwipe && specialJump.activeInHierarchy)
        {
            Time.timeScale = 1f;
            onTutorialDismissed();
            instance.fade.SetActive(false);
            specialJump.SetActive(false);
        }
        
	}

	/// <summary>
	/// First call shows the first hint, a later call the second unless the tutorial has ended, and
	/// calls after that only replace the stored callback; null is passed on so that stored callback
	/// is kept.
	/// </summary>
	public void showLandingTutorial(Action onTutorialDismissed)
	{
		Tutorial.onTutorialDismissed = onTutorialDismissed;
		if (!hasShowFirstJump)
		{
			showFirstJump(onTutorialDismissed: null);
		}
		else if(!tutorialEnded && !hasShowSecondJump)
		{
			showSecondJump();
		}
	}

    public void showAirTutorial(Action onTutorialDismissed)
    {
        Tutorial.onTutorialDismissed = onTutorialDismissed;
        if (!hasShowThirdJump)
        {
            showThirdJump();
        }
        else if (!hasShowFourthJump)
        {
            showFourthJump();
        }
    }

    /// <summary>
    /// No shown-once flag guards this hint, so every call shows it again; the hand is child 2.
    /// </summary>
    internal void showSpecialTutorial(Action onTutorialDismissed)
    {
        Tutorial.onTutorialDismissed = onTutorialDismissed;
        instance.specialJump.SetActive(true);
        DoFade();
        Transform hand = instance.specialJump.transform.GetChild(2);
        anim(hand);
        
    }

    /// <summary>
    /// Moves right 450 over 0.8 s, then up 70 and right 50 over 0.33 s, then left 500 and up 20
    /// from 1.11 s. After a 2 s pause it resets to the start and repeats while the hint is shown.
    /// SetUpdate(true) keeps it running while timeScale is paused.
    /// </summary>
    private static void anim(Transform hand)
    {
        Vector2 initPos = hand.transform.position;
        hand.DOMoveX(450f, 0.8f).SetUpdate(true).SetRelative().SetEase(Ease.Linear);
        hand.DOMoveY(70f, 0.33f).SetUpdate(true).SetRelative().SetDelay(0.8f).SetEase(Ease.Linear);
        hand.DOMoveX(50f, 0.33f).SetUpdate(true).SetRelative().SetDelay(0.8f).SetEase(Ease.Linear);
        hand.DOMoveX(-500f, 1.110f).SetUpdate(true).SetRelative().SetDelay(1.11f);
        // Per cycle the hand returns to its start x (450 + 50 - 500) but ends 90 higher, which the
        // reset to initPos undoes; this tween ends at 2.11 s, and the 2 s wait lets the X tween
        // ending at 2.22 s finish.
        hand.DOMoveY(20f, 1f).SetUpdate(true).SetRelative().SetDelay(1.11f).OnComplete(() =>
        {
            DOVirtual.DelayedCall(2f, () =>
            {
                hand.transform.position = initPos;
                if (hand.gameObject.activeInHierarchy)
                    anim(hand);
            }, true);
        });
    }

    /// <summary>
    /// isInTutorial is set true only here; an empty text keeps the hint's own Text.
    /// </summary>
    public static void showFirstJump(string text = "", Action onTutorialDismissed = null)
	{
		isInTutorial = true;
        hasShowFirstJump = true;
		instance.firstJump.SetActive(true);
        DoFade();
		if (text != string.Empty)
		{
			instance.firstJump.GetComponentInChildren<Text>().text = text;
		}
	    if (onTutorialDismissed != null)
	    {
	        Tutorial.onTutorialDismissed = onTutorialDismissed;
	    }
        doManualHandAnim(instance.firstJump);
	}

    public static void showSecondJump(Action onTutorialDismissed = null)
	{

		hasShowSecondJump = true;
		instance.secondJump.SetActive(true);
        DoFade();
        if (onTutorialDismissed != null)
		{
			Tutorial.onTutorialDismissed = onTutorialDismissed;
		}

	    doManualHandAnim(instance.secondJump);
    }

    /// <summary>
    /// Animates child 0 of the first or the second hint; it shrinks from 10.1 to 5 after 1 s, then
    /// restarts 2 s later while the hint is shown.
    /// </summary>
    private static void doManualHandAnim(GameObject hint)
    {
        // The scale is reset first so each repeat shrinks from 10.1 again.
        hint.transform.GetChild(0).transform.localScale = new Vector2(10.1f, 10.1f);
        hint.transform.GetChild(0).transform.DOScale(new Vector2(5f, 5f), 0.41f).SetUpdate(true).SetDelay(1f).OnComplete(() =>
        {
            DOVirtual.DelayedCall(2f, () =>
            {
                if (hint.activeInHierarchy)
                    doManualHandAnim(hint);
            }, true);

        });

    }

    private static void DoFade()
    {
        // Needs an object named Player in the scene to centre the fade on.
        GameObject player = GameObject.Find("Player");
        instance.fade.transform.position = player.transform.position;
        // Alpha is dropped to 0 before the fade object is shown, so it rises to 0.51 over 0.5 s
        // instead of appearing at its old alpha.
        instance.fade.GetComponent<SpriteRenderer>().DOFade(0, 0.01f).OnComplete(() =>
        {
            instance.fade.SetActive(true);
            instance.fade.GetComponent<SpriteRenderer>().DOFade(0.51f, 0.5f).SetUpdate(true);
        }).SetUpdate(true);
    }

    /// <summary>
    /// Each notify method records a swipe only while its hint is active, so a swipe made before a
    /// hint appears does not count.
    /// </summary>
    internal void notifySwipedRight()
    {
        if (thirdJump.gameObject.activeInHierarchy)
        {
            swipedRight = true;
        }
    }
    internal void notifySpecialSwipe()
    {
        if (specialJump.gameObject.activeInHierarchy)
        {
            specialSwipe = true;
        }
    }

    internal void notifySwipe()
    {
        if (thirdJump.gameObject.activeInHierarchy || forthJump.gameObject.activeInHierarchy)
        {
            swiped = true;
        }

    }

    public static void showThirdJump()
    {
        hasShowThirdJump = true;
        firstAirTutorialShowed = true;
        instance.thirdJump.SetActive(true);
        DoFade();
        // The hand slides 320 right each second and restarts from its start point without end.
        instance.thirdJump.transform.GetChild(1).transform.DOMoveX(320f, 1f).SetRelative().SetUpdate(true).SetLoops(-1);
    }

    public static void showFourthJump()
    {
        hasShowFourthJump = true;
        instance.forthJump.SetActive(true);
        DoFade();
        GameObject hand = instance.forthJump.transform.GetChild(1).gameObject;
        // The hand is hidden at once and shown by OnStart after the 5 s delay, then slides 350
        // down per loop.
        hand.transform.DOMoveY(-350f, 1f).SetUpdate(true).SetDelay(5f).SetRelative().OnStart(() =>
        {
            hand.SetActive(true);
        }).SetUpdate(true).SetLoops(-1);
        hand.SetActive(false);
    }

    /// <summary>
    /// Marks the next unshown landing hint as seen without displaying it; skipping the second also
    /// ends that stage.
    /// </summary>
    internal void nextStep()
    {
        if (!hasShowFirstJump)
        {
            hasShowFirstJump = true;
        }
        else if (!hasShowSecondJump)
        {
            hasShowSecondJump = true;
            secondTutorialEnded = true;
        }
    }
}
