// Stand-in for UnityEngine (math types, part M): only the members the game calls. Not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Rotation as a unit quaternion (x, y, z vector part, w scalar part).</summary>
    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation by angles in degrees, applied as Unity does: around Z, then X, then Y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = Axis(x, 1f, 0f, 0f), qy = Axis(y, 0f, 1f, 0f), qz = Axis(z, 0f, 0f, 1f);
            return qy * qx * qz;
        }

        private static Quaternion Axis(float deg, float ax, float ay, float az)
        {
            double half = deg * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        /// <summary>Rotation whose +Z looks along forward and whose +Y leans toward up;
        /// identity for a zero forward (Unity logs and does the same).</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f) return identity;
            Vector3 r = Vector3.Cross(up, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            // Basis columns r, u, f form the rotation matrix; convert it to a quaternion.
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                return new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
        }

        /// <summary>The opposite rotation.</summary>
        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        /// <summary>Composition: b is applied first, then a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Rotates the point v.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Rows(q, out Vector3 r0, out Vector3 r1, out Vector3 r2);
            return new Vector3(r0.x * v.x + r0.y * v.y + r0.z * v.z,
                               r1.x * v.x + r1.y * v.y + r1.z * v.z,
                               r2.x * v.x + r2.y * v.y + r2.z * v.z);
        }

        /// <summary>Rows of the 3x3 rotation matrix of q.</summary>
        internal static void Rows(Quaternion q, out Vector3 r0, out Vector3 r1, out Vector3 r2)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            r0 = new Vector3(1f - 2f * (yy + zz), 2f * (xy - wz), 2f * (xz + wy));
            r1 = new Vector3(2f * (xy + wz), 1f - 2f * (xx + zz), 2f * (yz - wx));
            r2 = new Vector3(2f * (xz - wy), 2f * (yz + wx), 1f - 2f * (xx + yy));
        }
    }

    /// <summary>4x4 matrix; mRC is row R, column C. Points are column vectors (M * p).</summary>
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        /// <summary>Translation * rotation * scale.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Quaternion.Rows(q, out Vector3 r0, out Vector3 r1, out Vector3 r2);
            return new Matrix4x4
            {
                m00 = r0.x * s.x, m01 = r0.y * s.y, m02 = r0.z * s.z, m03 = pos.x,
                m10 = r1.x * s.x, m11 = r1.y * s.y, m12 = r1.z * s.z, m13 = pos.y,
                m20 = r2.x * s.x, m21 = r2.y * s.y, m22 = r2.z * s.z, m23 = pos.z,
                m33 = 1f,
            };
        }

        /// <summary>Perspective projection for the given near-plane box (OpenGL convention, as Unity).</summary>
        public static Matrix4x4 Frustum(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            return new Matrix4x4
            {
                m00 = 2f * zNear / (right - left), m02 = (right + left) / (right - left),
                m11 = 2f * zNear / (top - bottom), m12 = (top + bottom) / (top - bottom),
                m22 = -(zFar + zNear) / (zFar - zNear), m23 = -2f * zFar * zNear / (zFar - zNear),
                m32 = -1f,
            };
        }

        /// <summary>Transforms a point by the upper 3x4 part (no projection).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);
    }
}
