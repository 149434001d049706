// A plain stand-in for the Unity engine, not the engine itself: vectors, rotations and the number
// helpers that the bot scripts call. System.Numerics does the rotation work.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => System.MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        internal N.Vector3 numerics => new N.Vector3(x, y, z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Quaternion
    {
        readonly N.Quaternion value;

        Quaternion(N.Quaternion value) => this.value = value;

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        /// <summary>The rotation that turns forward (+z) to the direction, turning about y and then x; identity for a zero direction.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            // A zero direction gives identity here without a word, while Unity also logs a message
            // that the look rotation viewing vector is zero.
            if (forward.sqrMagnitude == 0)
                return identity;
            Vector3 d = forward.normalized;
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(System.MathF.Atan2(d.x, d.z), -System.MathF.Asin(d.y), 0));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Lerp(a.value, b.value, Mathf.Clamp(t, 0, 1)));

        /// <summary>Degrees about z, then x, then y, as in the engine.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            const float radians = System.MathF.PI / 180;
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(euler.y * radians, euler.x * radians, euler.z * radians));
        }

        internal static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.value));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => new Vector3(N.Vector3.Transform(point.numerics, rotation.value));
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>From min to max, max excluded.</summary>
        public static int Range(int min, int max) => generator.Next(min, max);

        /// <summary>From min to max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)(generator.Next() / (double)(int.MaxValue - 1));
    }
}
