/*
 * Drives the halfpipe scene, where a tap starts the rider rolling and launching from wall to wall.
 * Each test times its taps and swipes against the rider's height above Floor and its fall. Helpers
 * find each launch by the printed Ollie sound at pitch 1.10, and StartRun marks the hints done
 * unless a test asks for them.
 */
using UnityEngine;
using Xunit;

/// <summary>The halfpipe: launches, air tricks, timed landings, the special, records and hints.</summary>
public class SkateTests : GameTest
{
    private const float Floor = 2.65f;

    private static bool Falling => Player.GetComponent<Rigidbody2D>().velocity.y < 0;

    /// <summary>Starts a run, past the first-run hints unless asked for.</summary>
    private static void StartRun(bool hints = false)
    {
        if (!hints)
        {
            // A stored 1 marks a hint set as done. The hint test confirms this by seeing
            // needToShowTutorial go from 0 to 1 once the fourth hint's trick has landed.
            PlayerPrefs.SetInt("needToShowTutorial", 1);
            PlayerPrefs.SetInt("needToShowSpecialTutorial", 1);
        }

        Start("Skate");
        Run(2);
    }

    /// <summary>Starts a run and waits for the first launch.</summary>
    private void Launch(bool hints = false)
    {
        StartRun(hints);
        Tap();
        NextLaunch();
    }

    private void NextLaunch()
    {
        int launches = Count("sound Ollie 1.10");
        RunUntil(() => Count("sound Ollie 1.10") > launches);
    }

    /// <summary>Taps three frames before touching down, or thirty for a regular landing.</summary>
    private static void Land(bool perfect = true)
    {
        float frames = perfect ? 3 : 30;
        // Taps once the height above Floor is less than the distance the fall covers in that many
        // 1/60 s frames at its current speed. For example, falling at 12 units per second, a
        // perfect tap comes within 12 × 3 / 60 = 0.6 of the floor and a regular one within 6.
        RunUntil(() => Falling && Player.position.y - Floor < -Player.GetComponent<Rigidbody2D>().velocity.y * frames / 60);
        Tap();
        RunUntil(() => Player.position.y <= Floor);
        Run(1);
    }

    /// <summary>A kickflip at the top of the jump.</summary>
    private static void Kickflip()
    {
        RunUntil(() => Falling);
        Swipe(200, 0);
    }

    [Fact]
    public void ATapStartsTheRunThatRollsAndLaunchesFromWallToWall()
    {
        StartRun();
        Assert.True(Shown("TapToStart"));
        Tap();
        Assert.False(Shown("TapToStart"));
        RunUntil(() => Count("sound Ollie 1.10") == 1);
        Assert.Equal(1, Count("sound HalfPipe 1.00"));
        // The first launch is expected from x 2.86 and the next one, after a landing, from -2.86:
        // one wall, then the other.
        Assert.Equal(2.86f, Player.position.x);
        Assert.True(Player.position.y > Floor);
        Land();
        NextLaunch();
        Assert.Equal(-2.86f, Player.position.x);
    }

    [Fact]
    public void ASwipeInTheAirMakesTheTrickOfItsDirection()
    {
        Launch();
        Kickflip();
        Assert.Equal("Kickflip", GameObject.Find("TrickTextMesh").GetComponent<TextMesh>().text);
        Assert.Equal("Kickflip", Text("TrickCombo"));
        Assert.Equal("30", Text("ComboPoints"));
        Assert.Equal(1, Count("sound Woosh 1.00"));
        Run(30);
        Assert.Equal(1, Count("sound TrickCompleted 1.00"));
        // After the kickflip has completed, a diagonal swipe of -150 on both axes is expected to
        // add a second trick to the combo.
        Swipe(-150, -150);
        Assert.Equal("Kickflip + Fs Pop Shove-it", Text("TrickCombo"));
    }

    [Fact]
    public void TwoKindsWithinOneTricksWindowCombineAndTwoOfOneKindDoNot()
    {
        Launch();
        Kickflip();
        // A swipe of another kind while the kickflip still runs merges both into one named trick
        // worth 75 twice. Later, a second swipe of the kickflip's kind adds nothing to the combo.
        Swipe(-200, 0);
        Assert.Equal("Pop Shove-it Kickflip", Text("TrickCombo"));
        Assert.Equal("75 x 2", Text("ComboPoints"));

        Land();
        NextLaunch();
        Land();
        NextLaunch();
        Swipe(200, 0);
        Swipe(150, 150);
        Assert.Equal("Kickflip", Text("TrickCombo"));
        Assert.Equal("30", Text("ComboPoints"));
        Land();
        Run(1);
        Assert.Equal("360", Text("Score"));
    }

    [Fact]
    public void ATapJustBeforeTouchingDownIsAPerfectLandingAndAnEarlierOneARegularLanding()
    {
        Launch();
        Kickflip();
        Land();
        Run(1);
        Assert.Equal(1, Count("sound PerfectLanding 1.00"));
        Assert.Equal(1, Count("haptic HeavyImpact"));
        Assert.Equal("60", Text("Score"));
        // After the perfect landing and 150 frames the speed reads 1.5X. The later regular landing
        // adds 30 points but plays no perfect sound.
        Run(150);
        Assert.Equal("1.5X", Text("CurrentSpeed"));

        Kickflip();
        Land(perfect: false);
        RunUntil(() => Count("sound RegularLanding 1.00") == 1);
        Run(1);
        Assert.Equal("90", Text("Score"));
        Assert.Equal(1, Count("sound PerfectLanding 1.00"));
    }

    /// <summary>A kickflip landed perfectly, then a landing with no tap.</summary>
    private void ScoreAndFall()
    {
        Launch();
        Kickflip();
        Land();
        NextLaunch();
        // The next launch gets no tap, so its touchdown is a fall.
        RunUntil(() => Count("haptic Failure") == 1);
    }

    [Fact]
    public void TouchingDownWithoutATapEndsTheRun()
    {
        ScoreAndFall();
        float height = PlayerPrefs.GetFloat("maxHeigthRecord");
        Assert.Equal(1, Count("event Score 60"));
        Assert.Equal(1, Count("event Best Score 60"));
        Assert.Equal(1, Count("sound Cair 1.00"));
        Run(150);
        Assert.True(Shown("GameEnded"));
        Assert.Equal("60", Text("EndScore"));
        Assert.Equal("60", Text("EndRecord"));
        Assert.Equal("" + (int)height, Text("EndHeight"));
        Assert.Equal("1.5X", Text("EndSpeed"));
        Assert.Equal("Kickflip + Perfect Landing x 1", Text("EndTricks"));
        Assert.Equal(1, CountStarting("sound Ouch") + CountStarting("sound Pain"));
        Assert.True(Shown("Confetti"));
    }

    [Fact]
    public void TheScoreAndHeightRecordsAreKeptAcrossAStart()
    {
        ScoreAndFall();
        string height = Text("MaxAltitudeRecord");
        Start("Skate");
        Run(2);
        Assert.Equal("60", Text("ScoreRecord"));
        Assert.Equal(height, Text("MaxAltitudeRecord"));
    }

    /// <summary>A drag 150 px down and a release back at its start.</summary>
    private static void DragOutAndBack()
    {
        Down();
        Run(1);
        Program.Command("move 500 350");
        Run(1);
        Up();
        Run(1);
    }

    [Fact]
    public void TenLandingPointsChargeTheSpecialThatADragOutAndBackFiresInTheAir()
    {
        // Only the basic hints are marked done, so the special's hint still shows on a later
        // launch.
        PlayerPrefs.SetInt("needToShowTutorial", 1);
        Launch(hints: true);
        // Five perfect landings charge the special. The last landing waits for no further launch,
        // so the drag below comes before the next launch.
        for (int i = 0; i < 5; i++)
        {
            Land();
            if (i < 4)
                NextLaunch();
        }

        // The first drag fires the charged special in the air. The next launch then pauses on the
        // SpecialJump hint, thirty frames confirm that the pause holds, and the second drag
        // resumes time and fires the special again.
        DragOutAndBack();
        Assert.Equal(1, Count("sound Special 1.00"));
        NextLaunch();
        RunUntil(() => Time.timeScale == 0);
        Assert.True(Shown("SpecialJump"));
        Run(30);
        DragOutAndBack();
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("SpecialJump"));
        Assert.Equal("Crazy Backflip", Text("TrickCombo"));
        Assert.Equal(2, Count("sound Special 1.00"));
        Assert.Equal(1, PlayerPrefs.GetInt("needToShowSpecialTutorial"));
        Assert.Equal(1, Count("event CompletedTutorial ContentID=SpecialTutorial Success=True"));
    }

    [Fact]
    public void TheFirstRunHintsPauseUntilDismissedAndTheTutorialIsSavedAsDone()
    {
        Launch(hints: true);
        // Each hint stops time, and it is still stopped thirty frames later. The hints are
        // dismissed in turn by a tap, a tapped landing, a kickflip and a pop shove-it.
        RunUntil(() => Time.timeScale == 0);
        Assert.True(Shown("FirstJumpText"));
        Run(30);
        Assert.Equal(0, Time.timeScale);
        Tap();
        Assert.False(Shown("FirstJump"));
        RunUntil(() => Count("sound PerfectLanding 1.00") == 1);

        NextLaunch();
        RunUntil(() => Time.timeScale == 0);
        Assert.True(Shown("SecondJump"));
        Tap();
        Assert.Equal(2, Count("sound PerfectLanding 1.00"));

        NextLaunch();
        RunUntil(() => Time.timeScale == 0);
        Assert.True(Shown("ThirdJump"));
        Swipe(200, 0);
        Run(1);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("Kickflip", Text("TrickCombo"));
        Land();
        NextLaunch();
        Land();
        NextLaunch();
        RunUntil(() => Time.timeScale == 0);
        Run(30);
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("FourthJump"));
        Swipe(-200, 0);
        Run(1);
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("FourthJump"));
        Assert.Equal("Pop Shove-it", Text("TrickCombo"));
        Assert.Equal(0, PlayerPrefs.GetInt("needToShowTutorial"));
        Land();
        Run(2);
        Assert.Equal(1, PlayerPrefs.GetInt("needToShowTutorial"));
        Assert.Equal(1, Count("event CompletedTutorial ContentID=BasicTutorial Success=True"));

        // A tapped landing after the first hint passes the second over for good.
        PlayerPrefs.DeleteAll();
        Launch(hints: true);
        RunUntil(() => Time.timeScale == 0);
        Tap();
        NextLaunch();
        Land();
        NextLaunch();
        RunUntil(() => Shown("ThirdJump"));
        Swipe(200, 0);
        // This touchdown gets no tap, so the run ends with one Failure haptic and the second hint
        // never appears.
        RunUntil(() => Player.position.y <= Floor);
        Run(2);
        Assert.False(Shown("SecondJump"));
        Assert.Equal(1, Count("haptic Failure"));
    }

    [Fact]
    public void NoTrickComesOfADragTooShortOfASwipeOrOfASwipeWhileRollingOrOfASpecialNotCharged()
    {
        Launch();
        // A 30 pixel swipe is too short to be a trick. The drag 150 pixels right, released back at
        // its start, is the special's out-and-back gesture made with nothing charged.
        Swipe(30, 0);
        Down();
        Run(1);
        Program.Command("move 650 500");
        Run(1);
        Up();
        Run(1);
        Assert.Equal(0, Count("sound Special 1.00"));
        Land();
        // Land returns one frame after touchdown, so this swipe is made while rolling and plays no
        // Woosh.
        Swipe(200, 0);
        Assert.Equal(0, Count("sound Woosh 1.00"));
    }

    [Fact]
    public void TouchingDownWhileATrickRunsEndsTheRunDespiteATap()
    {
        Launch();
        // The backflip swipe comes less than 8 above Floor on the way down, so the trick is still
        // running at touchdown and the tap after it does not save the landing.
        RunUntil(() => Falling && Player.position.y < Floor + 8);
        Swipe(0, 200);
        Tap();
        RunUntil(() => Player.position.y <= Floor);
        Run(1);
        Assert.Equal(1, Count("haptic Failure"));
        Assert.Equal(0, Count("sound PerfectLanding 1.00") + Count("sound RegularLanding 1.00"));
    }
}
