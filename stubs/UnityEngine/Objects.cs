// Stand-in for the game engine (UnityEngine): objects, components, 2D transforms and
// MonoBehaviour with its coroutines. The frame loop that runs them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        internal bool destroyed;

        internal virtual bool dead => destroyed;

        /// <summary>A destroyed object compares equal to null, as the engine's objects do.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.dead;
            bool bNull = b is null || b.dead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Removes the object, with its children, at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);

        /// <summary>Copies the object with its components and children, placed at the root.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy's behaviours wait in Engine.pending, so their Awake runs on the next Frame,
            // unlike Unity, which calls Awake on an active copy inside Instantiate.
            GameObject copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            AttachComponent(componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in componentTypes.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AttachComponent((Component)Activator.CreateInstance(type));
            }
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; no OnEnable or OnDisable message is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        /// <summary>
        /// Awake waits for the next Frame here, unlike Unity, which calls it inside AddComponent.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() => (T)AttachComponent(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This and GetComponentsInChildren both include inactive objects, unlike Unity, whose
        /// parameterless forms skip them.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Depth first, children in order, inactive ones included.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        private void Collect<T>(List<T> found)
        {
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found);
            }
        }

        private Component AttachComponent(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t)
            {
                transform = t;
            }
            if (component is MonoBehaviour behaviour)
            {
                Engine.pending.Add(behaviour);
            }
            return component;
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.active = active;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                copy.AttachComponent(component.Clone());
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal override bool dead => destroyed || gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// A shallow copy: fields pointing at objects of the original hierarchy still point at the
        /// original, unlike Unity's Instantiate, which redirects them to the copy.
        /// </summary>
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    /// <summary>
    /// Position, z angle and scale, relative to the parent. The angle is kept in degrees and not
    /// wrapped, so a body that keeps turning counts past 360.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private float localAngle;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>The world z angle in degrees, unwrapped.</summary>
        internal float angle
        {
            get => localAngle + (parentTransform?.angle ?? 0);
            set => localAngle = value - (parentTransform?.angle ?? 0);
        }

        public Quaternion rotation
        {
            get => Quaternion.Euler(0, 0, angle);
            set => angle = value.eulerAngles.z;
        }

        public Quaternion localRotation
        {
            get => Quaternion.Euler(0, 0, localAngle);
            set => localAngle = value.eulerAngles.z;
        }

        public Vector3 localEulerAngles
        {
            get => new Vector3(0, 0, Mathf.Wrap(localAngle));
            set => localAngle = value.z;
        }

        public Vector3 right => Turn(new Vector3(1, 0, 0), angle);

        public Vector3 up => Turn(new Vector3(0, 1, 0), angle);

        /// <summary>Setting it keeps the world position and angle.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                float worldAngle = angle;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                angle = worldAngle;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>The product of the scales down to this transform.</summary>
        internal Vector3 lossyScale
        {
            get
            {
                Vector3 parentScale = parentTransform?.lossyScale ?? new Vector3(1, 1, 1);
                return new Vector3(parentScale.x * localScale.x, parentScale.y * localScale.y, parentScale.z * localScale.z);
            }
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + Turn(new Vector3(point.x * localScale.x, point.y * localScale.y, point.z), localAngle);
            return parentTransform is null ? local : parentTransform.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 turned = Turn(local - localPosition, -localAngle);
            return new Vector3(Unscale(turned.x, localScale.x), Unscale(turned.y, localScale.y), turned.z);
        }

        private static float Unscale(float value, float scale) => scale == 0 ? 0 : value / scale;

        private static Vector3 Turn(Vector3 v, float degrees)
        {
            double radians = degrees * Math.PI / 180;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }

    public class RectTransform : Transform
    {
    }

    /// <summary>
    /// A yield of anything but WaitForSeconds, a nested IEnumerator included, waits one frame here,
    /// unlike Unity, which runs a yielded IEnumerator to its end first.
    /// </summary>
    public class MonoBehaviour : Component
    {
        /// <summary>Runs to the first yield now, then on after each WaitForSeconds or null.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Coroutine { owner = this, routine = routine });
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
