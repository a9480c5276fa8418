// Stand-in for the Unity engine: Physics2D (layer matrix, raycasts, the world step), Rigidbody2D, effectors, material, hit and enums. Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1,
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeRotation = 4,
    }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D()
        {
        }

        // Stored only: contacts never bounce.
        public float bounciness { get; set; }
    }

    public class Effector2D : Behaviour
    {
        // Read as replacing the layer matrix for the colliders that use this effector.
        public int colliderMask { get; set; } = -1;

        internal bool UseColliderMask = true;

        internal bool Accepts(int layer) => !UseColliderMask || (colliderMask & (1 << (layer & 31))) != 0;
    }

    public class PlatformEffector2D : Effector2D
    {
        public bool useOneWay { get; set; } = true;

        public float surfaceArc { get; set; } = 180f;

        // One-way: a contact counts only when its normal (edge toward body) lies within surfaceArc of world up.
        internal bool AcceptsNormal(Vector2 normal)
        {
            if (!useOneWay || surfaceArc >= 360f)
            {
                return true;
            }
            // World up is used whatever the effector object's rotation; Unity measures the arc
            // from the effector's rotated up direction.
            return normal.y > (float)Math.Cos(surfaceArc * 0.5 * Math.PI / 180.0) + 1e-4f;
        }
    }

    /// <summary>
    /// This stub exposes only collider and point publicly, whereas Unity's RaycastHit2D also
    /// reports normal, distance and fraction.
    /// </summary>
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            this.collider = collider;
            this.point = point;
            Distance = distance;
        }

        public Collider2D collider { get; }

        public Vector2 point { get; }

        internal float Distance { get; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public sealed class Rigidbody2D : Component
    {
        internal float GravityScale = 1f;
        internal bool HasMoveTarget;
        internal Vector2 MoveTarget;
        // Where the last step left the body: tells which side of an edge it came from after a teleport.
        internal bool HasLastPosition;
        internal Vector2 LastPosition;

        // Units per second.
        public Vector2 velocity { get; set; }

        // A kinematic body moves only when its position is set or by MovePosition.
        public bool isKinematic { get; set; }

        /// <summary>
        /// No rotation is ever simulated in this stub, so these constraints change nothing; Unity
        /// turns bodies without FreezeRotation through angular velocity and torque.
        /// </summary>
        public RigidbodyConstraints2D constraints { get; set; }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
            }
        }

        // Stored only: every dynamic body is swept.
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public PhysicsMaterial2D sharedMaterial { get; set; }

        // The transform's world position; setting it teleports the body at once (z is kept).
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        // Moves the body there in the next step: a kinematic body jumps, a dynamic one is swept there
        // (stopping at edges) with no gravity for that step, and keeps its velocity.
        public void MovePosition(Vector2 position)
        {
            HasMoveTarget = true;
            MoveTarget = position;
        }

        internal override void OnAttached()
        {
            HasMoveTarget = false;
            HasLastPosition = false;
            Physics2D.Register(this);
        }

        internal override void OnRemoved() => Physics2D.Unregister(this);
    }

    public static class Physics2D
    {
        internal static Vector2 Gravity = DefaultGravity;
        // Unity's default: raycasts also report trigger colliders.
        internal static bool QueriesHitTriggers = true;

        static Vector2 DefaultGravity => new Vector2(0f, -9.81f);

        // A body closer than radius - Slop to an edge is overlapping it; stops are held Skin short of contact.
        const float Slop = 0.02f;
        const float Skin = 0.005f;
        const int MaxSweeps = 4;

        static readonly List<Collider2D> sColliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> sBodies = new List<Rigidbody2D>();
        // Bit l2 of sIgnore[l1] set: layers l1 and l2 do not collide.
        static readonly uint[] sIgnore = new uint[32];
        static readonly Dictionary<long, TriggerPair> sPairs = new Dictionary<long, TriggerPair>();
        static readonly List<TriggerPair> sPairOrder = new List<TriggerPair>();
        static int sNextId;

        sealed class TriggerPair
        {
            internal Collider2D A;
            internal Collider2D B;
            internal bool Seen;
        }

        sealed class Live
        {
            internal Collider2D Collider;
            internal Shape2D Shape;
            internal Rigidbody2D Body;
            internal Effector2D Effector;
            internal int Layer;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(layer1), "Layers must be in 0..31.");
            }
            if (ignore)
            {
                sIgnore[layer1] |= 1u << layer2;
                sIgnore[layer2] |= 1u << layer1;
            }
            else
            {
                sIgnore[layer1] &= ~(1u << layer2);
                sIgnore[layer2] &= ~(1u << layer1);
            }
        }

        // The nearest collider in the mask along the ray; a ray starting inside a shape hits at its origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var result = new RaycastHit2D();
            float len = direction.magnitude;
            if (len < 1e-9f || float.IsNaN(distance))
            {
                return result;
            }
            distance = Math.Min(Math.Max(distance, 0f), 1e7f);
            var delta = direction * (distance / len);
            float best = float.MaxValue;
            foreach (var c in sColliders)
            {
                if (!IsLive(c) || (c.isTrigger && !QueriesHitTriggers) || (layerMask & (1 << (c.gameObject.layer & 31))) == 0)
                {
                    continue;
                }
                if (c.WorldShape().Raycast(origin, delta, out float f) && f < best)
                {
                    best = f;
                    result = new RaycastHit2D(c, origin + delta * f, f * distance);
                }
            }
            return result;
        }

        internal static void Register(Collider2D collider)
        {
            if (!collider.gameObject.IsAsset)
            {
                collider.Id = ++sNextId;
                sColliders.Add(collider);
            }
        }

        internal static void Unregister(Collider2D collider) => sColliders.Remove(collider);

        internal static void Register(Rigidbody2D body)
        {
            if (!body.gameObject.IsAsset)
            {
                sBodies.Add(body);
            }
        }

        internal static void Unregister(Rigidbody2D body) => sBodies.Remove(body);

        internal static void Reset()
        {
            sColliders.Clear();
            sBodies.Clear();
            Array.Clear(sIgnore, 0, sIgnore.Length);
            sPairs.Clear();
            sPairOrder.Clear();
            sNextId = 0;
            Gravity = DefaultGravity;
            QueriesHitTriggers = true;
        }

        static bool IsLive(Component c) => !c.IsDestroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        static Live MakeLive(Collider2D c)
        {
            var live = new Live { Collider = c, Shape = c.WorldShape(), Layer = c.gameObject.layer & 31 };
            live.Body = c.GetComponent<Rigidbody2D>();
            if (c.usedByEffector)
            {
                var effector = c.GetComponent<Effector2D>();
                if (effector != null && effector.enabled)
                {
                    live.Effector = effector;
                }
            }
            return live;
        }

        // An effector's mask replaces the layer matrix for its collider; otherwise the matrix decides.
        static bool CanCollide(Live a, Live b)
        {
            if (a.Effector != null || b.Effector != null)
            {
                return (a.Effector == null || a.Effector.Accepts(b.Layer)) && (b.Effector == null || b.Effector.Accepts(a.Layer));
            }
            return (sIgnore[a.Layer] & (1u << b.Layer)) == 0;
        }

        static bool IsOneWay(Live edge) => edge.Effector is PlatformEffector2D platform && platform.useOneWay;

        static Vector2 RemoveInto(Vector2 v, Vector2 normal)
        {
            float into = Geometry2D.Dot(v, normal);
            return into < 0f ? v - normal * into : v;
        }

        // One step: kinematic moves, dynamic bodies (integrated, swept against edges), then trigger messages.
        internal static void Simulate(float dt)
        {
            var bodies = sBodies.FindAll(b => IsLive(b));
            foreach (var body in bodies)
            {
                if (body.isKinematic && body.HasMoveTarget)
                {
                    body.HasMoveTarget = false;
                    body.position = body.MoveTarget;
                }
            }

            var live = new List<Live>();
            var edges = new List<Live>();
            foreach (var c in sColliders)
            {
                if (IsLive(c))
                {
                    var entry = MakeLive(c);
                    live.Add(entry);
                    // Only non-trigger edge colliders with no body or a kinematic one are solid in
                    // this stub; Unity also resolves contacts against every other collider shape
                    // and between dynamic bodies.
                    if (c is EdgeCollider2D && !c.isTrigger && (entry.Body == null || entry.Body.isKinematic))
                    {
                        edges.Add(entry);
                    }
                }
            }

            foreach (var body in bodies)
            {
                // Unlike Unity, where a kinematic Rigidbody2D still moves by its velocity, a
                // kinematic body here moves only through the MovePosition jump above or a position
                // set.
                if (!body.isKinematic)
                {
                    StepBody(body, live, edges, dt);
                }
            }

            // This stub sends only trigger messages; Unity also sends OnCollisionEnter2D,
            // OnCollisionStay2D and OnCollisionExit2D for solid contacts.
            UpdateTriggers(live);
        }

        static void StepBody(Rigidbody2D body, List<Live> live, List<Live> edges, float dt)
        {
            var pos = body.position;
            var velocity = body.velocity;
            Vector2 move;
            if (body.HasMoveTarget)
            {
                body.HasMoveTarget = false;
                move = body.MoveTarget - pos;
            }
            else
            {
                velocity = velocity + Gravity * (body.GravityScale * dt);
                move = velocity * dt;
            }

            // The body's solid circles, with the edges each of them can hit.
            var circles = new List<Live>();
            // Only circle colliders are swept, so a dynamic body with no circle moves straight
            // through every edge; Unity resolves all collider shapes.
            foreach (var entry in live)
            {
                if (entry.Body == body && entry.Collider is CircleCollider2D && !entry.Collider.isTrigger)
                {
                    circles.Add(entry);
                }
            }
            if (circles.Count > 0)
            {
                Depenetrate(body, circles, edges, ref pos, ref velocity);
                for (int k = 0; k < MaxSweeps && move.sqrMagnitude > 0f; k++)
                {
                    float bestT = float.MaxValue;
                    var bestNormal = new Vector2(0f, 0f);
                    foreach (var circle in circles)
                    {
                        var offset = circle.Collider.Origin - body.position;
                        var centre = pos + offset;
                        float r = circle.Shape.Radius;
                        foreach (var edge in edges)
                        {
                            if (!CanCollide(edge, circle))
                            {
                                continue;
                            }
                            for (int i = 0; i < edge.Shape.SegmentCount; i++)
                            {
                                var a = edge.Shape.A(i);
                                var b = edge.Shape.B(i);
                                // Already overlapping (passing through a one-way edge): no contact until clear of it.
                                if ((centre - Geometry2D.ClosestOnSegment(centre, a, b)).magnitude < r - Slop)
                                {
                                    continue;
                                }
                                if (Geometry2D.SweepDisk(centre, move, r, a, b, out float t, out Vector2 normal) && t < bestT
                                    && (!(edge.Effector is PlatformEffector2D platform) || platform.AcceptsNormal(normal)))
                                {
                                    bestT = t;
                                    bestNormal = normal;
                                }
                            }
                        }
                    }
                    if (bestT > 1f)
                    {
                        pos = pos + move;
                        break;
                    }
                    float safeT = Math.Max(0f, bestT - Skin / move.magnitude);
                    pos = pos + move * safeT;
                    move = RemoveInto(move * (1f - safeT), bestNormal);
                    velocity = RemoveInto(velocity, bestNormal);
                }
            }
            else
            {
                pos = pos + move;
            }

            body.velocity = velocity;
            body.position = pos;
            body.LastPosition = pos;
            body.HasLastPosition = true;
        }

        // Pushes a body's circles out of the two-sided edges they overlap (after a teleport), toward the side
        // the body came from.
        static void Depenetrate(Rigidbody2D body, List<Live> circles, List<Live> edges, ref Vector2 pos, ref Vector2 velocity)
        {
            var bodyStart = body.position;
            foreach (var circle in circles)
            {
                var offset = circle.Collider.Origin - bodyStart;
                float r = circle.Shape.Radius;
                foreach (var edge in edges)
                {
                    if (IsOneWay(edge) || !CanCollide(edge, circle))
                    {
                        continue;
                    }
                    for (int i = 0; i < edge.Shape.SegmentCount; i++)
                    {
                        var a = edge.Shape.A(i);
                        var b = edge.Shape.B(i);
                        var centre = pos + offset;
                        var away = centre - Geometry2D.ClosestOnSegment(centre, a, b);
                        float dist = away.magnitude;
                        if (dist >= r - Slop)
                        {
                            continue;
                        }
                        Vector2 normal;
                        if (dist > 1e-4f)
                        {
                            normal = away / dist;
                        }
                        else
                        {
                            var e = b - a;
                            normal = e.sqrMagnitude > 0f ? new Vector2(-e.y, e.x) / e.magnitude : new Vector2(0f, 1f);
                            float side = body.HasLastPosition ? Geometry2D.Dot(body.LastPosition + offset - a, normal) : 0f;
                            if (side < 0f || (side == 0f && (normal.y < 0f || (normal.y == 0f && normal.x < 0f))))
                            {
                                normal = -normal;
                            }
                        }
                        pos = pos + normal * (r - dist + Skin);
                        velocity = RemoveInto(velocity, normal);
                    }
                }
            }
        }

        // Pairs of overlapping colliders (at least one a trigger, not on the same body or object, layers colliding):
        // Enter on the first step, Stay after, Exit once they part or either is disabled, inactive or destroyed.
        // Each message goes to both objects, with the other collider as argument.
        static void UpdateTriggers(List<Live> live)
        {
            foreach (var pair in sPairOrder)
            {
                pair.Seen = false;
            }
            var current = new List<KeyValuePair<TriggerPair, bool>>();
            for (int i = 0; i < live.Count; i++)
            {
                var a = live[i];
                for (int j = i + 1; j < live.Count; j++)
                {
                    var b = live[j];
                    if (!a.Collider.isTrigger && !b.Collider.isTrigger)
                    {
                        continue;
                    }
                    if (ReferenceEquals(a.Collider.gameObject, b.Collider.gameObject)
                        || (a.Body != null && ReferenceEquals(a.Body, b.Body)))
                    {
                        continue;
                    }
                    // No Rigidbody2D is required on either collider, so two colliders with no
                    // body, one of them a trigger, get trigger messages here; Unity sends trigger
                    // messages only when at least one collider of the pair has a Rigidbody2D.
                    if (!CanCollide(a, b) || !a.Shape.Overlaps(b.Shape))
                    {
                        continue;
                    }
                    long key = ((long)a.Collider.Id << 32) | (uint)b.Collider.Id;
                    bool isNew = !sPairs.TryGetValue(key, out TriggerPair pair);
                    if (isNew)
                    {
                        pair = new TriggerPair { A = a.Collider, B = b.Collider };
                        sPairs.Add(key, pair);
                        sPairOrder.Add(pair);
                    }
                    pair.Seen = true;
                    current.Add(new KeyValuePair<TriggerPair, bool>(pair, isNew));
                }
            }

            var ended = sPairOrder.FindAll(p => !p.Seen);
            sPairOrder.RemoveAll(p => !p.Seen);
            foreach (var pair in ended)
            {
                sPairs.Remove(((long)pair.A.Id << 32) | (uint)pair.B.Id);
            }
            foreach (var pair in ended)
            {
                SendBoth(pair, "OnTriggerExit2D");
            }
            foreach (var entry in current)
            {
                SendBoth(entry.Key, entry.Value ? "OnTriggerEnter2D" : "OnTriggerStay2D");
            }
        }

        // Engine.Send skips objects that are inactive or destroyed.
        static void SendBoth(TriggerPair pair, string message)
        {
            Engine.Send(pair.A.gameObject, message, pair.B);
            Engine.Send(pair.B.gameObject, message, pair.A);
        }
    }
}
