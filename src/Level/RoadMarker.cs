/*
 * A serializable road position: a string id and a distance.
 */
using System;
using UnityEngine;

namespace LastRide.Level
{
    [Serializable]
    public struct RoadMarker
    {
        public string id;
        public float distance;
    }
}
