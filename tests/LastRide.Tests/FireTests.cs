/*
 * Checks that a spark fire in the stove never holds more burn reserve than the stove maximum,
 * whether that reserve comes from PlaceSpark or from AddBurnSeconds.
 */
using LastRide.Core;
using LastRide.Fire;
using Xunit;

namespace LastRide.Tests
{
    public class FireTests
    {
        readonly GameBalance.FireSettings _cfg = new GameBalance.FireSettings();
        public FireTests() => EventBusRegistry.ClearAll();

        [Fact]
        public void ReserveIsCappedBySource()
        {
            var f = new SparkFire(null);
            f.PlaceSpark(FireSourceKind.Stove, 1000f);
            Assert.Equal(_cfg.stoveMaxBurnSeconds, f.Reserve);
            f.PlaceSpark(FireSourceKind.Stove, _cfg.stoveMaxBurnSeconds - 10f);
            // The spark is placed 10 s under the cap, so only 10 of the 50 s offered fit, and that
            // 10 is what comes back.
            Assert.Equal(10f, f.AddBurnSeconds(50f));
            Assert.Equal(_cfg.stoveMaxBurnSeconds, f.Reserve);
        }
    }
}
