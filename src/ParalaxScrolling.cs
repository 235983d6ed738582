using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrolls the background layers to the left once Play is called; each layer in the list moves
/// faster than the one before it.
/// </summary>
public class ParalaxScrolling : MonoBehaviour
{
    public List<Transform> layers = new List<Transform>();
    public float speed = 0.5f;
    private bool playing;

    public void Play()
    {
        playing = true;
    }

    void Update()
    {
        if (!playing)
        {
            return;
        }

        for (int i = 0; i < layers.Count; i++)
        {
            layers[i].position -= new Vector3(speed * (i + 1) * Time.deltaTime, 0, 0);
        }
    }
}
