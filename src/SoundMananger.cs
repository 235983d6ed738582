using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Singleton that plays the game's sounds by name. Each sound gets its own AudioSource in Awake.
/// </summary>
public class SoundMananger : MonoBehaviour
{
    public static SoundMananger instance;

    /// <summary>One sound for each name that the game plays, each with a blank placeholder clip.</summary>
    public List<Sound> sounds = new[]
    {
        "ButtonPress", "Highscore", "Backflip", "EnterWater", "SmallClaps", "MediumClaps", "BigClaps", "HitDrone",
        "Death", "Woosh", "TrickCompleted", "HalfPipe", "Ollie", "Rolamento", "PerfectLanding", "RegularLanding",
        "Special", "Cair", "Ouch1", "Ouch2", "Ouch3", "Pain", "Grind", "GrindLoop", "ManualLoop", "GroundLoop",
        "LevelWin", "LevelLost"
    }.Select(name => new Sound { name = name, clip = new AudioClip(name) }).ToList();

    void Awake()
    {
        instance = this;
        foreach (Sound sound in sounds)
        {
            sound.source = gameObject.AddComponent<AudioSource>();
            sound.source.clip = sound.clip;
            sound.source.volume = sound.volume;
            sound.source.pitch = sound.pitch;
            sound.source.loop = sound.loop;
        }
    }

    /// <summary>Plays the sound at that pitch, or at its own with -1.</summary>
    public Sound Play(string name, float pitch = -1)
    {
        return play(name, pitch, false);
    }

    public Sound PlayLoop(string name)
    {
        return play(name, -1, true);
    }

    private Sound play(string name, float pitch, bool loop)
    {
        Sound sound = sounds.Find(s => s.name == name);
        sound.source.pitch = pitch == -1 ? sound.pitch : pitch;
        sound.source.loop = loop || sound.loop;
        sound.source.Play();
        return sound;
    }
}
