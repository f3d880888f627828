/*
 * Serializable structs holding a saved pose and spark state; yaw and pitch are stored alongside
 * the full rotation.
 */
using System;
using LastRide.Core;
using LastRide.Fire;
using UnityEngine;

namespace LastRide.Save
{
    [Serializable]
    public struct PoseSave
    {
        public Vector3    position;
        public Quaternion rotation;
        public float      yaw;
        public float      pitch;
    }

    [Serializable]
    public struct SparkSave
    {
        public SparkState    state;
        public FireSourceKind source;
        public float          reserve;
        public float          embersLeft;
    }
}
