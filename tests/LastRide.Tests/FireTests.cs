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
        public void BurnsDownToEmbersThenGoesOut()
        {
            int embers = 0, outs = 0;
            EventBus<FireEmbersStarted>.Subscribe(_ => embers++);
            EventBus<FireExtinguished>.Subscribe(_ => outs++);
            var f = new SparkFire(null);
            f.PlaceSpark(FireSourceKind.Stove, 30f);
            f.Tick(29f);
            Assert.Equal(SparkState.Burning, f.State);
            Assert.Equal(1f, f.Reserve, 3);
            f.Tick(2f);
            Assert.Equal(SparkState.Embers, f.State);
            Assert.Equal(_cfg.embersSeconds, f.EmbersLeft);
            Assert.True(f.IsLit);
            f.Tick(_cfg.embersSeconds);
            Assert.Equal(SparkState.Extinguished, f.State);
            Assert.False(f.IsLit);
            Assert.Equal((1, 1), (embers, outs));
            Assert.Equal(0f, f.AddBurnSeconds(20f)); // an extinguished fire takes no fuel
        }

        [Fact]
        public void FuelInEmbersRekindles()
        {
            int rekindled = 0;
            EventBus<FireRekindled>.Subscribe(_ => rekindled++);
            var f = new SparkFire(null);
            f.PlaceSpark(FireSourceKind.Lamp, 0f);
            Assert.Equal(SparkState.Embers, f.State);
            Assert.Equal(20f, f.AddBurnSeconds(20f));
            Assert.Equal(SparkState.Burning, f.State);
            Assert.Equal(1, rekindled);
        }

        [Fact]
        public void ReserveIsCappedBySource()
        {
            var f = new SparkFire(null);
            f.PlaceSpark(FireSourceKind.Stove, 1000f);
            Assert.Equal(_cfg.stoveMaxBurnSeconds, f.Reserve);
            f.PlaceSpark(FireSourceKind.Stove, _cfg.stoveMaxBurnSeconds - 10f);
            Assert.Equal(10f, f.AddBurnSeconds(50f));
            Assert.Equal(_cfg.stoveMaxBurnSeconds, f.Reserve);
        }
    }
}
