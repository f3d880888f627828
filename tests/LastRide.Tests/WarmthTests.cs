/*
 * Checks that WarmthSystem warms the player in the van only when the spark sits in the stove. The
 * expected rate comes from a default WarmthSettings, and the event buses are cleared before each
 * test.
 */
using LastRide.Core;
using LastRide.Fire;
using LastRide.Player;
using Xunit;

namespace LastRide.Tests
{
    public class WarmthTests
    {
        readonly GameBalance.WarmthSettings _cfg = new GameBalance.WarmthSettings();
        readonly WarmthSystem _w = new WarmthSystem(null);
        public WarmthTests() => EventBusRegistry.ClearAll();

        static SparkFire Fire(FireSourceKind where)
        {
            var f = new SparkFire(null);
            f.PlaceSpark(where, 100f);
            return f;
        }

        [Fact]
        public void WarmsInTheVanOnlyWhileTheStoveBurns()
        {
            _w.SetValue(50f);
            // A spark placed in the lamp gives no van heat, so after 2 s warmth is still 50.
            _w.Tick(2f, PlayerMode.InVan, Fire(FireSourceKind.Lamp));
            Assert.Equal(50f, _w.Value, 3);
            _w.Tick(2f, PlayerMode.InVan, Fire(FireSourceKind.Stove));
            // With the spark in the stove, warmth rises by max / vanRecoverSeconds each second, so
            // 2 s add twice that amount to 50.
            Assert.Equal(50f + _cfg.max / _cfg.vanRecoverSeconds * 2f, _w.Value, 3);
        }
    }
}
