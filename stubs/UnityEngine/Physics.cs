// Stand-in for the game engine (UnityEngine): 2D bodies and axis-aligned box colliders, stepped
// once a frame by the Engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public float drag;
        public float mass = 1;
        public RigidbodyConstraints2D constraints;
        public bool simulated = true;
        internal List<Collider2D> contacts = new List<Collider2D>();

        /// <summary>The transform's z angle in degrees, unwrapped.</summary>
        public float rotation
        {
            get => transform.angle;
            set => transform.angle = value;
        }

        /// <summary>A force in the body's own axes, applied over one 0.02 s step.</summary>
        public void AddRelativeForce(Vector2 force)
        {
            Vector2 turned = transform.right * force.x + transform.up * force.y;
            // The velocity changes at once here, while Unity applies the force at its next physics
            // step.
            velocity += turned * (0.02f / mass);
        }

        internal override Component Clone()
        {
            var copy = (Rigidbody2D)base.Clone();
            copy.contacts = new List<Collider2D>();
            return copy;
        }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    /// <summary>A box in world axes; the transform's rotation is ignored.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal Vector2 center
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            }
        }

        internal Vector2 half
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * scale.x) / 2, Math.Abs(size.y * scale.y) / 2);
            }
        }
    }

    public class Collision2D
    {
        /// <summary>The other object.</summary>
        public GameObject gameObject;

        /// <summary>The other collider.</summary>
        public Collider2D collider;
    }

    internal static class Physics2D
    {
        private const float Gravity = -9.81f;
        private const float Touching = 1e-4f;

        /// <summary>
        /// Moves each simulated body by its velocity and gravity, pushes it out of the solid boxes
        /// that belong to no body, and sends it the contact messages.
        /// </summary>
        internal static void Step(float dt)
        {
            // One step runs per Frame with that frame's time, unlike Unity, which steps in fixed
            // intervals, 0.02 s by default.
            if (dt <= 0)
            {
                return;
            }
            List<BoxCollider2D> colliders = Engine.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<BoxCollider2D>()).ToList();
            // Bodies collide only with boxes that belong to no body, never with each other, unlike
            // Unity.
            List<BoxCollider2D> statics = colliders.Where(c => Owner(c) == null).ToList();
            foreach (Rigidbody2D body in Engine.objects.Select(o => o.GetComponent<Rigidbody2D>()).ToList())
            {
                if (body == null || !body.simulated || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // FreezePositionY is never checked, so a body with it still moves in y, unlike
                // Unity.
                bool frozenX = body.constraints.HasFlag(RigidbodyConstraints2D.FreezePositionX);
                body.velocity = (body.velocity + new Vector2(0, Gravity * body.gravityScale * dt)) * (1 / (1 + body.drag * dt));
                Vector3 position = body.transform.position;
                var moved = new Vector2(frozenX ? 0 : body.velocity.x * dt, body.velocity.y * dt);
                body.transform.position = position + (Vector3)moved;
                var touching = new List<Collider2D>();
                foreach (BoxCollider2D own in colliders.Where(c => Owner(c) == body))
                {
                    foreach (BoxCollider2D other in statics)
                    {
                        if (Overlap(body, own, other, moved, !frozenX) && !touching.Contains(other))
                        {
                            touching.Add(other);
                        }
                    }
                }
                SendContacts(body, touching);
            }
        }

        /// <summary>
        /// Whether the two boxes touch; a solid overlap pushes the body out and stops its velocity
        /// into the surface: back across the side it came through this step, the top or bottom
        /// first, else along the shorter axis.
        /// </summary>
        private static bool Overlap(Rigidbody2D body, BoxCollider2D own, BoxCollider2D other, Vector2 moved, bool canPushX)
        {
            Vector2 distance = own.center - other.center;
            float depthX = own.half.x + other.half.x - Math.Abs(distance.x);
            float depthY = own.half.y + other.half.y - Math.Abs(distance.y);
            if (depthX < -Touching || depthY < -Touching)
            {
                return false;
            }
            if (other.isTrigger || depthX <= 0 || depthY <= 0)
            {
                return true;
            }
            bool cameAcrossX = depthX <= Math.Abs(moved.x) + Touching;
            bool cameAcrossY = depthY <= Math.Abs(moved.y) + Touching;
            if (canPushX && !cameAcrossY && (cameAcrossX || depthX < depthY))
            {
                float side = Math.Sign(distance.x);
                body.transform.position += new Vector3(side * depthX, 0, 0);
                if (body.velocity.x * side < 0)
                {
                    body.velocity.x = 0;
                }
            }
            else
            {
                float side = distance.y < 0 ? -1 : 1;
                body.transform.position += new Vector3(0, side * depthY, 0);
                if (body.velocity.y * side < 0)
                {
                    body.velocity.y = 0;
                }
            }
            return true;
        }

        private static void SendContacts(Rigidbody2D body, List<Collider2D> touching)
        {
            // Messages go only to the body's own object, not to the other collider's object,
            // unlike Unity, which notifies both sides.
            List<MonoBehaviour> receivers = body.gameObject.components.OfType<MonoBehaviour>().ToList();
            foreach (Collider2D other in touching)
            {
                Message(receivers, other, body.contacts.Contains(other) ? "Stay" : "Enter");
            }
            foreach (Collider2D other in body.contacts.Except(touching))
            {
                Message(receivers, other, "Exit");
            }
            body.contacts = touching;
        }

        private static void Message(List<MonoBehaviour> receivers, Collider2D other, string phase)
        {
            bool trigger = other.isTrigger;
            foreach (MonoBehaviour receiver in receivers)
            {
                if (trigger)
                {
                    Engine.Send(receiver, "OnTrigger" + phase + "2D", other);
                }
                else
                {
                    Engine.Send(receiver, "OnCollision" + phase + "2D", new Collision2D { gameObject = other.gameObject, collider = other });
                }
            }
        }

        private static Rigidbody2D Owner(Collider2D collider)
        {
            for (Transform t = collider.transform; t != null; t = t.parent)
            {
                Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                if (body != null)
                {
                    return body;
                }
            }
            return null;
        }
    }
}
