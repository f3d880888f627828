using System.Collections.Generic;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Дорожная траектория: параметр — метры от старта по дуге. Точки идут с постоянным шагом по длине,
    /// поэтому <c>Evaluate(d)</c> — O(1) интерполяция без обхода.
    /// Расстояния триггеров, прогресса маршрута и поиска ближайшей точки меряются в этих метрах.
    /// </summary>
    public sealed class RoadPath
    {
        /// <summary>Грузимый файл: <c>Resources/RoadPath.asset</c> собирается на сцене (The Last Ride/Level/Build Road Path).</summary>
        public const string ResourcePath = "RoadPath";

        // Маркеры начала актов 2 и 3 и вершины.
        public const string Act2StartMarker = "Act2Start";
        public const string Act3StartMarker = "Act3Start";
        public const string SummitMarker = "Summit";

        /// <summary>
        /// One static instance is shared by all callers. After the asset is rebuilt, ResetCache is
        /// needed to pick up the change.
        /// </summary>
        static RoadPath _cached;

        readonly RoadPathData _data;
        readonly Vector3[] _p;
        readonly Vector3[] _tangents;
        readonly float _step;
        readonly Dictionary<string, float> _markers = new Dictionary<string, float>();

        public static RoadPath Load()
        {
            if (_cached == null)
            {
                var data = Resources.Load<RoadPathData>(ResourcePath);
                // Fewer than two points means no path. Load then returns null and tries again on
                // the next call.
                if (data != null && data.points != null && data.points.Length >= 2)
                    _cached = new RoadPath(data);
            }
            return _cached;
        }

        /// <summary>После пересборки ассета в редакторе — перечитать с диска.</summary>
        public static void ResetCache() => _cached = null;

        public RoadPath(RoadPathData data)
        {
            _data = data;
            _p = data.points;
            // The floor of 0.01 keeps the divisions by _step in Evaluate and Project finite.
            _step = Mathf.Max(0.01f, data.step);
            _tangents = new Vector3[_p.Length];
            for (int i = 0; i < _p.Length; i++)
            {
                // Central difference inside the path. At the ends it uses the single neighbour, so
                // the tangent at 0 runs along p0→p1.
                var a = _p[Mathf.Max(0, i - 1)];
                var b = _p[Mathf.Min(_p.Length - 1, i + 1)];
                _tangents[i] = (b - a).normalized;
            }
            if (data.markers != null)
                foreach (var m in data.markers) _markers[m.id] = m.distance;
        }

        /// <summary>
        /// Example: 1001 points with step 1 give 1000 m.
        /// </summary>
        public float Length => (_p.Length - 1) * _step;
        public int PointCount => _p.Length;
        public float Step => _step;

        public Vector3 PointAt(int index) => _p[index];
        /// <summary>
        /// Without a widths array matching the points one to one, every point is 7 m wide.
        /// </summary>
        public float WidthAt(int index) => _data.widths == null || _data.widths.Length != _p.Length
            ? 7f
            : _data.widths[index];

        /// <summary>Точка трассы на расстоянии от старта. Дистанция зажимается в [0, Length].</summary>
        public RoadSample Evaluate(float distance)
        {
            float u = Mathf.Clamp(distance, 0f, Length) / _step;
            // The index is capped so the segment i→i+1 always exists. Example: 11 points, step 2,
            // Length 20; at d = 20, u = 10 gives i = 9 and t = 1, which lands exactly on the last
            // point.
            int i = Mathf.Min((int)u, _p.Length - 2);
            float t = u - i;

            var s = new RoadSample
            {
                distance = Mathf.Clamp(distance, 0f, Length),
                position = Vector3.Lerp(_p[i], _p[i + 1], t),
                tangent = Vector3.Slerp(_tangents[i], _tangents[i + 1], t).normalized,
            };

            // Горизонтальная касательная и «вправо» по ходу в плоскости XZ.
            var flat = new Vector3(s.tangent.x, 0f, s.tangent.z);
            // For a vertical tangent there is no horizontal direction, so forward is used.
            s.flatTangent = flat.sqrMagnitude > 1e-8f ? flat.normalized : Vector3.forward;
            // Rotates the flat tangent a quarter turn clockwise seen from above: forward (0,0,1)
            // gives right (1,0,0).
            s.right = new Vector3(s.flatTangent.z, 0f, -s.flatTangent.x);
            s.up = Vector3.Cross(s.tangent, s.right).normalized;
            // The clamp keeps a tangent.y that rounds slightly past ±1 from producing NaN in Asin.
            s.slopeDeg = Mathf.Asin(Mathf.Clamp(s.tangent.y, -1f, 1f)) * Mathf.Rad2Deg;
            s.width = _data.widths == null || _data.widths.Length != _p.Length
                ? 7f
                : Mathf.Lerp(_data.widths[i], _data.widths[i + 1], t);

            return s;
        }

        /// <summary>
        /// Ближайшая к позиции точка оси. hint — дистанция, с которой искать в первую очередь (из прошлого
        /// кадра): поиск идёт в окне ±window м вместо обхода всех точек.
        /// </summary>
        public RoadProjection Project(Vector3 position, float hintDistance = -1f, float window = 80f)
        {
            int last = _p.Length - 1;
            // Without a hint, the first pass checks every fourth point across all segments.
            int kFrom = 0, kTo = last - 1, stride = 4;

            // Первый проход пошагово через stride точек, второй уточняет ближайший отрезок.
            if (hintDistance >= 0f)
            {
                // Example: hint 250 m, step 2, window 80 give h = 125 and win = 40, so points
                // 85..165 are checked.
                int h = Mathf.RoundToInt(hintDistance / _step);
                int win = Mathf.CeilToInt(window / _step);
                kFrom = Mathf.Max(0, h - win);
                kTo = Mathf.Min(last - 1, h + win);
                stride = 1;
            }

            int best = kFrom;
            float bestSq = float.MaxValue;
            for (int i = kFrom; i <= kTo; i += stride)
            {
                float d = SqDistXZ(position, _p[i]);
                if (d < bestSq) { bestSq = d; best = i; }
            }

            // The refine range reaches stride+1 points to each side, so the closest segment is
            // still found even when the coarse pass stepped over it.
            int r0 = Mathf.Max(0, best - stride - 1), r1 = Mathf.Min(last - 1, best + stride + 1);
            int seg = best;
            float t = 0f;
            bestSq = float.MaxValue;
            for (int i = r0; i <= r1; i++)
            {
                float ct = ClosestT(position, _p[i], _p[i + 1]);
                var closest = Vector3.Lerp(_p[i], _p[i + 1], ct);
                float d = SqDistXZ(position, closest);
                if (d < bestSq) { bestSq = d; seg = i; t = ct; }
            }

            var axis = Vector3.Lerp(_p[seg], _p[seg + 1], t);
            // Converts back to metres: segment index plus fraction, times step.
            float distance = (seg + t) * _step;
            var sample = Evaluate(distance);
            // Lateral is measured along the flat right vector of the sampled point, and height is
            // the pure vertical offset from the axis.
            var mine = position - axis;

            // axisDistance is horizontal only, because the search ignores Y.
            return new RoadProjection
            {
                distance = distance,
                lateral = Vector3.Dot(mine, sample.right),
                height = mine.y,
                axisDistance = Mathf.Sqrt(bestSq),
                axisPoint = axis,
            };
        }

        // Горизонтальное расстояние: высота не влияет на поиск ближайшей точки оси.
        static float SqDistXZ(Vector3 a, Vector3 b) { float dx = a.x - b.x, dz = a.z - b.z; return dx * dx + dz * dz; }

        static float ClosestT(Vector3 p, Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x, dz = b.z - a.z, len2 = dx * dx + dz * dz;
            // A zero-length segment in XZ, such as two points stacked vertically, returns its
            // start.
            return len2 < 1e-8f ? 0f : Mathf.Clamp01(((p.x - a.x) * dx + (p.z - a.z) * dz) / len2);
        }

        public bool TryGetMarker(string id, out float distance) => _markers.TryGetValue(id, out distance);
        /// <summary>
        /// -1 is safe as "missing" because distances along the path are never negative.
        /// </summary>
        public float MarkerOrNegative(string id) => _markers.TryGetValue(id, out var d) ? d : -1f;
        public IEnumerable<KeyValuePair<string, float>> Markers => _markers;

        public ActId ActAt(float distance)
        {
            // Act 3 is checked first, since any point past its marker is also past the act 2
            // marker. With no markers, the result is Act1.
            if (_markers.TryGetValue(Act3StartMarker, out var act3) && distance >= act3) return ActId.Act3;
            if (_markers.TryGetValue(Act2StartMarker, out var act2) && distance >= act2) return ActId.Act2;
            return ActId.Act1;
        }

        /// <summary>На тропе от начала акта 3 (0) до вершины (1) — для постановки погоды. Без маркера — 0.</summary>
        public float TrailProgress01(float distance)
        {
            if (!_markers.TryGetValue(Act3StartMarker, out var from)) return 0f;
            // With no summit marker, the end of the path counts as 1. The check against to <= from
            // avoids division by zero. Example: from 4000, to 5000, distance 4250 gives 0.25.
            float to = _markers.TryGetValue(SummitMarker, out var s) ? s : Length;
            return to <= from ? 0f : Mathf.Clamp01((distance - from) / (to - from));
        }
    }

    public sealed class RoadPathData : ScriptableObject
    {
        [Tooltip("Шаг между точками по длине дуги, м.")]
        public float step = 1f;
        public Vector3[] points = System.Array.Empty<Vector3>();
        public float[] widths = System.Array.Empty<float>();
        public RoadMarker[] markers = System.Array.Empty<RoadMarker>();
    }
}
