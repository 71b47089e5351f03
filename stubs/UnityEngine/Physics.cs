// Stand-in for the Unity engine's physics, kept plain: bodies hold their state, forces change
// velocity, each fixed step moves the non-kinematic bodies by their velocity. No gravity, joints,
// contacts or collision detection; Physics.SimulateContact sends the messages a contact would.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public static class Physics
    {
        /// <summary>
        /// Enabled colliders on active objects whose position lies within the radius.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            // Only each collider's transform position is measured against the radius; Unity tests
            // the collider's shape, so a large collider whose centre lies outside the sphere
            // counts there but not here.
            return Engine.Objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.GetComponents<Collider>())
                .Where(c => c.enabled && (c.transform.position - position).magnitude <= radius)
                .ToArray();
        }

        /// <summary>
        /// Sends a contact message between two objects as the physics engine would, to every
        /// script of each: "OnCollisionEnter", "OnCollisionExit2D", "OnTriggerStay", ...
        /// </summary>
        public static void SimulateContact(string message, GameObject a, GameObject b)
        {
            Deliver(message, a, b);
            Deliver(message, b, a);
        }

        private static void Deliver(string message, GameObject to, GameObject other)
        {
            if (to == null || !to.activeInHierarchy)
            {
                return;
            }
            bool is2D = message.EndsWith("2D");
            object argument;
            if (message.StartsWith("OnTrigger"))
            {
                argument = is2D ? (object)other.GetComponent<Collider2D>() : other.GetComponent<Collider>();
            }
            else
            {
                argument = is2D ? (object)new Collision2D(other) : new Collision(other);
            }
            to.SendMessage(message, argument);
        }

        internal static void Step(List<Component> components, float dt)
        {
            foreach (var c in components.ToArray())
            {
                if (c._destroyed || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var body2D = c as Rigidbody2D;
                if (body2D != null && !body2D.isKinematic)
                {
                    // gravityScale has no effect in this stub, unlike Unity, which also pulls a
                    // non-kinematic 2D body by gravity times this scale.
                    body2D.position += body2D.velocity * dt;
                    body2D.rotation += body2D.angularVelocity * dt;
                }
                var body = c as Rigidbody;
                if (body != null && !body.isKinematic && !body._sleeping)
                {
                    // useGravity and angularVelocity are ignored for 3D bodies, so only the
                    // position moves; Unity also applies gravity and turns the body.
                    body.transform.position += body.velocity * dt;
                }
            }
        }
    }

    public class Collision
    {
        public Collision(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; private set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public Collider collider
        {
            get { return gameObject.GetComponent<Collider>(); }
        }
    }

    public class Collision2D
    {
        public Collision2D(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; private set; }
    }

    public sealed class Rigidbody : Component
    {
        private Vector3 _velocity;
        internal bool _sleeping;
        public Vector3 angularVelocity;
        public float mass = 1;
        public bool isKinematic;
        public bool useGravity = true;

        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                _sleeping = false;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once, even on a kinematic body; Unity ignores forces on
            // kinematic bodies.
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        public void Sleep()
        {
            _sleeping = true;
        }
    }

    public sealed class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1;
        public float gravityScale = 1;
        public bool isKinematic;
        public Vector2 centerOfMass;
        public PhysicsMaterial2D sharedMaterial;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// The object's angle around z, in degrees.
        /// </summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                var e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            // Torque is divided by mass here; Unity divides it by the body's rotational inertia.
            angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime;
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public struct JointSuspension2D
    {
        public float angle;
        public float dampingRatio;
        public float frequency;
    }

    public sealed class WheelJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public Vector2 anchor;
        public JointSuspension2D suspension;
        public JointMotor2D motor;
    }

    public class Collider : Behaviour
    {
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public sealed class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
    }
}
