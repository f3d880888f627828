/*
 * Round-trips SaveData through SaveSystem and checks which saves TryLoad refuses. Each test
 * instance points SaveSystem.PathOverride at its own temporary JSON file, and Dispose clears the
 * override and deletes that file, so each test reads and writes only its own file.
 */
using System;
using System.IO;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Save;
using Xunit;

namespace LastRide.Tests
{
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, and each instance gets a new GUID, so no two
        /// tests share a file.
        /// </summary>
        readonly string _path = Path.Combine(Path.GetTempPath(), "lr_save_" + Guid.NewGuid().ToString("N") + ".json");
        public SaveTests() => SaveSystem.PathOverride = _path;
        public void Dispose() { SaveSystem.PathOverride = null; File.Delete(_path); }

        [Fact]
        public void RoundTrip()
        {
            var d = new SaveData { checkpointId = "CP_2", act = ActId.Act2, warmth = 42f, playerMode = PlayerMode.InVan,
                spark = new SparkSave { state = SparkState.Burning, reserve = 77f },
                inventory = new[] { new FuelStack { id = "planks", count = 3 } }, playedLogs = new[] { "A1_01" } };
            Assert.True(SaveSystem.Save(d));
            Assert.True(SaveSystem.TryLoad(out var r));
            Assert.Equal(("CP_2", ActId.Act2, 42f, PlayerMode.InVan), (r.checkpointId, r.act, r.warmth, r.playerMode));
            Assert.Equal((SparkState.Burning, 77f), (r.spark.state, r.spark.reserve));
            Assert.Equal(("planks", 3), (r.inventory[0].id, r.inventory[0].count));
            Assert.Equal(new[] { "A1_01" }, r.playedLogs);
            // A loaded save that is not marked completed offers Continue.
            Assert.True(SaveSystem.HasContinue);
        }

        [Fact]
        public void RejectsMissingBadWrongVersionOrNoCheckpoint()
        {
            // Before anything is written the file does not exist, so the load fails; unparsable
            // JSON fails the same way.
            Assert.False(SaveSystem.TryLoad(out _));
            File.WriteAllText(_path, "{ not json");
            Assert.False(SaveSystem.TryLoad(out _));
            // A version newer than CurrentVersion is refused.
            SaveSystem.Save(new SaveData { checkpointId = "CP_1", version = SaveData.CurrentVersion + 1 });
            Assert.False(SaveSystem.TryLoad(out _));
            SaveSystem.Save(new SaveData { checkpointId = "CP_1", completed = true });
            // A completed save still loads but offers no Continue.
            Assert.True(SaveSystem.TryLoad(out _) && !SaveSystem.HasContinue);
            SaveSystem.Save(new SaveData { checkpointId = "" });
            // An empty checkpoint id is refused, and the out value is left null.
            Assert.False(SaveSystem.TryLoad(out var d));
            Assert.Null(d);
        }
    }
}
