using System;
using UnityEngine;

namespace LastRide.ProcGen
{
    /// <summary>
    /// Детерминированный градиентный шум 3D в духе классического Perlin: таблица
    /// перестановок перемешивается по сиду, так что один сид всегда даёт один и тот же рельеф.
    /// </summary>
    public sealed class Noise3
    {
        /// <summary>
        /// The table is doubled to 512 entries, so lookups such as _p[bb + 1] (at most 511) need
        /// no wrap.
        /// </summary>
        readonly int[] _p = new int[512];

        public Noise3(int seed)
        {
            var perm = new int[256];
            for (int i = 0; i < 256; i++) perm[i] = i;

            var rng = new Rng(seed);
            // A Fisher–Yates shuffle driven by the seeded Rng, so the same seed gives the same
            // table.
            for (int i = 255; i > 0; i--)
            {
                int j = rng.Range(0, i + 1);
                (perm[i], perm[j]) = (perm[j], perm[i]);
            }
            for (int i = 0; i < 512; i++) _p[i] = perm[i & 255];
        }

        /// <summary>Значение примерно в диапазоне -1..1 в трёхмерной точке.</summary>
        public float Sample(Vector3 v) => Sample(v.x, v.y, v.z);

        public float Sample(float x, float y, float z)
        {
            // FloorToInt keeps the fraction in 0..1 for negative inputs: -0.25 gives cell -1 and
            // fraction 0.75.
            int xi = Mathf.FloorToInt(x);
            int yi = Mathf.FloorToInt(y);
            int zi = Mathf.FloorToInt(z);

            float xf = x - xi;
            float yf = y - yi;
            float zf = z - zi;

            // Cell coordinates wrap, so the noise repeats every 256 units on each axis.
            int X = xi & 255;
            int Y = yi & 255;
            int Z = zi & 255;

            float u = Fade(xf);
            float v = Fade(yf);
            float w = Fade(zf);

            int a  = _p[X] + Y;
            int aa = _p[a] + Z;
            int ab = _p[a + 1] + Z;
            int b  = _p[X + 1] + Y;
            int ba = _p[b] + Z;
            int bb = _p[b + 1] + Z;

            float l1 = Lerp(v,
                Lerp(u, Grad(_p[aa], xf,     yf,     zf),     Grad(_p[ba], xf - 1, yf,     zf)),
                Lerp(u, Grad(_p[ab], xf,     yf - 1, zf),     Grad(_p[bb], xf - 1, yf - 1, zf)));

            float h1 = Lerp(v,
                Lerp(u, Grad(_p[aa + 1], xf,     yf,     zf - 1),     Grad(_p[ba + 1], xf - 1, yf,     zf - 1)),
                Lerp(u, Grad(_p[ab + 1], xf,     yf - 1, zf - 1),     Grad(_p[bb + 1], xf - 1, yf - 1, zf - 1)));

            return Lerp(w, l1, h1);
        }

        /// <summary>Сумма нескольких октав (fractal Brownian motion), нормированная на сумму амплитуд.</summary>
        public float Fbm(Vector3 p, int octaves = 3, float lacunarity = 2f, float gain = 0.5f)
        {
            float sum = 0f, amp = 1f, norm = 0f;
            for (int i = 0; i < octaves; i++)
            {
                sum += Sample(p) * amp;
                norm += amp;
                amp *= gain;
                p *= lacunarity;
            }
            // Dividing by the summed amplitudes keeps the range of Sample. With three octaves and
            // gain 0.5 that sum is 1 + 0.5 + 0.25 = 1.75. octaves must be at least 1, because 0
            // gives 0/0.
            return sum / norm;
        }

        // классическая кривая сглаживания Перлина
        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Lerp(float t, float a, float b) => a + t * (b - a);
        static float Grad(int hash, float x, float y, float z)
        {
            // The low four bits choose a gradient with components in -1, 0 and 1, and Grad returns
            // its dot product with the offset.
            int h = hash & 15;
            float u = h < 8 ? x : y;
            float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
