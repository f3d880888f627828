using System.Collections.Generic;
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
        public void CoolsOutside()
        {
            _w.Tick(9f, PlayerMode.OnFoot, null);
            Assert.Equal(_cfg.max - _cfg.max / _cfg.defaultFreezeSeconds * 9f, _w.Value, 3);
        }

        [Fact]
        public void WarmsInTheVanOnlyWhileTheStoveBurns()
        {
            _w.SetValue(50f);
            _w.Tick(2f, PlayerMode.InVan, Fire(FireSourceKind.Lamp));
            Assert.Equal(50f, _w.Value, 3);
            _w.Tick(2f, PlayerMode.InVan, Fire(FireSourceKind.Stove));
            Assert.Equal(50f + _cfg.max / _cfg.vanRecoverSeconds * 2f, _w.Value, 3);
        }

        [Fact]
        public void BurningLampWarmsOnlyWhenStanding()
        {
            var lamp = Fire(FireSourceKind.Lamp);
            _w.SetValue(50f);
            _w.Tick(3f, PlayerMode.OnFootWithLamp, lamp);
            Assert.Equal(50f + _cfg.max / _cfg.lampWarmSeconds * 3f, _w.Value, 3);
            _w.MoveSpeed = 2f;
            _w.Tick(3f, PlayerMode.OnFootWithLamp, lamp);
            Assert.True(_w.Value < 60f);
        }

        [Fact]
        public void CriticalAndFreezingEdgesThenDeath()
        {
            var edges = new List<bool>();
            int freezing = 0, died = 0;
            EventBus<WarmthCritical>.Subscribe(e => edges.Add(e.Entered));
            EventBus<PlayerFreezing>.Subscribe(_ => freezing++);
            EventBus<PlayerDied>.Subscribe(e => { if (e.Cause == DeathCause.Frozen) died++; });
            _w.SetValue(_cfg.max * _cfg.criticalFraction + 1f);
            _w.Tick(2f, PlayerMode.OnFoot, null);
            Assert.True(_w.IsCritical);
            _w.Tick(2f, PlayerMode.InVan, Fire(FireSourceKind.Stove));
            Assert.Equal(new[] { true, false }, edges);
            _w.SetValue(0.5f);
            _w.Tick(1f, PlayerMode.OnFoot, null);
            _w.Tick(1f, PlayerMode.OnFoot, null);
            Assert.Equal(1, freezing);
            Assert.False(_w.IsFrozenDead);
            _w.Tick(_cfg.freezeToStopSeconds, PlayerMode.OnFoot, null);
            Assert.True(_w.IsFrozenDead);
            Assert.Equal(1, died);
        }
    }
}
