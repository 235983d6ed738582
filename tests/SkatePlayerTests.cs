/*
 * Drives the runner scene and checks the course it builds, its jumps, tricks, grinds, manuals,
 * boosts, goal and losses. Results are read from printed sounds, events and haptics, UI texts and
 * PlayerPrefs. Course tests go through StartCourse, which saves progress past the tutorial and can
 * pin one track. Tutorial tests start from empty prefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The runner: courses and tutorial levels, jumps, tricks, grinds, manuals, boosts, the goal and falls.</summary>
public class SkatePlayerTests : GameTest
{
    private static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();

    /// <summary>Starts a course level past the tutorial; track picks every part, -1 draws them.</summary>
    private static void StartCourse(int level = 1, int track = -1)
    {
        // A tutorial level of 2 makes the start build a course instead of the tutorial level. A
        // stored level n shows as "Level n+1", so a stored 2 shows "Level 3".
        PlayerPrefs.SetInt("currentTutorialLevel", 2);
        PlayerPrefs.SetInt("currentLevel", level);
        Start("SkatePlayer");
        // The track is set after Start but before any frame runs, so a test can pin known parts,
        // while -1 leaves the parts to be drawn.
        Player.GetComponent<SkatePlayer>().testTrack = track;
        Run(2);
    }

    /// <summary>The course's parts from left to right, by their art.</summary>
    private static string[] Layout() => Engine.sceneObjects.Where(o => o.name == "Ground" && o.activeInHierarchy)
        .OrderBy(o => o.transform.position.x).Select(o => o.GetComponent<SpriteRenderer>().sprite.name).ToArray();

    private int Landings => Count("sound RegularLanding 1.00") + Count("sound PerfectLanding 1.00");

    private void Land()
    {
        int landings = Landings;
        RunUntil(() => Landings > landings);
    }

    [Fact]
    public void TheFirstStartBuildsTheTutorialLevelAndALaterOneTheSeededCourseOfItsLevel()
    {
        Start("SkatePlayer");
        Run(1);
        Assert.NotNull(GameObject.Find("SwipeTutorial"));
        Assert.Equal("Level 1", Text("Level"));

        StartCourse(level: 2);
        string[] layout = Layout();
        // Two starts of level 2 must give the same parts. The layout is one flat start, six drawn
        // parts and the goal, 1 + 6 + 1 = 8, with the goal at index 7.
        StartCourse(level: 2);
        Assert.Equal(layout, Layout());
        Assert.Equal(1 + 6 + 1, layout.Length);
        Assert.Equal(new[] { "Flat", "GoalPart" }, new[] { layout[0], layout[7] });
        Assert.Contains("SpikePart", layout);
        Assert.Equal("Goal: 100", Text("LevelGoal"));
        Assert.Equal("Goal: Score 100", Text("StartGoal"));
        Assert.Equal("Level 3", Text("Level"));
        Assert.Equal("Park", Find("Background").GetComponent<SpriteRenderer>().sprite.name);
        StartCourse(level: 1);
        Assert.DoesNotContain("SpikePart", Layout());
    }

    [Fact]
    public void TheFirstTapStartsTheRun()
    {
        StartCourse();
        Run(30);
        Assert.True(Shown("GameStart"));
        Assert.False(Shown("GameplayUI"));
        Assert.Equal(-10, Player.position.x);
        Tap();
        Assert.False(Shown("GameStart"));
        Assert.True(Shown("GameplayUI"));
        Assert.Equal(0, Count("sound Ollie 1.00"));
        Run(60);
        // The runner is at -10 before the tap and between -6.2 and -6 after 60 frames. That is
        // about 4 units in one second of 1/60 s frames, the base speed the boost test checks.
        Assert.InRange(Player.position.x, -6.2f, -6);
        Assert.True(Find("Background").transform.position.x < 0);
    }

    [Fact]
    public void ATapJumpsAndASecondJumpsAgainButNotAThird()
    {
        StartCourse(track: 0);
        Tap();
        Run(30);
        // The first tap only starts the run, so this tap is the first jump. The tap 20 frames
        // later jumps again in the air, and the one 10 frames after that is refused, which leaves
        // two Ollie sounds.
        Tap();
        Assert.True(Body.velocity.y > 0);
        Run(20);
        Tap();
        Run(10);
        Tap();
        Assert.Equal(2, Count("sound Ollie 1.00"));
        Land();
        Run(1);
        Assert.Equal("40", Text("Score"));
        Assert.Equal(1, Count("sound MediumClaps 1.00"));
        Tap();
        Land();
        Run(1);
        Assert.Equal("50", Text("Score"));
    }

    [Fact]
    public void ASwipedTrickScoresAfterItsDelayAndLandingBanksTheComboTimesItsTricks()
    {
        StartCourse(track: 0);
        Tap();
        Run(30);
        Tap();
        // The swipe adds nothing at once. The trick's points arrive about 30 frames later, and the
        // landing leaves the total as it was.
        Swipe(200, 0);
        Assert.Equal("20", Text("Score"));
        Run(30);
        Assert.Equal(1, Count("sound TrickCompleted 1.00"));
        Assert.Equal("80", Text("Score"));
        Land();
        Run(30);
        Assert.Equal("80", Text("Score"));
        Assert.Equal("Ollie + Kickflip", Text("TrickCombo"));
    }

    [Fact]
    public void LandingInTheMiddleOfATrickIsAFall()
    {
        StartCourse(track: 0);
        Tap();
        Run(30);
        Tap();
        // The swipe comes while falling faster than 5 units per second, so the backflip is still
        // running when the runner touches down.
        RunUntil(() => Body.velocity.y < -5);
        Swipe(0, 200);
        RunUntil(() => Count("haptic Failure") == 1);
        Assert.Equal(1, Count("event Level Lost: Fall"));
        Assert.Null(Find("Rider").transform.parent);
        Run(130);
        Assert.True(Shown("GameEndedLost"));
        Assert.Equal("Ollie + Backflip", Text("LostTricks"));
        Assert.Equal(0, Count("sound LevelLost 1.00"));
    }

    [Fact]
    public void HoldingOnARailGrindsAndHoldingOnTheGroundInAComboIsAManual()
    {
        StartCourse(track: 1);
        Tap();
        // A jump past x -3.5, with the button then held, puts the runner on the rail at height
        // 3.3. GrindLoop and the particles follow while the hold lasts.
        RunUntil(() => Player.position.x > -3.5f);
        Tap();
        Down();
        RunUntil(() => Count("sound Grind 1.00") == 1);
        Run(30);
        Assert.Equal(3.3f, Player.position.y);
        Assert.Equal(1, Count("sound GrindLoop 1.00"));
        Assert.True(Shown("GrindParticles"));
        RunUntil(() => Count("sound PerfectLanding 1.00") == 1);
        Run(2);
        Assert.Equal("Manual", GameObject.Find("TrickTextMesh").GetComponent<TextMesh>().text);
        Up();
        Run(10);
        Assert.Equal("Ollie x 2 + Grind + Manual", Text("TrickCombo"));
    }

    [Fact]
    public void ABoostSpeedsTheRunnerUp()
    {
        StartCourse(track: 2);
        Tap();
        RunUntil(() => Player.position.x > 3);
        // Inside the boost the x speed is expected to be 1.8 times the base 4, to three decimals.
        // Past x 11.5 it is back at 4.
        Assert.Equal(4 * 1.8f, Body.velocity.x, 3);
        RunUntil(() => Player.position.x > 11.5f);
        Assert.Equal(4, Body.velocity.x, 3);
    }

    [Fact]
    public void ReachingTheGoalClearsATutorialLevelAndLoadsTheNextLevel()
    {
        Start("SkatePlayer");
        Run(2);
        Tap();
        // The tutorial level pauses on its ThirdJump hint, and the kickflip swipe that dismisses
        // it is enough to reach a win.
        RunUntil(() => Shown("ThirdJump"));
        Swipe(200, 0);
        RunUntil(() => Count("sound LevelWin 1.00") == 1);
        Assert.Equal(2, PlayerPrefs.GetInt("currentTutorialLevel"));
        Assert.Equal(1, Count("event AchievedLevel Level=Level: 1"));
        Assert.Equal(1, Count("haptic Success"));
        RunUntil(() => Find("GameStart").activeSelf);
        Run(1);
        Assert.Null(GameObject.Find("SwipeTutorial"));
        Assert.Equal("Level 2", Text("Level"));
    }

    [Fact]
    public void ReachingTheGoalOfACourseWithEnoughPointsClearsItAndShortOfThemLosesIt()
    {
        StartCourse(track: 0);
        Tap();
        Run(30);
        // Two taps and a kickflip give 80 points, enough for this level's goal. The rerun below
        // makes only the starting tap and reaches the goal short of it.
        Tap();
        Swipe(200, 0);
        RunUntil(() => Count("sound LevelWin 1.00") == 1);
        // Winning moves the stored level from 1 to 2 and saves 80 as the score record. The losing
        // run below puts the level back to 1, which shows as "Level 2 Failed", and leaves the
        // record as it is.
        Assert.Equal(2, PlayerPrefs.GetInt("currentLevel"));
        Assert.Equal(80, PlayerPrefs.GetFloat("scoreRecord"));
        Run(240);
        Assert.True(Shown("GameEndedWin"));
        Assert.Equal("80", Text("WinScore"));
        Assert.True(Shown("WinNewRecord"));
        Assert.True(Shown("Confetti"));

        StartCourse(track: 0);
        Assert.Equal("80", Text("ScoreRecord"));
        Tap();
        RunUntil(() => Count("sound LevelLost 1.00") == 1);
        Assert.Equal(1, Count("event Level Lost: Points"));
        Assert.Equal(1, PlayerPrefs.GetInt("currentLevel"));
        Assert.Equal(80, PlayerPrefs.GetFloat("scoreRecord"));
        Run(60);
        Assert.Equal("Level 2 Failed", Text("LevelFailed"));
        Assert.True(Shown("LevelFailed"));
    }

    [Fact]
    public void ASpikeOrAFallOutOfBoundsEndsTheRun()
    {
        StartCourse(level: 2, track: 3);
        Tap();
        RunUntil(() => Count("event Level Lost: Spike") == 1);
        Assert.Equal(1, Count("haptic Failure"));

        StartCourse(level: 2, track: 4);
        Tap();
        RunUntil(() => Count("event Level Lost: Out of bounds") == 1);
        Assert.True(Player.position.y < 0);
    }

    [Fact]
    public void TheTutorialTriggersShowTheirHintsAndReleasingAHoldEarlyShowsTheSecond()
    {
        Start("SkatePlayer");
        Run(2);
        Tap();
        RunUntil(() => Time.timeScale == 0);
        Assert.True(Shown("ThirdJump"));
        Swipe(200, 0);
        Assert.Equal(1, Time.timeScale);

        RunUntil(() => Player.position.x > 3.6f);
        Tap();
        RunUntil(() => Time.timeScale == 0);
        Assert.Equal("Tap just before landing", Text("FirstJumpText"));
        // A bare tap counts as a hold released at once, so time stays stopped and the second hint
        // shows. Holding until x passes 20 resumes the run.
        Tap();
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("SecondJump"));
        Down();
        RunUntil(() => Player.position.x > 20);
        Up();
        Run(1);
        Assert.Equal(1, Time.timeScale);

        RunUntil(() => Time.timeScale == 0);
        Assert.Equal("Hold to grind the rail", Text("FirstJumpText"));
        Down();
        RunUntil(() => Count("sound Grind 1.00") == 1);
        Up();
        Run(1);
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("SecondJump"));
    }

    [Fact]
    public void PastTheListTheGoalGrowsWithTheLevelAndTheFourthBackgroundHidesTheBuildings()
    {
        StartCourse(level: 4);
        // Level 4 gets a goal of 200, the Night background and no buildings. Level 5 asks for 4000
        // and shows the buildings again.
        Assert.Equal("Goal: 200", Text("LevelGoal"));
        Assert.Equal("Night", Find("Background").GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(Shown("Buildings"));
        StartCourse(level: 5);
        Assert.Equal("Goal: 4000", Text("LevelGoal"));
        Assert.True(Shown("Buildings"));
    }
}
