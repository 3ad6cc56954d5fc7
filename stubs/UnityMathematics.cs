// Stand-in for Unity's Mathematics package (Unity.Mathematics): the vector, matrix, math and
// Random members that src/ calls. Matrices are built row by row; mul multiplies by a column vector.
using System;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct float4
    {
        public float x, y, z, w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float3 xyz => new float3(x, y, z);

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }

    public struct float3x3
    {
        /// <summary>
        /// Rows are kept in internal fields here, whereas Unity's float3x3 keeps public columns c0
        /// to c2; both constructors take their arguments row by row, so mul gives the same result.
        /// </summary>
        internal float3 row0, row1, row2;

        public float3x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            row0 = new float3(m00, m01, m02);
            row1 = new float3(m10, m11, m12);
            row2 = new float3(m20, m21, m22);
        }
    }

    public struct float4x4
    {
        /// <summary>
        /// Likewise rows here, where Unity's float4x4 exposes public columns c0 to c3.
        /// </summary>
        internal float4 row0, row1, row2, row3;

        public float4x4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
                        float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            row0 = new float4(m00, m01, m02, m03);
            row1 = new float4(m10, m11, m12, m13);
            row2 = new float4(m20, m21, m22, m23);
            row3 = new float4(m30, m31, m32, m33);
        }
    }

    public static class math
    {
        public static int asint(float x) => BitConverter.SingleToInt32Bits(x);
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static float abs(float x) => Math.Abs(x);
        public static float max(float x, float y) => Math.Max(x, y);
        public static bool isfinite(float x) => float.IsFinite(x);
        public static float dot(float x, float y) => x * y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float3 mul(float3x3 m, float3 v) => new float3(dot(m.row0, v), dot(m.row1, v), dot(m.row2, v));
        public static float4 mul(float4x4 m, float4 v) => new float4(dot(m.row0, v), dot(m.row1, v), dot(m.row2, v), dot(m.row3, v));
    }

    /// <summary>
    /// A xorshift generator over 32 bits of state; a zero state would only ever give zero, so it is
    /// refused.
    /// </summary>
    public struct Random
    {
        private uint state;

        public Random(uint seed)
        {
            if (seed == 0)
                throw new ArgumentException("Random seed must be non-zero", nameof(seed));
            state = seed;
            NextState();
        }

        private uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public uint NextUInt() => NextState();
        public int NextInt() => (int)NextState() ^ int.MinValue;
        public float NextFloat() => (NextState() >> 9) * (1.0f / 8388608.0f);
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
    }
}
