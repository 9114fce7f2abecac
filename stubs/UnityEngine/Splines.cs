// Stand-in for Unity's Splines package (UnityEngine.Splines) and Unity.Mathematics' float3: the curve work that Path.cs needs.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace Unity.Mathematics
{
    /// <summary>
    /// Has no arithmetic operators in this stub, whereas Unity.Mathematics' float3 defines +, -, *
    /// and more.
    /// </summary>
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
    }
}

namespace UnityEngine.Splines
{
    public enum TangentMode { AutoSmooth, Linear, Mirrored, Continuous, Broken }

    /// <summary>
    /// Has no Rotation in this stub, so the tangents are plain offsets from Position, whereas
    /// Unity's BezierKnot also holds a Rotation that turns its tangents.
    /// </summary>
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;

        public BezierKnot(float3 position)
        {
            Position = position;
            TangentIn = default;
            TangentOut = default;
        }
    }

    public class Spline
    {
        const int Steps = 64;
        List<BezierKnot> knots = new List<BezierKnot>();
        float3[] samples;
        float[] cumulative;

        public IEnumerable<BezierKnot> Knots
        {
            get => knots;
            set
            {
                knots = value == null ? new List<BezierKnot>() : new List<BezierKnot>(value);
                samples = null;
            }
        }

        /// <summary>
        /// The mode is not stored in this stub: AutoSmooth and Linear rewrite the tangents once,
        /// and the other modes leave them unchanged. Unity's Spline keeps a mode for each knot and
        /// keeps the tangents in line with it as knots change.
        /// </summary>
        public void SetTangentMode(TangentMode mode)
        {
            int n = knots.Count;
            for (int i = 0; i < n; i++)
            {
                var k = knots[i];
                if (mode == TangentMode.Linear || n < 2)
                {
                    k.TangentIn = default;
                    k.TangentOut = default;
                }
                else if (mode == TangentMode.AutoSmooth)
                {
                    float3 p = k.Position;
                    if (i == 0)
                    {
                        k.TangentOut = Scale(Sub(knots[1].Position, p), 1f / 3f);
                        k.TangentIn = Scale(k.TangentOut, -1f);
                    }
                    else if (i == n - 1)
                    {
                        k.TangentIn = Scale(Sub(knots[i - 1].Position, p), 1f / 3f);
                        k.TangentOut = Scale(k.TangentIn, -1f);
                    }
                    else
                    {
                        float3 prev = knots[i - 1].Position, next = knots[i + 1].Position;
                        float3 dir = Sub(next, prev);
                        float len = Length(dir);
                        dir = len > 1e-6f ? Scale(dir, 1f / len) : default;
                        k.TangentOut = Scale(dir, Length(Sub(next, p)) / 3f);
                        k.TangentIn = Scale(dir, -Length(Sub(p, prev)) / 3f);
                    }
                }
                knots[i] = k;
            }
            samples = null;
        }

        public float GetLength()
        {
            Build();
            return cumulative.Length == 0 ? 0f : cumulative[cumulative.Length - 1];
        }

        public float3 EvaluatePosition(float t)
        {
            Build();
            if (samples.Length == 0) return default;
            if (samples.Length == 1) return samples[0];
            float total = cumulative[cumulative.Length - 1];
            float target = Math.Clamp(t, 0f, 1f) * total;
            if (total <= 0f || target <= 0f) return samples[0];
            if (target >= total) return samples[samples.Length - 1];
            int lo = 0, hi = cumulative.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (cumulative[mid] <= target) lo = mid; else hi = mid;
            }
            float span = cumulative[hi] - cumulative[lo];
            float f = span > 0f ? (target - cumulative[lo]) / span : 0f;
            float3 a = samples[lo], b = samples[hi];
            return new float3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
        }

        void Build()
        {
            if (samples != null) return;
            int n = knots.Count;
            if (n < 2)
            {
                samples = n == 0 ? new float3[0] : new[] { knots[0].Position };
                cumulative = n == 0 ? new float[0] : new[] { 0f };
                return;
            }
            int count = (n - 1) * Steps + 1;
            samples = new float3[count];
            cumulative = new float[count];
            samples[0] = knots[0].Position;
            for (int s = 0; s < n - 1; s++)
            {
                float3 p0 = knots[s].Position, p3 = knots[s + 1].Position;
                float3 p1 = Add(p0, knots[s].TangentOut), p2 = Add(p3, knots[s + 1].TangentIn);
                for (int j = 1; j <= Steps; j++)
                {
                    int idx = s * Steps + j;
                    samples[idx] = j == Steps ? p3 : Bezier(p0, p1, p2, p3, (float)j / Steps);
                    cumulative[idx] = cumulative[idx - 1] + Length(Sub(samples[idx], samples[idx - 1]));
                }
            }
        }

        static float3 Bezier(float3 p0, float3 p1, float3 p2, float3 p3, float t)
        {
            float u = 1f - t, a = u * u * u, b = 3f * u * u * t, c = 3f * u * t * t, d = t * t * t;
            return new float3(
                a * p0.x + b * p1.x + c * p2.x + d * p3.x,
                a * p0.y + b * p1.y + c * p2.y + d * p3.y,
                a * p0.z + b * p1.z + c * p2.z + d * p3.z);
        }

        static float3 Add(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        static float3 Sub(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        static float3 Scale(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        static float Length(float3 a) => (float)Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
    }
}
