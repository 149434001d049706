// A plain stand-in for the Unity engine, not the engine itself: box colliders, raycasts against them,
// and a character controller that stands its object on the ground.
using System.Linq;

namespace UnityEngine
{
    /// <summary>A box of that size around the object's position and the center offset, turning with the object.</summary>
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public bool isTrigger;
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest hit within maxDistance on a collider of an active scene object whose layer is in
        /// the mask. Triggers and colliders that hold the origin are not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = default;
            direction = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            var colliders = Engine.objects.Where(o => o.activeInHierarchy && (layerMask & 1 << o.layer) != 0)
                .SelectMany(o => o.components).OfType<Collider>().Where(c => !c.isTrigger);

            foreach (Collider box in colliders)
            {
                Quaternion toBox = Quaternion.Inverse(box.transform.rotation);
                float? distance = Enter(toBox * (origin - box.transform.position) - box.center, toBox * direction, box.size * 0.5f);
                if (distance is float d && d <= nearest)
                {
                    nearest = d;
                    found = true;
                    hitInfo = new RaycastHit { transform = box.transform, point = origin + direction * d };
                }
            }

            return found;
        }

        /// <summary>How far along the ray it enters the box around zero; null where it misses it or starts inside.</summary>
        static float? Enter(Vector3 start, Vector3 direction, Vector3 halfSize)
        {
            float[] s = { start.x, start.y, start.z }, d = { direction.x, direction.y, direction.z }, h = { halfSize.x, halfSize.y, halfSize.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;

            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (System.Math.Abs(s[i]) > h[i])
                        return null;
                    continue;
                }
                float a = (-h[i] - s[i]) / d[i], b = (h[i] - s[i]) / d[i];
                enter = System.Math.Max(enter, System.Math.Min(a, b));
                exit = System.Math.Min(exit, System.Math.Max(a, b));
            }

            return enter >= 0 && enter <= exit ? enter : null;
        }
    }

    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>Its object's position is the body's centre, with the feet height / 2 below it.</summary>
    public class CharacterController : Component
    {
        public float height = 2;

        public Vector3 velocity { get; private set; }

        public bool isGrounded { get; private set; }

        /// <summary>
        /// Moves the object. Where the feet would pass below the top of the ground under them (the nearest
        /// collider below), it stands them on it and reports Below.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 from = transform.position;
            Vector3 to = from + motion;
            CollisionFlags flags = CollisionFlags.None;

            if (Physics.Raycast(new Vector3(to.x, from.y, to.z), -Vector3.up, out RaycastHit ground, Mathf.Infinity) && to.y - height / 2 <= ground.point.y)
            {
                to.y = ground.point.y + height / 2;
                flags = CollisionFlags.Below;
            }

            transform.position = to;
            velocity = Time.deltaTime > 0 ? (to - from) * (1 / Time.deltaTime) : Vector3.zero;
            isGrounded = flags == CollisionFlags.Below;
            return flags;
        }
    }
}
