using System;

/// <summary>
/// One trick: its name, its points, how long it takes in seconds, its kinds (two tricks that share
/// a kind do not combine) and the swipe that makes it.
/// </summary>
[Serializable]
public class Trick
{
    public string name;
    public int points;
    public float delay;
    public TrickType[] trickType;
    public Swipe swipe;
}
