// Stand-in for the game engine (UnityEngine): input, time, saved preferences, the log, and
// rendering, animation and audio as plain data.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>The mouse. Press, Move and Release are the stand-in's own, for the host and tests.</summary>
    public static class Input
    {
        private static bool held;
        private static bool pressed;
        private static bool released;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) => held;

        public static bool GetMouseButtonDown(int button) => pressed;

        public static bool GetMouseButtonUp(int button) => released;

        public static void Press(float x, float y)
        {
            Move(x, y);
            held = pressed = true;
        }

        public static void Move(float x, float y) => mousePosition = new Vector3(x, y, 0);

        public static void Release(float x, float y)
        {
            Move(x, y);
            held = false;
            released = true;
        }

        internal static void EndFrame() => pressed = released = false;

        internal static void Clear()
        {
            EndFrame();
            held = false;
            mousePosition = new Vector3();
        }
    }

    public static class Time
    {
        public static float timeScale = 1;

        /// <summary>One frame of 1/60 s in scaled time.</summary>
        public static float deltaTime => Engine.FrameTime * timeScale;

        public static float unscaledDeltaTime => Engine.FrameTime;
    }

    /// <summary>Kept in memory for the process; ints and floats are kept apart as the engine does.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            floats.Remove(key);
            ints[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0) => floats.TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value)
        {
            ints.Remove(key);
            floats[key] = value;
        }

        public static bool HasKey(string key) => ints.ContainsKey(key) || floats.ContainsKey(key);

        public static void DeleteAll()
        {
            ints.Clear();
            floats.Clear();
        }

        public static void Save()
        {
        }
    }

    public static class Debug
    {
        /// <summary>Writes to standard error, after the frame number.</summary>
        public static void Log(object message) => Console.Error.WriteLine(Engine.frameCount + " " + message);
    }

    /// <summary>A blank placeholder image of a size in world units.</summary>
    public class Sprite : Object
    {
        public readonly Vector2 size;

        public Sprite(string name, Vector2 size)
        {
            this.name = name;
            this.size = size;
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public virtual Bounds bounds => new Bounds();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's size times the scale.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds { size = new Vector3(Math.Abs(sprite.size.x * scale.x), Math.Abs(sprite.size.y * scale.y), 0) };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Material material = new Material();
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;
    }

    public class ParticleSystem : Component
    {
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) => this.name = name;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;

        /// <summary>Prints "sound clip pitch".</summary>
        public void Play() => Engine.Print("sound " + clip.name + " " + pitch.ToString("0.00", CultureInfo.InvariantCulture));

        public void Stop()
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame, unloads everything and builds scene sceneBuildIndex.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.AskForScene(sceneBuildIndex);
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>The namespace's only type; the scripts import it and call none of it.</summary>
    public static class Assert
    {
    }
}
