using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that holds the trick table: the trick of each swipe, the tricks found by name, and the
/// four specials.
/// </summary>
public class TrickManager : MonoBehaviour
{
    public static TrickManager instance;

    /// <summary>Ollie, Grind and Manual have no swipe; they are looked up by name.</summary>
    public List<Trick> tricks = new List<Trick>
    {
        new Trick { name = "Backflip", points = 50, delay = 1f, trickType = new[] { TrickType.A }, swipe = Swipe.Up },
        new Trick { name = "Frontflip", points = 50, delay = 1f, trickType = new[] { TrickType.A }, swipe = Swipe.Down },
        new Trick { name = "Kickflip", points = 30, delay = 0.5f, trickType = new[] { TrickType.B }, swipe = Swipe.Right },
        new Trick { name = "Pop Shove-it", points = 20, delay = 0.5f, trickType = new[] { TrickType.C }, swipe = Swipe.Left },
        new Trick { name = "Hellflip", points = 40, delay = 0.7f, trickType = new[] { TrickType.B }, swipe = Swipe.UpRight },
        new Trick { name = "Impossible", points = 40, delay = 0.7f, trickType = new[] { TrickType.C }, swipe = Swipe.UpLeft },
        new Trick { name = "360 Varial Flip", points = 60, delay = 0.8f, trickType = new[] { TrickType.B, TrickType.C }, swipe = Swipe.DownRight },
        new Trick { name = "Fs Pop Shove-it", points = 30, delay = 0.5f, trickType = new[] { TrickType.C }, swipe = Swipe.DownLeft },
        new Trick { name = "Ollie", points = 10, delay = 0f, trickType = new TrickType[0], swipe = Swipe.None },
        new Trick { name = "Grind", points = 1, delay = 0f, trickType = new TrickType[0], swipe = Swipe.None },
        new Trick { name = "Manual", points = 1, delay = 0f, trickType = new TrickType[0], swipe = Swipe.None }
    };

    /// <summary>In the order right, left, up, down, the slots that the special input fires.</summary>
    public List<Trick> specialTricks = new List<Trick>
    {
        new Trick { name = "Where's my board", points = 150, delay = 1.5f, trickType = new[] { TrickType.D } },
        new Trick { name = "Forgot my board", points = 150, delay = 1.5f, trickType = new[] { TrickType.D } },
        new Trick { name = "Handstand Flip", points = 200, delay = 2.5f, trickType = new[] { TrickType.A, TrickType.D } },
        new Trick { name = "Crazy Backflip", points = 250, delay = 2f, trickType = new[] { TrickType.A } }
    };

    void Awake()
    {
        instance = this;
    }

    /// <summary>The trick that the swipe makes, or null.</summary>
    public Trick getTrick(Swipe swipe)
    {
        return tricks.Find(t => t.swipe != Swipe.None && t.swipe == swipe);
    }

    public List<Trick> getSpecialTricks()
    {
        return specialTricks;
    }

    public Trick getTrickByName(string name)
    {
        return tricks.Find(t => t.name == name);
    }
}
