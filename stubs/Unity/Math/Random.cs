// Stand-in for Unity's UnityEngine.Random (not the engine): written from the game's calls and Unity's documented behaviour.
namespace UnityEngine
{
    public static class Random
    {
        // xorshift128, seeded from the clock until InitState is called.
        static uint _x, _y, _z, _w;

        static Random() => InitState(System.Environment.TickCount);

        public static void InitState(int seed)
        {
            unchecked
            {
                _x = (uint)seed;
                _y = _x * 1812433253u + 1u;
                _z = _y * 1812433253u + 1u;
                _w = _z * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y; _y = _z; _z = _w;
            return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
        }

        // Inclusive 0..1.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) return maxExclusive + 1 + (int)(Next() % (uint)(minInclusive - maxExclusive));
            return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        }
    }
}
