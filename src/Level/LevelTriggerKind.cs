/*
 * Lists the six kinds of level trigger.
 */
using UnityEngine;

namespace LastRide.Level
{
    public enum LevelTriggerKind
    {
        ActStart,
        Checkpoint,
        Story,
        Tutorial,
        Breakdown,
        Summit
    }
}
