using UnityEngine;
using LastRide.ProcGen;

namespace LastRide.Level
{
    /// <summary>
    /// Terrain function: (x, z) -> height, built around the authored road path. No
    /// MonoBehaviour and no scene dependency. Every candidate cross-section is
    /// represented by an authored-path point's position, the path's right vector and
    /// its half width; the road's own height drives the ground beside it.
    /// </summary>
    public sealed class TerrainModel
    {
        const int   Stride        = 2;     // cross-section every N authored points
        const int   MaxCandidates = 4;     // real hairpins are rare: usually one
        const float CandidateRange = 250f; // only near-minimum cross-sections matter

        readonly TerrainSettings _s;
        readonly Vector3[] _p;
        readonly float[]   _half;
        readonly Vector3[] _right;         // per path point; unit XZ
        readonly float[]   _bias;          // ±(-1..1): mountain (+) / cliff (-) side
        readonly Noise3    _noise;
        readonly Vector3   _end;           // summit: the last authored point
        readonly float[]   _sq;            // scratch: stride-2 squared distances
        /// <summary>
        /// Scratch shared by every HeightAt call together with _sq, so calls on one instance must
        /// not overlap.
        /// </summary>
        readonly Span4     _best = new Span4();

        /// <summary>
        /// Empty until SetPads. Pads are applied in array order, so where two overlap the later one
        /// wins.
        /// </summary>
        TerrainPad[]       _pads = new TerrainPad[0];

        public TerrainModel(RoadPath path, TerrainSettings settings)
        {
            _s = settings;
            int n = path.PointCount;
            _p     = new Vector3[n];
            _half  = new float[n];
            _right = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                _p[i]    = path.PointAt(i);
                _half[i] = path.WidthAt(i) * 0.5f;
            }
            for (int i = 0; i < n; i++)
            {
                // Central difference, one-sided at both ends. Height is dropped so the right
                // vector stays horizontal.
                Vector3 tangent = _p[Mathf.Min(n - 1, i + 1)] - _p[Mathf.Max(0, i - 1)];
                tangent.y = 0f;
                // A zero-length step falls back to forward. Right is the tangent turned clockwise
                // seen from above: forward (0,0,1) gives (1,0,0).
                tangent = SqrMag(tangent) > 1e-8f ? tangent.normalized : Vector3.forward;
                _right[i] = new Vector3(tangent.z, 0f, -tangent.x);
            }
            _bias   = ComputeBias(n, path.Step);
            _noise  = new Noise3(settings.seed);
            _end    = _p[n - 1];
            // Holds one distance per Stride-th point, at most (n + Stride - 1) / Stride, which
            // n / Stride + 2 always covers.
            _sq     = new float[n / Stride + 2];
        }

        public void SetPads(System.Collections.Generic.IEnumerable<TerrainPad> pads)
        {
            _pads = pads != null ? System.Linq.Enumerable.ToArray(pads) : new TerrainPad[0];
        }

        float[] ComputeBias(int n, float step)
        {
            float[] raw = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Turn measured over five points each side. A right turn is positive, which in
                // Candidate makes the right (inner) side the mountain and the outer side the
                // cliff.
                Vector3 incoming = Flat(_p[Mathf.Min(n - 1, i)] - _p[Mathf.Max(0, i - 5)]);
                Vector3 outgoing = Flat(_p[Mathf.Min(n - 1, i + 5)] - _p[Mathf.Min(n - 1, i)]);
                raw[i] = Vector3.SignedAngle(incoming, outgoing, Vector3.up) * Mathf.Deg2Rad;
            }
            // Window in points: 150 m over a 1 m step gives 150 on each side. Weights fall
            // linearly to 0 at the window's ends.
            int window = Mathf.Max(1, Mathf.RoundToInt(_s.biasWindow / step));
            float[] bias = new float[n];
            for (int i = 0; i < n; i++)
            {
                float sum = 0f;
                for (int j = Mathf.Max(0, i - window); j <= Mathf.Min(n - 1, i + window); j++)
                    sum += raw[j] * (1f - Mathf.Abs(j - i) / (float)window);
                // tanh keeps the bias inside (-1, 1). A weighted sum of 5 rad with gain 1.2 gives
                // tanh(1.2) ≈ 0.83.
                bias[i] = (float)System.Math.Tanh(_s.biasGain * sum / 5f);
            }
            return bias;
        }

        static Vector3 Flat(Vector3 v) { v.y = 0f; return SqrMag(v) > 1e-8f ? v.normalized : Vector3.forward; }
        static float SqrMag(Vector3 v) { return v.x * v.x + v.z * v.z; }

        public float BiasAt(int index)
        {
            return _bias[Mathf.Clamp(index, 0, _bias.Length - 1)];
        }

        // --- hot path: zero allocation ---

        public float HeightAt(float x, float z)
        {
            // Local minima of the horizontal distance to every Stride-th point give up
            // to MaxCandidates cross-sections. Each one within CandidateRange of the
            // nearest is resolved exactly by the segment scan in Candidate(), and the
            // results are blended by inverse distance.
            int n = _p.Length;
            int count = 0;
            for (int i = 0; i < n; i += Stride)
            {
                float dx = x - _p[i].x, dz = z - _p[i].z;
                _sq[count++] = dx * dx + dz * dz;
            }
            Span4 best = _best;
            best.count = 0;
            float minSq = float.MaxValue;
            for (int k = 0; k < count; k++)
            {
                float v = _sq[k];
                // Local-minimum test uses <= on the left and < on the right, so a run of equal
                // distances yields one candidate. The smallest distance always yields one, so
                // weightSum is never zero.
                if ((k == 0 || v <= _sq[k - 1]) && (k == count - 1 || v < _sq[k + 1]))
                {
                    if (v < minSq) minSq = v;
                    best.Insert(k, v);
                }
            }
            float minHorizontal = Mathf.Sqrt(minSq);
            float height = 0f, edge = 0f, weightSum = 0f;
            for (int k = 0; k < best.count; k++)
            {
                // Measured to the sampled point, not the segment.
                if (Mathf.Sqrt(best.sq[k]) > minHorizontal + CandidateRange) continue;
                Candidate(x, z, best.index[k] * Stride, out float y, out float e, out float d);
                // The +2 keeps the weight finite on the road, and the fourth power lets the
                // nearest dominate: d = 0 gives 1/16, d = 10 gives 1/20736.
                float wk = 1f / Mathf.Pow(d + 2f, 4f);
                height    += y * wk;
                edge      += e * wk;
                weightSum += wk;
            }
            height /= weightSum;
            edge   /= weightSum;

            // Detail fades with distance from any section: the road and its immediate
            // margins stay readable, hills stay organic next to them.
            float fade = Smooth01(edge / Mathf.Max(0.01f, _s.noiseFadeDistance));
            if (fade > 0f)
            {
                float broad = _noise.Fbm(new Vector3(x / _s.noiseScale, 0.37f, z / _s.noiseScale), 3, 2f, 0.5f);
                float ridge = _noise.Sample(x / _s.ridgeScale, 5.1f, z / _s.ridgeScale);
                height += fade * (broad * _s.noiseAmplitude + ridge * _s.ridgeAmplitude);
            }

            // Blend the surface back to the authored summit height near the end of the
            // path so the lighthouse stays anchored while distant ground keeps its relief.
            float endDx = x - _end.x, endDz = z - _end.z;
            float endRadius = Mathf.Sqrt(endDx * endDx + endDz * endDz);
            if (endRadius < _s.summitBlendRadius)
            {
                // 1 inside the plateau and 0 at the blend radius. With 40 and 90 m, 65 m gives
                // 0.5.
                float blend = 1f - Smooth01((endRadius - _s.summitPlateauRadius) /
                    Mathf.Max(0.01f, _s.summitBlendRadius - _s.summitPlateauRadius));
                // Zero over road and shoulder, full 10 m past the shoulder, so ground beside the
                // road keeps the road's height.
                blend *= Smooth01(edge / 10f);
                height = Mathf.Lerp(height, _end.y - _s.roadSink, blend);
            }

            for (int i = 0; i < _pads.Length; i++)
            {
                TerrainPad pad = _pads[i];
                // The pad center is a 2D point whose y holds world z.
                float dx = x - pad.center.x, dz = z - pad.center.y;
                float r = Mathf.Sqrt(dx * dx + dz * dz);
                if (r >= pad.radius + pad.blend) continue;
                float w = 1f - Smooth01((r - pad.radius) / Mathf.Max(0.01f, pad.blend));
                // Unless ignoreRoadFade is set, pads leave road and shoulder alone and take full
                // effect 3 m beyond them.
                if (!pad.ignoreRoadFade) w *= Smooth01(edge / 3f);
                height = Mathf.Lerp(height, pad.height, w);
            }
            return height;
        }

        // Exact scan of the segments around cross-section `center`, clamped to the path.
        void Candidate(float x, float z, int center, out float height, out float edge, out float dist)
        {
            int n = _p.Length;
            // Covers segments from Stride before to Stride - 1 after the center, reaching both
            // neighbouring samples. b stops at n - 2 so i + 1 stays in range, which means the path
            // needs at least two points.
            int a = Mathf.Max(0, center - Stride), b = Mathf.Min(n - 2, center + Stride - 1);
            int best = a;
            float bestT = 0f, bestSq = float.MaxValue;
            for (int i = a; i <= b; i++)
            {
                float sx = _p[i + 1].x - _p[i].x, sz = _p[i + 1].z - _p[i].z;
                float seg = sx * sx + sz * sz;
                float t = seg < 1e-8f ? 0f : Mathf.Clamp01(((x - _p[i].x) * sx + (z - _p[i].z) * sz) / seg);
                float cx = _p[i].x + sx * t - x, cz = _p[i].z + sz * t - z;
                float sq = cx * cx + cz * cz;
                if (sq < bestSq) { bestSq = sq; best = i; bestT = t; }
            }

            Vector3 p0 = Vector3.Lerp(_p[best], _p[best + 1], bestT);
            float halfW = Mathf.Lerp(_half[best], _half[best + 1], bestT);
            // The interpolated right vector is not renormalized, because only the sign of side is
            // used.
            Vector3 right = Vector3.Lerp(_right[best], _right[best + 1], bestT);
            float bias = Mathf.Lerp(_bias[best], _bias[best + 1], bestT);

            // Sign from where (x, z) falls along the right vector at the nearest point;
            // distance is horizontal.
            float side = (x - p0.x) * right.x + (z - p0.z) * right.z;
            dist = Mathf.Sqrt(bestSq);
            // Positive d means mountain: the right side under positive bias, or the left side
            // under negative bias.
            float d = (side >= 0f ? 1f : -1f) * bias;
            // Zero over road and shoulder. Slopes, noise, summit and pads all grow from it.
            edge = Mathf.Max(0f, dist - halfW - _s.shoulderWidth);
            height = p0.y - _s.roadSink + SlopeOffset(edge, d);
        }

        // Mountain side (d>0): rise saturates at mountainRise plus a small linear
        // term. Cliff side (d<0): drop saturates at cliffDepth.
        float SlopeOffset(float e, float d)
        {
            if (e <= 0f) return 0f;
            float strength = Mathf.Abs(d);
            if (strength < 0.0001f) return 0f;
            if (d > 0f)
            {
                float max = _s.mountainRise * strength;
                float slope = Mathf.Lerp(_s.mountainSlopeMin, _s.mountainSlopeMax, strength);
                // Saturating rise plus a linear term that keeps it climbing. With defaults and
                // strength 1, e = 80 gives 50.6 + 6.4 ≈ 57 m.
                return max * (1f - Mathf.Exp(-e * slope / max)) + e * 0.08f * strength;
            }
            float depth = _s.cliffDepth * strength;
            float cliffSlope = Mathf.Lerp(_s.cliffSlopeMin, _s.cliffSlopeMax, strength);
            // Same curve without the linear term. With defaults and strength 1, e = 40 drops about
            // 25.3 m.
            return -depth * (1f - Mathf.Exp(-e * cliffSlope / depth));
        }

        static float Smooth01(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }

        /// <summary>Small fixed-capacity insertion-sorted list: zero allocation.</summary>
        sealed class Span4
        {
            public int count;
            public int[] index = new int[MaxCandidates];
            public float[] sq  = new float[MaxCandidates];

            /// <summary>
            /// Keeps the MaxCandidates smallest values in ascending order. When full, a value not
            /// below the largest is dropped; an equal value goes after existing ones.
            /// </summary>
            public void Insert(int idx, float value)
            {
                int at = count;
                if (count == MaxCandidates)
                {
                    if (value >= sq[MaxCandidates - 1]) return;
                    at = MaxCandidates - 1;
                }
                else count++;
                while (at > 0 && sq[at - 1] > value)
                {
                    sq[at] = sq[at - 1]; index[at] = index[at - 1]; at--;
                }
                sq[at] = value; index[at] = idx;
            }
        }
    }
}
