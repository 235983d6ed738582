using System;
using UnityEngine;

/// <summary>A named clip with its settings; SoundMananger gives it its AudioSource.</summary>
[Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
    public float volume = 1f;
    public float pitch = 1f;
    public bool loop;

    [HideInInspector] public AudioSource source;
}
