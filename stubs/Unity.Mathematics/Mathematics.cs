// Stand-in for Unity's Unity.Mathematics (vectors, quaternion, math, Random): not Unity's code, written from the game's calls.
#pragma warning disable CS8981 // lower-case type names as in Unity.Mathematics
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float2 xz => new float2(x, z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => a * s;
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);

        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 i && Equals(i);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }

    /// <summary>Unit quaternion, value = (x, y, z, w) with w the scalar part.</summary>
    [Serializable]
    public struct quaternion
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);

        internal float3 xyz => new float3(value.x, value.y, value.z);

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f), c = MathF.Cos(angle * 0.5f);
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, c);
        }

        /// <summary>Rotation whose z axis is forward and whose y axis lies in the plane of up; identity when degenerate.</summary>
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.length(forward), ul = math.length(up);
            if (!(fl > 1e-17f) || !(ul > 1e-17f) || float.IsInfinity(fl) || float.IsInfinity(ul)) return identity;
            float3 f = forward * (1f / fl);
            float3 r = math.cross(up * (1f / ul), f);
            float rl = math.length(r);
            if (!(rl > 1e-17f)) return identity;
            r = r * (1f / rl);
            return FromBasis(r, math.cross(f, r), f);
        }

        // Columns r, u, f of a rotation matrix to a quaternion (largest-component method).
        static quaternion FromBasis(float3 r, float3 u, float3 f)
        {
            float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
            float tr = m00 + m11 + m22;
            if (tr > 0f)
            {
                float s = MathF.Sqrt(tr + 1f) * 2f;
                return new quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            float t = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new quaternion((m02 + m20) / t, (m12 + m21) / t, 0.25f * t, (m10 - m01) / t);
        }

        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }

    public static class math
    {
        public const float PI = 3.14159265358979323846f;

        public static int min(int a, int b) => a < b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float clamp(float v, float lo, float hi) => v < lo ? lo : (v > hi ? hi : v);
        public static float saturate(float v) => clamp(v, 0f, 1f);
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float floor(float v) => MathF.Floor(v);
        public static float abs(float v) => MathF.Abs(v);
        public static float3 abs(float3 v) => new float3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static float degrees(float radians) => radians * (180f / PI);
        public static float radians(float degrees) => degrees * (PI / 180f);

        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float length(float2 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(a - b);
        /// <summary>v / |v|, or zero when v is (almost) zero.</summary>
        public static float3 normalizesafe(float3 v)
        {
            float l2 = dot(v, v);
            return l2 > 1.17549435e-38f ? v * (1f / MathF.Sqrt(l2)) : default;
        }
        public static float3 forward() => new float3(0f, 0f, 1f);
        public static float3 up() => new float3(0f, 1f, 0f);

        static float dot(quaternion a, quaternion b) => a.value.x * b.value.x + a.value.y * b.value.y + a.value.z * b.value.z + a.value.w * b.value.w;
        static quaternion scale(quaternion q, float s) => new quaternion(q.value.x * s, q.value.y * s, q.value.z * s, q.value.w * s);
        static quaternion add(quaternion a, quaternion b) => new quaternion(a.value.x + b.value.x, a.value.y + b.value.y, a.value.z + b.value.z, a.value.w + b.value.w);

        public static quaternion normalize(quaternion q) => scale(q, 1f / MathF.Sqrt(dot(q, q)));
        /// <summary>Inverse: conjugate divided by the squared norm.</summary>
        public static quaternion inverse(quaternion q)
        {
            float n = 1f / dot(q, q);
            return new quaternion(-q.value.x * n, -q.value.y * n, -q.value.z * n, q.value.w * n);
        }
        /// <summary>v rotated by the unit quaternion q (q v q*).</summary>
        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.xyz;
            float3 t = cross(u, v) * 2f;
            return v + t * q.value.w + cross(u, t);
        }
        /// <summary>Spherical interpolation along the shorter arc; normalized lerp when the two are nearly equal.</summary>
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float d = dot(a, b);
            if (d < 0f) { d = -d; b = scale(b, -1f); }
            if (d > 0.9995f) return normalize(add(scale(a, 1f - t), scale(b, t)));
            float angle = MathF.Acos(d), s = 1f / MathF.Sin(angle);
            return add(scale(a, MathF.Sin(angle * (1f - t)) * s), scale(b, MathF.Sin(angle * t) * s));
        }
    }

    /// <summary>Xorshift32 generator; a copy continues the same sequence independently.</summary>
    [Serializable]
    public struct Random
    {
        public uint state;
        /// <summary>
        /// A zero seed is swapped for a fixed one here; Unity's Random rejects a zero seed with an
        /// exception when collections checks are on.
        /// </summary>
        public Random(uint seed) { state = seed == 0 ? 0x6E624EB7u : seed; NextState(); }

        uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);
        /// <summary>Uniform in [min, max); min when max &lt;= min.</summary>
        public int NextInt(int min, int max)
        {
            // A max below min gives min here; Unity's NextInt throws for it when collections
            // checks are on.
            if (max <= min) return min;
            uint range = (uint)(max - min);
            return (int)((NextState() * (ulong)range) >> 32) + min;
        }
    }
}
