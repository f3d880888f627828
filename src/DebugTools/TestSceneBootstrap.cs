using LastRide.Core;
using UnityEngine;

namespace LastRide.DebugTools
{
    /// <summary>Подготовка тестовой сцены на старте: режим игрока, Искра в печке и стартовое топливо.</summary>
    public sealed class TestSceneBootstrap : MonoBehaviour
    {
        [Tooltip("Зажечь Искру в печке на старте (иначе панель печки не откроется).")]
        public bool lightSparkOnStart = true;

        /// <summary>Стартовое топливо по типам GameConfig: щепки, доски, брикеты.</summary>
        [Tooltip("Стартовое топливо по типам GameConfig: щепки, доски, брикеты.")]
        public int[] startFuel = { 3, 2, 1 };

        public PlayerMode startMode = PlayerMode.OnFoot;

        void Start()
        {
            var gm = GameManager.Instance;
            // Without a GameManager the scene is left untouched.
            if (gm == null) return;
            gm.SetPlayerMode(startMode);
            // Only an Unlit spark is lit; the burn time falls back to 120 s without Balance.
            if (lightSparkOnStart && gm.Spark.State == Fire.SparkState.Unlit)
                gm.Spark.PlaceSpark(FireSourceKind.Stove,
                    gm.Balance != null ? gm.Balance.fire.startBurnSeconds : 120f);
            var cfg = GameConfig.Load();
            // Amounts pair with fuel types by index. Entries beyond the config's types, and
            // amounts of zero or less, are skipped.
            if (cfg != null && startFuel != null)
                for (int i = 0; i < startFuel.Length && i < cfg.fuelTypes.Length; i++)
                    if (startFuel[i] > 0) gm.Inventory.Add(cfg.fuelTypes[i], startFuel[i]);
        }
    }
}
