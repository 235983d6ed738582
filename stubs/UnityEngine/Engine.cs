// Stand-in for the game engine (UnityEngine): the frame loop that the engine would run. It is the
// stand-in's own API, driven by the host (example/) and the tests: Frame runs one frame of 1/60 s,
// Reset unloads everything, RegisterScene and LoadScene build a scene in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal const float FrameTime = 1f / 60;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<MonoBehaviour> running = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static int? sceneToLoad;

        /// <summary>Every object of the loaded scene, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> sceneObjects => objects;

        /// <summary>The number of the frame being run, or of the last one.</summary>
        public static int frameCount { get; private set; }

        public static void RegisterScene(int index, Action build) => scenes[index] = build;

        /// <summary>Unloads every object and builds the scene registered under that index.</summary>
        public static void LoadScene(int index)
        {
            Unload();
            scenes[index]();
        }

        /// <summary>Unloads every object, tween, coroutine and input state, and sets time back.</summary>
        public static void Reset()
        {
            Unload();
            DG.Tweening.TweenRunner.tweens.Clear();
            Input.Clear();
            Time.timeScale = 1;
            frameCount = 0;
        }

        /// <summary>
        /// Runs one frame: Awake then Start for new components on active objects, physics, Update,
        /// coroutines, tweens, then the destroys and the scene load asked for during the frame.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            List<MonoBehaviour> starting = pending.Where(b => b.gameObject.activeInHierarchy).ToList();
            pending.RemoveAll(starting.Contains);
            starting.ForEach(b => Send(b, "Awake"));
            starting.ForEach(b => Send(b, "Start"));
            running.AddRange(starting);
            Physics2D.Step(Time.deltaTime);
            foreach (MonoBehaviour behaviour in running.ToList())
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.frame == frameCount)
                {
                    continue;
                }
                coroutine.wait -= Time.deltaTime;
                if (coroutine.wait <= 1e-5)
                {
                    coroutines.Remove(coroutine);
                    Resume(coroutine);
                }
            }
            DG.Tweening.TweenRunner.Step(Time.deltaTime, FrameTime);
            foreach (Object obj in destroyQueue.ToList())
            {
                Remove(obj);
            }
            destroyQueue.Clear();
            Input.EndFrame();
            if (sceneToLoad is int index)
            {
                sceneToLoad = null;
                LoadScene(index);
            }
        }

        internal static void AskForScene(int index) => sceneToLoad = index;

        /// <summary>Writes one line to standard output, after the frame number.</summary>
        public static void Print(string line) => Console.WriteLine(frameCount + " " + line);

        internal static string Number(float value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>Calls the named message on the component if its class has it, private or not.</summary>
        internal static void Send(Component target, string message, params object[] arguments)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(type, message)] = method;
            }
            if (method != null && !target.dead)
            {
                try
                {
                    method.Invoke(target, arguments);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        internal static void Resume(Coroutine coroutine)
        {
            if (coroutine.owner.dead || !coroutine.routine.MoveNext())
            {
                return;
            }
            coroutine.wait = coroutine.routine.Current is WaitForSeconds w ? w.seconds : 0;
            coroutine.frame = frameCount;
            coroutines.Add(coroutine);
        }

        private static void Remove(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    Remove(child.gameObject);
                }
                gameObject.transform.parent = null;
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        private static void Unload()
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
            }
            objects.Clear();
            pending.Clear();
            running.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneToLoad = null;
        }

        internal class Coroutine
        {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
            internal float wait;
            internal int frame;
        }
    }
}
