/*
 * Snapshots game state into a SaveData when a CheckpointReached event with a non-empty id arrives,
 * keeps it as Last and, when enabled, writes it through SaveSystem. Restore later pushes a
 * SaveData back into the GameManager services, static registries and scene objects in a fixed
 * order, then publishes CheckpointRestored. Capture reads from the same places that Restore writes
 * to, located through the GameManager, static lists and scene searches. Last is shared state:
 * Capture through the event, SetLast and Restore each set it, and Clear empties it.
 */
using System.Linq;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Level;
using LastRide.Narrative;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Save
{
    /// <summary>Captures <see cref="SaveData"/> when a checkpoint is reached and restores it.</summary>
    public sealed class CheckpointSystem
    {
        readonly GameManager _gm;

        public SaveData Last { get; private set; }

        public string LastId => Last?.checkpointId;

        /// <summary>When false, reached checkpoints are captured but not written to disk.</summary>
        public bool WriteToDisk { get; set; } = true;

        public CheckpointSystem(GameManager gm)
        {
            _gm = gm;
            // Subscribing in the constructor means checkpoints are captured as soon as the system
            // exists.
            EventBus<CheckpointReached>.Subscribe(OnCheckpointReached);
        }
        public void SetLast(SaveData data)
        {
            Last = data;
        }

        public void Clear() => Last = null;

        void OnCheckpointReached(CheckpointReached e)
        {
            // Events without an id are ignored and leave Last unchanged.
            if (string.IsNullOrEmpty(e.CheckpointId)) return;
            Last = Capture(e.CheckpointId);
            // Last is updated even when WriteToDisk is false, so the in-memory snapshot stays
            // current.
            if (WriteToDisk) SaveSystem.Save(Last);
        }

        public SaveData Capture(string checkpointId)
        {
            var gm = _gm;
            // ToArray copies each collection, so later pickups, logs, hints or triggers do not
            // change this snapshot. Difficulty falls back to "easy" when none is set, and the
            // timestamp uses the round-trip "o" format in UTC.
            var d = new SaveData
            {
                checkpointId = checkpointId,
                savedAtUtc = System.DateTime.UtcNow.ToString("o"),
                difficultyId = gm.Difficulty != null ? gm.Difficulty.id : "easy",
                inventory = gm.Inventory.ToArray(),
                spark = new SparkSave
                {
                    state = gm.Spark.State,
                    source = gm.Spark.Source,
                    reserve = gm.Spark.Reserve,
                    embersLeft = gm.Spark.EmbersLeft
                },
                warmth = gm.Warmth.Value,
                playerMode = gm.PlayerMode,
                act = gm.Acts.Current,
                act1Seconds = gm.Acts.GetSeconds(ActId.Act1),
                act2Seconds = gm.Acts.GetSeconds(ActId.Act2),
                act3Seconds = gm.Acts.GetSeconds(ActId.Act3),
                prologue = gm.Tutorial.State,
                playedLogs = gm.AudioLogs.Played.ToArray(),
                shownHints = gm.Tutorial.Shown.ToArray(),
                firedTriggers = LevelTrigger.Fired.ToArray(),
                collectedPickups = PickupRegistry.CollectedIds.ToArray()
            };

            // With no BreakdownDirector in the scene, breakdownDone is recorded as false.
            var breakdown = Object.FindAnyObjectByType<BreakdownDirector>();
            d.breakdownDone = breakdown != null && breakdown.Done;

            var van = Object.FindAnyObjectByType<VanController>();
            // hasVan and hasRobot tell Restore whether the pose fields hold data; without a van or
            // active robot both stay at their defaults.
            if (van != null)
            {
                d.hasVan = true;
                d.van = new PoseSave
                {
                    position = van.transform.position,
                    rotation = van.transform.rotation,
                    yaw = van.transform.eulerAngles.y
                };
            }
            var robot = RobotController.Active;
            if (robot != null)
            {
                d.hasRobot = true;
                d.robot = new PoseSave
                {
                    position = robot.transform.position,
                    rotation = robot.transform.rotation,
                    yaw = robot.Yaw,
                    pitch = robot.Pitch
                };
            }
            return d;
        }

        public void Restore(SaveData d)
        {
            var gm = _gm;
            // Warmth does not come from d.warmth. It is set to the balance's death restoreWarmth,
            // or to 100 when no balance is loaded.
            var restoreWarmth = gm.Balance != null ? gm.Balance.death.restoreWarmth : 100f;

            gm.Inventory.Restore(d.inventory);
            // A spark saved as unlit resets the spark; otherwise the saved source and reserve are
            // restored.
            if (d.spark.state == SparkState.Unlit) gm.Spark.Reset();
            else gm.Spark.Restore(d.spark.source, d.spark.reserve, true);
            gm.Warmth.Restore(restoreWarmth);
            PickupRegistry.ApplyCollected(d.collectedPickups);
            // Played logs and fired triggers are cleared before the saved ids are marked, so
            // anything played or fired after the checkpoint counts as unplayed and unfired again.
            gm.AudioLogs.ResetPlayback();
            gm.AudioLogs.ClearPlayed();
            gm.AudioLogs.MarkPlayed(d.playedLogs);
            LevelTrigger.ClearFired();
            LevelTrigger.MarkFired(d.firedTriggers);
            gm.Acts.Restore(d.act, d.act1Seconds, d.act2Seconds, d.act3Seconds);

            var vanCtrl = Object.FindAnyObjectByType<VanController>();
            var robotCtrl = RobotController.Active;
            var boarding = Object.FindAnyObjectByType<VanBoarding>();
            // A BreakdownDirector, when present, takes the breakdown flag itself. Otherwise the
            // van's CanDrive is set directly, so breakdownDone true gives CanDrive false.
            var restoredBreakdown = Object.FindAnyObjectByType<BreakdownDirector>();
            if (restoredBreakdown != null) restoredBreakdown.Restore(d.breakdownDone);
            else if (vanCtrl != null) vanCtrl.CanDrive = !d.breakdownDone;

            // The van is reset before the robot is seated on its transform further down.
            if (vanCtrl != null && d.hasVan)
                vanCtrl.ResetTo(d.van.position, d.van.rotation);
            gm.SetPlayerMode(d.playerMode);
            if (robotCtrl != null)
            {
                // In the van, the robot is seated only if it is not already seated and a van
                // exists. On foot it is unseated and, if a pose was saved, teleported and given
                // the saved yaw and pitch.
                if (d.playerMode == PlayerMode.InVan)
                {
                    if (!robotCtrl.Seated && vanCtrl != null)
                        robotCtrl.SetSeated(true, vanCtrl.transform);
                }
                else
                {
                    if (robotCtrl.Seated) robotCtrl.SetSeated(false, null);
                    if (d.hasRobot)
                    {
                        robotCtrl.Teleport(d.robot.position, d.robot.yaw);
                        robotCtrl.SetLook(d.robot.yaw, d.robot.pitch);
                    }
                }
                var lamp = robotCtrl.GetComponent<HeldLamp>();
                // The lamp is held only in OnFootWithLamp mode.
                if (lamp != null) lamp.SetHeld(d.playerMode == PlayerMode.OnFootWithLamp, 1f);
            }
            // The boarding lock mirrors breakdownDone only when no BreakdownDirector handled it.
            if (boarding != null && restoredBreakdown == null)
                boarding.boardingLocked = d.breakdownDone;

            // The last argument is whether the saved played-log ids include "A1_02".
            gm.Tutorial.Restore(d.prologue, d.shownHints, System.Array.IndexOf(d.playedLogs, "A1_02") >= 0);
            // Inactive jars are included, and every jar counts as taken once the prologue has left
            // FindJar.
            foreach (var jar in Object.FindObjectsByType<SparkJarPickup>(FindObjectsInactive.Include))
                jar.SetTaken(d.prologue != PrologueState.FindJar);

            // Snap the camera to the restored pose instead of blending towards it.
            if (VanCamera.Active != null) VanCamera.Active.Snap();
            gm.Progress.ResetHint();

            // Last is set before CheckpointRestored is published, so listeners that read LastId
            // see the restored checkpoint.
            Last = d;
            EventBus<CheckpointRestored>.Publish(new CheckpointRestored { CheckpointId = d.checkpointId });
        }
    }
}
