/*
 * A serializable fuel count keyed by string id, and the spark's four states.
 */
using System;

namespace LastRide.Fire
{
    [Serializable]
    public struct FuelStack
    {
        public string id;
        public int count;
    }

    public enum SparkState
    {
        Unlit,
        Burning,
        Embers,
        Extinguished
    }
}
