// Replacements for Unity.Mathematics (int2, float4x4) and Odin's Sirenix.Utilities
// (HashSet<T>.AddRange): only the members the game calls.
using System.Collections.Generic;

namespace Unity.Mathematics
{
    public struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public static int2 operator +(int2 a, int2 b) => new(a.x + b.x, a.y + b.y);
    }

    public struct float4x4
    {
        private readonly float[] _values; // row by row

        public float4x4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
            float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            _values = new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        }

        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new() { values = m._values };
    }
}

namespace Sirenix.Utilities
{
    public static class HashSetExtensions
    {
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items) set.Add(item);
        }
    }
}
