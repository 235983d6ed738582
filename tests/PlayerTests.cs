using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The jet: dive, swim and leap; spins; drones; the airplane; restart; the paused start.</summary>
public class PlayerTests : GameTest
{
    private const float Water = 5.9f;

    /// <summary>
    /// Takes the third line of the DebugData text, drops its "Acc Bonus: " label and parses the
    /// rest with the invariant culture, so a decimal point parses the same on any machine.
    /// </summary>
    private static float Acc => float.Parse(Text("DebugData").Split('\n')[2].Substring("Acc Bonus: ".Length), CultureInfo.InvariantCulture);

    /// <summary>Runs until the jet has dived and come back out of the water.</summary>
    private static void Leap()
    {
        // The jet starts above the water at 8. Waiting for a dive below zero first keeps the next
        // wait from passing at once while the jet is still falling from there.
        RunUntil(() => Player.position.y < 0);
        RunUntil(() => Player.position.y > Water + 1);
    }

    [Fact]
    public void TheJetDivesSwimsAndLeapsSettingTheRecordOnce()
    {
        Start("Player");
        Leap();
        RunUntil(() => Player.position.y > 12);
        Run(1);
        int height = (int)Player.position.y;
        Assert.Equal("" + height, Text("Altitude"));
        Assert.True(PlayerPrefs.GetFloat("maxHeigthRecord") >= 12);
        Assert.Equal(Text("MaxAltitude"), Text("MaxAltitudeRecord"));
        Run(300);
        Assert.Equal(1, Count("sound Highscore 1.00"));
        Assert.True(Count("sound EnterWater 1.00") >= 2);
    }

    [Fact]
    public void SpinsInTheAirCountAsBackflipsOnLanding()
    {
        Start("Player", "autoWater=false");
        Leap();
        // Holding the button in the air spins the jet. The Backflip sound at pitch 1.10 marks the
        // spin, and the one at 1.00 marks the landing that counts it.
        Down();
        RunUntil(() => Count("sound Backflip 1.10") == 1);
        Up();
        RunUntil(() => Player.position.y < Water);
        Run(1);
        Assert.Equal(1, Count("sound Backflip 1.00"));
        Assert.Equal("Backflip x2", Text("BackflipText"));
        Assert.Equal(1, Count("sound SmallClaps 1.00"));
        Assert.InRange(Acc, 2.1f, 2.2f);
    }

    [Fact]
    public void HittingADroneGivesTheDestructionBonusAndTheDeepBoundsDoNot()
    {
        Start("Player");
        // Ten frames past -14.5 with no HitDrone sound show that the deep bounds give no
        // destruction bonus. Only the later drone hit does.
        RunUntil(() => Player.position.y < -14.5f);
        Run(10);
        Assert.Equal(0, Count("sound HitDrone 1.00"));
        RunUntil(() => Count("sound HitDrone 1.00") == 1);
        Run(1);
        Assert.Equal("Destruction x1", Text("DestructionText"));
        Assert.True(Shown("DestructionText"));
        Assert.Equal(1f, Acc);
    }

    [Fact]
    public void HittingTheAirplaneEndsTheRunOnce()
    {
        Start("Player");
        RunUntil(() => Count("sound Death 1.00") == 1);
        float max = PlayerPrefs.GetFloat("maxHeigthRecord");
        Run(120);
        Assert.True(Shown("GameEnded"));
        Assert.Equal("" + (int)max, Text("EndHeight"));
        Assert.Equal("" + (int)max, Text("EndRecord"));
        Assert.True(Shown("EndNewRecord"));
        Assert.True(Shown("Confetti"));
        Assert.Equal(1, CountStarting("event Score "));
        Assert.Equal(1, CountStarting("event Best Score "));
        Assert.Equal(1, Count("sound Death 1.00"));
    }

    [Fact]
    public void RestartReloadsTheSceneAndKeepsTheRecord()
    {
        Start("Player");
        Leap();
        Run(30);
        float record = PlayerPrefs.GetFloat("maxHeigthRecord");
        GameObject oldJet = GameObject.Find("Player");
        Program.Command("press Restart");
        Run(2);
        // Once the reload has run, the old jet is expected to compare equal to null, and the new
        // jet to stand at its starting height of 8 to one decimal place.
        Assert.True(oldJet == null);
        Assert.Equal(8, Player.position.y, 1);
        Assert.Equal("" + (int)record, Text("MaxAltitudeRecord"));
        Assert.Equal(1, Count("sound ButtonPress 1.00"));
    }

    [Fact]
    public void WithoutAutoSpinTheGameWaitsForTheFirstClick()
    {
        Start("Player", "autoSpin=false", "autoWater=false");
        Run(30);
        // With autoSpin off, time stays stopped and the jet stays at its start until a tap. The
        // tap also takes HowToPlay out of the scene objects.
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(8, Player.position.y);
        Assert.True(Shown("HowToPlay"));
        Assert.False(Shown("GreatPlace"));
        Tap();
        Assert.Equal(1, Time.timeScale);
        Assert.DoesNotContain(Engine.sceneObjects, o => o.name == "HowToPlay");
        RunUntil(() => Player.position.y < 4);
        RunUntil(() => Player.localEulerAngles.z == 80);
        RunUntil(() => Player.position.y > 8);
        RunUntil(() => Player.localEulerAngles.z == 280);
        Assert.False(GameObject.Find("Player").GetComponent<Player>().gameStarted);
    }
}
