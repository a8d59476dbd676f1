// Stand-in for Unity's physics: rigidbodies moved each step (gravity, drag), box colliders that
// report OnCollisionEnter when they begin to overlap, and a downward sphere cast. There is no contact
// response: nothing rests on or pushes anything.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Acceleration and Impulse; only these two exist here.
    /// </summary>
    public enum ForceMode { Force, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;

        /// <summary>
        /// Mass is 1: a Force changes the velocity by force times the step, a VelocityChange by itself.
        /// </summary>
        public void AddForce(Vector3 _force, ForceMode _mode)
        {
            if (isKinematic) return;
            velocity += _mode == ForceMode.Force ? _force * Time.deltaTime : _force;
        }

        public void AddRelativeForce(Vector3 _force, ForceMode _mode) { AddForce(transform.ToWorld(_force), _mode); }
    }

    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// World centre and half extents of the box, turned about y.
        /// </summary>
        internal void Box(out Vector3 _centre, out Vector3 _half)
        {
            _centre = transform.position + transform.ToWorld(center);
            Vector3 x = transform.ToWorld(new Vector3(size.x * 0.5f, 0f, 0f));
            Vector3 z = transform.ToWorld(new Vector3(0f, 0f, size.z * 0.5f));
            _half = new Vector3(Math.Abs(x.x) + Math.Abs(z.x), size.y * 0.5f, Math.Abs(x.z) + Math.Abs(z.z));
        }
    }

    public class BoxCollider : Collider { }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        internal static void Simulate(float _step)
        {
            foreach (Rigidbody body in Engine.Live<Rigidbody>())
            {
                if (body.isKinematic) continue;
                if (body.useGravity) body.velocity += gravity * _step;
                body.velocity *= Mathf.Clamp01(1f - body.drag * _step);
                body.transform.position += body.velocity * _step;
            }

            List<Collider> colliders = Engine.Live<Collider>();
            HashSet<(int, int)> now = new HashSet<(int, int)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            HashSet<Collider> moving = new HashSet<Collider>(colliders.FindAll(Dynamic));
            foreach (Collider a in colliders)
            {
                if (!moving.Contains(a)) continue;
                foreach (Collider b in colliders)
                {
                    if (a == b || (moving.Contains(b) && b.id < a.id) || !Overlap(a, b)) continue;
                    (int, int) key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add((a, b));
                }
            }
            touching = now;
            foreach ((Collider a, Collider b) in entered)
            {
                Send(a.gameObject, b.gameObject);
                Send(b.gameObject, a.gameObject);
            }
        }

        private static bool Dynamic(Collider _collider)
        {
            Rigidbody body = _collider.GetComponent<Rigidbody>();
            return body != null && !body.isKinematic;
        }

        private static bool Overlap(Collider _a, Collider _b)
        {
            _a.Box(out Vector3 ca, out Vector3 ha);
            _b.Box(out Vector3 cb, out Vector3 hb);
            return Math.Abs(ca.x - cb.x) < ha.x + hb.x && Math.Abs(ca.y - cb.y) < ha.y + hb.y && Math.Abs(ca.z - cb.z) < ha.z + hb.z;
        }

        private static void Send(GameObject _to, GameObject _other)
        {
            if (!_to.activeInHierarchy) return;
            Collision collision = new Collision { gameObject = _other };
            foreach (Component component in _to.components.ToArray())
            {
                (component as MonoBehaviour)?.Send("OnCollisionEnter", collision);
            }
        }

        public static bool SphereCast(Ray _ray, float _radius, out RaycastHit _hitInfo, float _maxDistance)
        {
            // Unity's overload without a mask uses Physics.DefaultRaycastLayers, which leaves out
            // the Ignore Raycast layer; this stub passes ~0 and so tests every layer.
            return SphereCast(_ray.origin, _radius, _ray.direction, out _hitInfo, _maxDistance, ~0);
        }

        /// <summary>
        /// The game's scripts only cast straight down: this hits the highest collider top below the
        /// origin within _maxDistance, among the active colliders on the layers of _layerMask.
        /// </summary>
        public static bool SphereCast(Vector3 _origin, float _radius, Vector3 _direction, out RaycastHit _hitInfo, float _maxDistance, int _layerMask)
        {
            _hitInfo = new RaycastHit();
            bool hit = false;
            foreach (Collider collider in Engine.Live<Collider>())
            {
                if ((_layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                collider.Box(out Vector3 centre, out Vector3 half);
                float top = centre.y + half.y;
                bool under = Math.Abs(_origin.x - centre.x) <= half.x + _radius && Math.Abs(_origin.z - centre.z) <= half.z + _radius;
                // _direction is ignored, where Unity sweeps along it. A top within _radius above
                // the sphere's lowest point still counts as a hit here, while Unity skips
                // colliders the sphere already overlaps at its start. The hit point is the spot on
                // the top straight under the origin, not where the sphere touches.
                if (under && top <= _origin.y && _origin.y - _radius - top <= _maxDistance && (!hit || top > _hitInfo.point.y))
                {
                    hit = true;
                    _hitInfo.point = new Vector3(_origin.x, top, _origin.z);
                }
            }
            return hit;
        }
    }
}
