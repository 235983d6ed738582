using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from the engine stand-in's reset, empty PlayerPrefs and no swipe listener left
/// by an earlier test, and drives the host's scenes through its commands.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        typeof(SwipeManager).GetField("OnSwipeDetected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    public void Dispose() => Console.SetOut(console);

    /// <summary>What the stand-ins printed, without the frame numbers.</summary>
    protected string[] Printed => Regex.Split(output.ToString().Trim(), "\r?\n").Select(l => l.Substring(l.IndexOf(' ') + 1)).ToArray();

    protected int Count(string line) => Printed.Count(l => l == line);

    protected int CountStarting(string start) => Printed.Count(l => l.StartsWith(start));

    protected static void Start(string mode, params string[] settings) => Program.Start(mode, settings);

    protected static void Run(int frames) => Program.Command("wait " + frames);

    /// <summary>Runs frames until the condition holds, and fails if it doesn't within the limit.</summary>
    protected static void RunUntil(Func<bool> condition, int limit = 3000)
    {
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < limit, "the condition did not come about");
            Engine.Frame();
        }
    }

    protected static void Down() => Program.Command("down 500 500");

    protected static void Up() => Program.Command("up 500 500");

    protected static void Tap()
    {
        Down();
        Run(1);
        Up();
        Run(1);
    }

    /// <summary>A drag from the middle of the screen over a few frames, then a release.</summary>
    protected static void Swipe(float x, float y)
    {
        Down();
        Run(1);
        Program.Command($"move {500 + x / 2} {500 + y / 2}");
        Run(1);
        Program.Command($"up {500 + x} {500 + y}");
        Run(1);
    }

    protected static GameObject Find(string name) => Engine.sceneObjects.First(o => o.name == name);

    protected static string Text(string name) => Find(name).GetComponent<Text>().text;

    protected static bool Shown(string name) => Find(name).activeInHierarchy;

    protected static Transform Player => GameObject.Find("Player").transform;
}
