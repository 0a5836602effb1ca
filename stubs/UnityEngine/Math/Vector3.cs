// Stand-in for the Unity engine: Vector3 (headless, for running the game's scripts).
using System;
using System.Globalization;

namespace UnityEngine
{
    // Left-handed, +Y up, +Z forward. Cross uses the usual component formula.
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>, IFormattable
    {
        public const float kEpsilon = 1e-5f;
        public const float kEpsilonNormalSqrt = 1e-15f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
        }

        /// <summary>
        /// Unity also has back, left and the infinity vectors; this stub defines only these six.
        /// </summary>
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => Normalize(this);

        // Zero when the length is too small to normalise.
        public static Vector3 Normalize(Vector3 value)
        {
            float mag = value.magnitude;
            if (mag > kEpsilon) return value / mag;
            return zero;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(
                lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.x * rhs.y - lhs.y * rhs.x);
        }

        // Unsigned angle in degrees (0..180); 0 when either vector is (near) zero.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < kEpsilonNormalSqrt) return 0f;
            float dot = Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f);
            return (float)Math.Acos(dot) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Unity's Slerp, LerpUnclamped, Project, ProjectOnPlane, ClampMagnitude, Reflect,
        /// SignedAngle, Min and Max have no counterpart in this stub.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float dx = target.x - current.x;
            float dy = target.y - current.y;
            float dz = target.z - current.z;
            float sqDist = dx * dx + dy * dy + dz * dz;
            if (sqDist == 0f || (maxDistanceDelta >= 0f && sqDist <= maxDistanceDelta * maxDistanceDelta))
                return target;
            float dist = (float)Math.Sqrt(sqDist);
            float k = maxDistanceDelta / dist;
            return new Vector3(current.x + dx * k, current.y + dy * k, current.z + dz * k);
        }

        // Rotates 'from' (unit) by 'angle' radians in the plane it spans with 'to' (unit, cos = dot).
        // When the two are (anti)parallel, any perpendicular plane is used.
        private static Vector3 RotateInPlane(Vector3 from, Vector3 to, double dot, double angle)
        {
            double ox = to.x - from.x * dot, oy = to.y - from.y * dot, oz = to.z - from.z * dot;
            double olen = Math.Sqrt(ox * ox + oy * oy + oz * oz);
            if (olen < 1e-6)
            {
                // Pick a perpendicular: prefer one in the horizontal plane when possible.
                Vector3 p = Cross(from, up);
                if (p.sqrMagnitude < 1e-6f) p = Cross(from, right);
                p = Normalize(p);
                ox = p.x; oy = p.y; oz = p.z;
            }
            else
            {
                ox /= olen; oy /= olen; oz /= olen;
            }
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector3((float)(from.x * c + ox * s), (float)(from.y * c + oy * s), (float)(from.z * c + oz * s));
        }

        // Turns current's direction toward target's by at most maxRadiansDelta and its length
        // toward target's by at most maxMagnitudeDelta. A negative maxRadiansDelta turns away
        // (at most to the opposite direction).
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float currentMag = current.magnitude;
            float targetMag = target.magnitude;
            if (currentMag > kEpsilon && targetMag > kEpsilon)
            {
                Vector3 from = current / currentMag;
                Vector3 to = target / targetMag;
                double dot = Math.Max(-1.0, Math.Min(1.0, (double)from.x * to.x + (double)from.y * to.y + (double)from.z * to.z));
                double angle = Math.Acos(dot);
                float newMag = Mathf.MoveTowards(currentMag, targetMag, maxMagnitudeDelta);
                if (maxRadiansDelta >= angle) return to * newMag;
                if (angle - maxRadiansDelta >= Math.PI) return -to * newMag;
                return RotateInPlane(from, to, dot, maxRadiansDelta) * newMag;
            }
            return MoveTowards(current, target, maxMagnitudeDelta);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        /// <summary>
        /// Unity also defines float * Vector3; here only the vector-first order exists, so 2f * v
        /// does not compile against this stub.
        /// </summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        // Approximate equality (squared distance below ~1e-10), as in Unity.
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            float dx = lhs.x - rhs.x;
            float dy = lhs.y - rhs.y;
            float dz = lhs.z - rhs.z;
            return dx * dx + dy * dy + dz * dz < 9.99999944E-11f;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        // Equals is exact (component-wise), unlike ==.
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        /// <summary>
        /// Hash values differ from Unity's, which mixes the components with shifts (x ^ y &lt;&lt;
        /// 2 ^ z &gt;&gt; 2); lookups by equality still behave the same.
        /// </summary>
        public override int GetHashCode() => unchecked((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode());

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", "
                + z.ToString(format, formatProvider) + ")";
        }
    }
}
