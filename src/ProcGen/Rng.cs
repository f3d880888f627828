using UnityEngine;

namespace LastRide.ProcGen
{
    // Deterministic xorshift32, so the same seed always gives the same sequence.
    public sealed class Rng
    {
        uint _state;

        public Rng(int seed)
        {
            // Mixes the seed so neighbouring seeds start from unrelated states.
            uint s = (uint)(seed * unchecked((int)0x9E3779B1)) + 0x9E3779B9u;
            s ^= s >> 16;
            // Xorshift keeps a zero state at zero forever, so a zero mix is replaced with a fixed
            // nonzero value.
            _state = s == 0u ? 0x6D2B79F5u : s;
        }

        public uint NextUInt()
        {
            uint x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return x;
        }

        // [0, 1)
        public float Value => (NextUInt() >> 8) * (1f / (1 << 24));

        /// <summary>
        /// max is never reached, because Value tops out at (2^24 - 1) / 2^24.
        /// </summary>
        public float Range(float min, float max) => min + (max - min) * Value;
        public float Range(Vector2 minMax) => Range(minMax.x, minMax.y);

        // [min, maxExclusive)
        public int Range(int min, int maxExclusive)
        {
            // An empty or reversed range returns min without advancing the state.
            if (maxExclusive <= min) return min;
            return min + (int)(NextUInt() % (uint)(maxExclusive - min));
        }

        public bool Chance(float p) => Value < p;
        public float Sign => Value < 0.5f ? -1f : 1f;

        // Uniform in the unit disc.
        public Vector2 InsideUnitCircle
        {
            get
            {
                float a = Value * Mathf.PI * 2f;
                // The square root spreads points evenly by area. A plain uniform radius would
                // crowd the centre.
                float r = Mathf.Sqrt(Value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }

        // Uniform on the unit sphere. z is uniform in [-1,1], which gives uniform sphere density.
        public Vector3 OnUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z);
            }
        }

        // Child stream for a sub-object, seeded from this stream and a salt.
        public Rng Fork(int salt) => new Rng((int)(NextUInt() ^ (uint)salt * 0x27D4EB2Du));

        /// <summary>
        /// An empty array makes Range return 0, so the index throws.
        /// </summary>
        public T Pick<T>(T[] items) => items[Range(0, items.Length)];
    }
}
