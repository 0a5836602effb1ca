// Stand-in for the Unity engine: Quaternion (headless, for running the game's scripts).
using System;

namespace UnityEngine
{
    // Unit quaternion rotations. The usual (right-handed) formulas applied to the raw numbers give
    // Unity's left-handed behaviour: +90 about Y turns forward into right, +90 about X turns forward
    // into down, +90 about Z turns right into up.
    [Serializable]
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        private static Quaternion FromDoubles(double x, double y, double z, double w)
        {
            return new Quaternion((float)x, (float)y, (float)z, (float)w);
        }

        // Hamilton product: the result applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // Rotates the vector: v' = q v q^-1 (q assumed unit length).
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // t = 2 * cross(q.xyz, v); v' = v + w * t + cross(q.xyz, t)
            float qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
            float tx = 2f * (qy * point.z - qz * point.y);
            float ty = 2f * (qz * point.x - qx * point.z);
            float tz = 2f * (qx * point.y - qy * point.x);
            return new Vector3(
                point.x + qw * tx + (qy * tz - qz * ty),
                point.y + qw * ty + (qz * tx - qx * tz),
                point.z + qw * tz + (qx * ty - qy * tx));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double ax = axis.x, ay = axis.y, az = axis.z;
            double len = Math.Sqrt(ax * ax + ay * ay + az * az);
            if (len < 1e-10) return identity;
            double half = angle * (Math.PI / 180.0) * 0.5;
            double s = Math.Sin(half) / len;
            return FromDoubles(ax * s, ay * s, az * s, Math.Cos(half));
        }

        // Angles in degrees. Rotates z about Z, then x about X, then y about Y (world axes),
        // i.e. q = qY * qX * qZ.
        public static Quaternion Euler(float x, float y, float z)
        {
            double d2r = Math.PI / 180.0 * 0.5;
            double hx = x * d2r, hy = y * d2r, hz = z * d2r;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            return FromDoubles(
                sx * cy * cz + cx * sy * sz,
                cx * sy * cz - sx * cy * sz,
                cx * cy * sz - sx * sy * cz,
                cx * cy * cz + sx * sy * sz);
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        private static float WrapDegrees(double deg)
        {
            deg %= 360.0;
            if (deg < 0.0) deg += 360.0;
            else if (deg == 0.0) deg = 0.0; // no negative zero
            float f = (float)deg;
            if (f >= 360f) f = 0f;
            return f;
        }

        // Degrees for the same Z-X-Y convention as Euler, each in [0, 360).
        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
                if (n < 1e-20) return Vector3.zero;
                qx /= n; qy /= n; qz /= n; qw /= n;

                // Rotation matrix entries (row, column) for R = Ry * Rx * Rz.
                double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
                double m01 = 2.0 * (qx * qy - qw * qz);
                double m10 = 2.0 * (qx * qy + qw * qz);
                double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);
                double m12 = 2.0 * (qy * qz - qw * qx);
                double m20 = 2.0 * (qx * qz - qw * qy);
                double m21 = 2.0 * (qy * qz + qw * qx);

                // Row 1 of R is (cos x sin z, cos x cos z, -sin x).
                double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
                double ex = Math.Atan2(-m12, cosX);
                // Gimbal lock (x = +-90): z is undefined, so it is set to 0 and y takes the whole turn.
                double ez = cosX > 1e-5 ? Math.Atan2(m10, m11) : 0.0;
                // y from R * Rz(z)^T = Ry * Rx, whose first column is (cos y, 0, -sin y); this stays
                // consistent with the chosen z even near the lock.
                double sz = Math.Sin(ez), cz = Math.Cos(ez);
                double ey = Math.Atan2(sz * m21 - cz * m20, cz * m00 - sz * m01);
                const double r2d = 180.0 / Math.PI;
                return new Vector3(WrapDegrees(ex * r2d), WrapDegrees(ey * r2d), WrapDegrees(ez * r2d));
            }
            set
            {
                this = Euler(value);
            }
        }

        // Rotation from a 3x3 matrix given by its columns (images of X, Y and Z).
        private static Quaternion FromBasis(double m00, double m10, double m20, double m01, double m11, double m21,
            double m02, double m12, double m22)
        {
            double trace = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            return FromDoubles(qx / n, qy / n, qz / n, qw / n);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        // Rotates +Z onto forward and +Y as close as possible to upwards. Identity for a zero forward.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            double fx = forward.x, fy = forward.y, fz = forward.z;
            double fl = Math.Sqrt(fx * fx + fy * fy + fz * fz);
            if (fl < 1e-10) return identity;
            fx /= fl; fy /= fl; fz /= fl;

            // right = up x forward, newUp = forward x right.
            double ux = upwards.x, uy = upwards.y, uz = upwards.z;
            double rx = uy * fz - uz * fy;
            double ry = uz * fx - ux * fz;
            double rz = ux * fy - uy * fx;
            double rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            if (ul < 1e-10 || rl < 1e-6 * ul)
            {
                // Up is zero or parallel to forward: fall back to the shortest turn from +Z.
                return FromToRotation(Vector3.forward, new Vector3((float)fx, (float)fy, (float)fz));
            }
            rx /= rl; ry /= rl; rz /= rl;
            double nx = fy * rz - fz * ry;
            double ny = fz * rx - fx * rz;
            double nz = fx * ry - fy * rx;
            return FromBasis(rx, ry, rz, nx, ny, nz, fx, fy, fz);
        }

        // Shortest rotation turning fromDirection onto toDirection.
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            double ax = fromDirection.x, ay = fromDirection.y, az = fromDirection.z;
            double bx = toDirection.x, by = toDirection.y, bz = toDirection.z;
            double al = Math.Sqrt(ax * ax + ay * ay + az * az);
            double bl = Math.Sqrt(bx * bx + by * by + bz * bz);
            if (al < 1e-10 || bl < 1e-10) return identity;
            ax /= al; ay /= al; az /= al;
            bx /= bl; by /= bl; bz /= bl;
            double dot = ax * bx + ay * by + az * bz;
            if (dot < -1.0 + 1e-9)
            {
                // Opposite: half turn about a perpendicular axis, preferring one in the plane of world up.
                double px = -ay * ax, py = 1.0 - ay * ay, pz = -ay * az; // up minus its component along 'from'
                double pl = Math.Sqrt(px * px + py * py + pz * pz);
                if (pl < 1e-6)
                {
                    px = 1.0 - ax * ax; py = -ax * ay; pz = -ax * az; // right minus its component along 'from'
                    pl = Math.Sqrt(px * px + py * py + pz * pz);
                }
                return FromDoubles(px / pl, py / pl, pz / pl, 0.0);
            }
            // Half-way quaternion: (from x to, 1 + from . to), normalised.
            double cx = ay * bz - az * by;
            double cy = az * bx - ax * bz;
            double cz = ax * by - ay * bx;
            double cw = 1.0 + dot;
            double n = Math.Sqrt(cx * cx + cy * cy + cz * cz + cw * cw);
            return FromDoubles(cx / n, cy / n, cz / n, cw / n);
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float n = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
            if (n <= 0f) return identity;
            if (Math.Abs(n - 1f) < 1e-6f) return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
        }
    }
}
