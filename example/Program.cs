// The host: it does the engine's part for one game mode. It builds the mode's scene, registered
// as scene 0, with the name=value words that follow the mode as its script's inspector values, and
// runs frames from the commands on standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !Scenes.byMode.ContainsKey(args[0]) || args.Skip(1).Any(a => !a.Contains('=')))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- Player|Skate|SkatePlayer [field=value ...] < script");
            return 2;
        }

        Start(args[0], args.Skip(1).ToArray());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Command(line);
        }

        return 0;
    }

    /// <summary>
    /// Unloads everything and builds the mode's scene as scene 0. Each build, a reload's too, sets
    /// the public fields that the name=value settings name on the mode's script.
    /// </summary>
    public static void Start(string mode, params string[] settings)
    {
        Engine.Reset();
        Engine.RegisterScene(0, () =>
        {
            MonoBehaviour script = Scenes.byMode[mode]();
            foreach (string[] setting in settings.Select(s => s.Split('=', 2)))
            {
                FieldInfo field = script.GetType().GetField(setting[0]) ?? throw new ArgumentException("unknown field: " + setting[0]);
                field.SetValue(script, Convert.ChangeType(setting[1], field.FieldType, CultureInfo.InvariantCulture));
            }
        });
        Engine.LoadScene(0);
    }

    /// <summary>
    /// Runs one command: wait N (frames of 1/60 s), down X Y, move X Y, up X Y (the mouse, in
    /// screen pixels), press NAME (clicks that button) or show. Blank lines and # comments are
    /// skipped.
    /// </summary>
    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }

        float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "wait":
                float frames = Number(1);
                for (int i = 0; i < frames; i++)
                {
                    Engine.Frame();
                }
                break;
            case "down":
                Input.Press(Number(1), Number(2));
                break;
            case "move":
                Input.Move(Number(1), Number(2));
                break;
            case "up":
                Input.Release(Number(1), Number(2));
                break;
            case "press":
                GameObject.Find(words[1]).GetComponent<Button>().onClick.Invoke();
                break;
            case "show":
                Show();
                break;
            default:
                throw new ArgumentException("unknown command: " + line);
        }
    }

    /// <summary>Prints each active Text and TextMesh, the player's position and the time scale.</summary>
    private static void Show()
    {
        foreach (GameObject obj in Engine.sceneObjects.Where(o => o.activeInHierarchy))
        {
            string text = obj.GetComponent<Text>()?.text ?? obj.GetComponent<TextMesh>()?.text;
            if (text != null)
            {
                Engine.Print(obj.name + ": " + text.Replace("\n", " / "));
            }
        }

        Engine.Print("position " + GameObject.Find("Player").transform.position);
        Engine.Print("timeScale " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
    }
}
