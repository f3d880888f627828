using System;
using System.Collections.Generic;
using UnityEngine;

namespace LastRide.ProcGen
{
    /// <summary>
    /// Поверхностные и объёмные искажения. Это и есть сердце «органичности»: берут
    /// примитив и сминают его шумом, стягивают, изгибают, выбивают и перекрашивают грани.
    /// </summary>
    public static class Deform
    {
        /// <summary>Смять по нормалям: каждая вершина уходит вдоль своей нормали на шум. Крупная амплитуда + низкая частота даёт холмы, мелкая — рябь.</summary>
        public static Shape NoiseAlongNormal(Shape s, Noise3 noise, float amplitude, float frequency,
            int octaves = 2, Vector3 offset = default)
        {
            // Normals are computed once, before any vertex moves, so every offset uses the normal
            // of the undeformed shape.
            var normals = s.ComputeVertexNormals();
            for (int i = 0; i < s.Vertices.Count; i++)
            {
                var v = s.Vertices[i];
                // With amplitude 2, a noise value of 0.5 moves a vertex 1 unit outward. A negative
                // value pushes it inward.
                float n = noise.Fbm(v * frequency + offset, octaves);
                s.Vertices[i] = v + normals[i] * (n * amplitude);
            }
            return s;
        }

        /// <summary>Шум по каждой из трёх осей, без направления нормали (для более мятых тел).</summary>
        public static Shape NoisePerAxis(Shape s, Noise3 noise, Vector3 amplitude, float frequency, Vector3 offset = default)
        {
            for (int i = 0; i < s.Vertices.Count; i++)
            {
                var v = s.Vertices[i];
                var p = v * frequency + offset;
                s.Vertices[i] = v + new Vector3(
                    noise.Sample(p) * amplitude.x,
                    noise.Sample(p + new Vector3(31.7f, 0, 0)) * amplitude.y,
                    noise.Sample(p + new Vector3(0, 57.3f, 0)) * amplitude.z);
            }
            return s;
        }

        /// <summary>Случайный сдвиг каждой вершины в пределах шара.</summary>
        public static Shape Jitter(Shape s, Rng rng, float amplitude)
        {
            for (int i = 0; i < s.Vertices.Count; i++)
                s.Vertices[i] += rng.OnUnitSphere * (rng.Value * amplitude);
            return s;
        }

        /// <summary>Сужение/расширение к одной оси: от <paramref name="scaleAtMin"/> у <paramref name="yMin"/> до <paramref name="scaleAtMax"/> у <paramref name="yMax"/>.</summary>
        public static Shape Taper(Shape s, float yMin, float yMax, float scaleAtMin, float scaleAtMax)
        {
            // The floor of 1e-5 avoids dividing by zero when yMin equals yMax. Vertices outside
            // the range take the end scale. Example: range 0..2 with scale 1→0.5 gives 0.75 at y =
            // 1.
            float range = Mathf.Max(1e-5f, yMax - yMin);
            for (int i = 0; i < s.Vertices.Count; i++)
            {
                var v = s.Vertices[i];
                float f01 = Mathf.Clamp01((v.y - yMin) / range);
                float scale = Mathf.Lerp(scaleAtMin, scaleAtMax, f01);
                // Only X and Z are scaled, around the Y axis through the origin.
                s.Vertices[i] = new Vector3(v.x * scale, v.y, v.z * scale);
            }
            return s;
        }

        /// <summary>Изгиб вокруг оси, параллельной Z, дугой с сохранением длины по высоте (например, склонённый ствол).</summary>
        public static Shape Bend(Shape s, float degrees, float height)
        {
            // Near zero degrees, radius = height / theta would blow up, so the shape is returned
            // unchanged.
            if (Mathf.Abs(degrees) < 1e-3f || height <= 0f) return s;
            float theta = degrees * Mathf.Deg2Rad;
            // Chosen so the arc length equals height: height 4 at 90° gives a radius of about
            // 2.55.
            float radius = height / theta;
            for (int i = 0; i < s.Vertices.Count; i++)
            {
                var v = s.Vertices[i];
                float y01 = v.y / height;
                float angle = y01 * theta;
                // The origin stays fixed, and positive degrees bend toward +X. y01 is not clamped,
                // so vertices above height keep curving past the angle.
                float rr = radius - v.x;
                s.Vertices[i] = new Vector3(
                    radius - rr * Mathf.Cos(angle),
                    rr * Mathf.Sin(angle),
                    v.z);
            }
            return s;
        }

        /// <summary>Вырывает случайные целые группы треугольников с вероятностью <paramref name="fraction"/>. <paramref name="filter"/> ограничивает по нормали (например, убрать только верхнюю грань).</summary>
        public static Shape PunchFaces(Shape s, Rng rng, float fraction, Func<Vector3, bool> filter = null)
        {
            // A group's normal is taken from its first triangle, and the filter sees only that
            // one.
            var triGroup = new Dictionary<int, Vector3>();
            // This list keeps first-appearance order, so the rng draws come in a stable order and
            // a seed always punches the same holes.
            var groupIds = new List<int>();
            for (int t = 0; t < s.TriangleCount; t++)
            {
                int g = s.TriGroups[t];
                if (!triGroup.ContainsKey(g))
                {
                    triGroup[g] = s.TriangleNormal(t);
                    groupIds.Add(g);
                }
            }
            var removed = new HashSet<int>();
            foreach (int g in groupIds)
            {
                // Groups rejected by the filter take no rng draw, so changing the filter shifts
                // which later groups are removed.
                if (filter != null && !filter(triGroup[g])) continue;
                if (rng.Chance(fraction)) removed.Add(g);
            }
            // Whole groups go at once, e.g. both triangles of a quad.
            return s.RemoveTriangles(t => removed.Contains(s.TriGroups[t]));
        }

        /// <summary>Перекрашивает треугольники, нормаль которых подпадает под <paramref name="byNormal"/> (снег на верху через нормали, ржавчина в нужных пятнах). Поскольку вершины копируются на каждую грань, цвет получается блочным — как в <see cref="MeshBuilder"/>.</summary>
        public static Shape PaintWhere(Shape s, Func<Vector3, bool> byNormal, Color color)
        {
            for (int t = 0; t < s.TriangleCount; t++)
                if (byNormal(s.TriangleNormal(t))) s.TriColors[t] = color;
            return s;
        }
    }
}
