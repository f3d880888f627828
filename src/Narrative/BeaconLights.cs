using LastRide.Core;
using static LastRide.Core.GameBalance;
using LastRide.ProcGen.Models;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Постепенное зажигание маяка. Три независимых уровня (0..1, с осмысленной паузой между
    /// ними):
    ///   ряд i горит, когда искра подвезена И кабина опустилась ниже
    ///   <see cref="BeaconModel.LightRowHeight(int)"/> ряда (или финал уже главное предъявил) — то есть
    ///   лампа физически «забирает» маяк снизу вверх;
    ///   окна и выставка в отсеке связки — когда искра подвезена;
    ///   огонёк лампы — когда лампа добралась до макушки (<see cref="BeaconFinale.Arrived"/>).
    /// Подсветка — эмиссия через MaterialPropertyBlock на существующих рендерерах (окна-квадроны маяка).
    /// </summary>
    public sealed class BeaconLights : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are resolved once. The beacon shader must expose _EmissionIntensity and
        /// _BaseTint, or the block writes have no visible effect.
        /// </summary>
        private static readonly int EmissionIntensity = Shader.PropertyToID("_EmissionIntensity");
        private static readonly int BaseTint = Shader.PropertyToID("_BaseTint");

        // Шторки Уныния гасят свет — значения совпадают с BeaconModel.BuildLightRow.
        private static readonly Color DarkGlass = new Color(0.22f, 0.24f, 0.28f, 1f);

        public BeaconFinale finale;

        [Tooltip("Рендереры рядов — порядок соответствует BeaconModel.LightRowHeight(индекс).")]
        public Renderer[] rows = new Renderer[0];
        public Renderer lantern;
        public Renderer stationWindows;
        public Light lanternLight;

        /// <summary>
        /// Levels run 0..1, one per row. The array is sized from rows.Length in Awake, and ApplyAll
        /// stops at the shorter of the two arrays.
        /// </summary>
        private float[] _rowLevel;
        private float _lanternLevel;
        private float _stationLevel;
        private MaterialPropertyBlock _block;
        private FinaleSettings _fallback;

        /// <summary>Сколько рядов горит полностью (диагностика и проверка сборки).</summary>
        public int RowsLit
        {
            get
            {
                int n = 0;
                // A row counts only once it has fully ramped; rows still fading in or out are not
                // counted.
                if (_rowLevel != null) foreach (float l in _rowLevel) if (l >= 0.999f) n++;
                return n;
            }
        }

        /// <summary>Уровень свечения огонька лампы 0..1 (читает сборка — готово ли предъявлять маяк).</summary>
        public float LanternLevel => _lanternLevel;

        /// <summary>Уровень свечения окон и выставки 0..1.</summary>
        public float StationLevel => _stationLevel;

        /// <summary>
        /// Uses the live balance when a GameManager with Balance exists. Otherwise it uses one
        /// default FinaleSettings, created once and reused.
        /// </summary>
        private FinaleSettings Cfg
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.finale;
                return _fallback ?? (_fallback = new FinaleSettings());
            }
        }

        private void Awake()
        {
            _block = new MaterialPropertyBlock();
            _rowLevel = new float[rows.Length];
            // The light starts off, and ApplyAll writes the dark state to every renderer before
            // the first Update.
            if (lanternLight != null)
            {
                lanternLight.intensity = 0f;
                lanternLight.range = Cfg.lanternLightRange;
                lanternLight.enabled = false;
            }
            ApplyAll();
        }

        private void Update()
        {
            // With no finale assigned, all levels freeze at their current values.
            if (finale == null) return;
            FinaleSettings f = Cfg;
            float dt = Time.deltaTime;

            // Окна и выставка — от подвоза искры.
            _stationLevel = Mathf.MoveTowards(_stationLevel, finale.Delivered ? 1f : 0f,
                                              dt / f.stationRampSeconds);

            // Огонёк лампы — когда лампа добралась до макушки.
            _lanternLevel = Mathf.MoveTowards(_lanternLevel, finale.Arrived ? 1f : 0f,
                                              dt / f.lanternRampSeconds);

            // Ряды — снизу вверх: кабина опустилась ниже ряда (или финал предъявлен) → ряд зажигается.
            float cageY = finale.cage != null
                ? transform.InverseTransformPoint(finale.cage.position).y : 0f; // корень — основание маяка
            // Rows need the spark delivered. They also need the cage's beacon-local Y to reach the
            // row height, or the finale to have arrived. If delivery is lost, rows ramp back down.
            for (int i = 0; i < _rowLevel.Length; i++)
            {
                bool litNow = finale.Delivered &&
                              (finale.Arrived || cageY >= BeaconModel.LightRowHeight(i));
                // Rate is 1 / lightRowRampSeconds per second. For example, a 2 s ramp goes from
                // dark to full in 2 s.
                _rowLevel[i] = Mathf.MoveTowards(_rowLevel[i], litNow ? 1f : 0f, dt / f.lightRowRampSeconds);
            }

            ApplyAll();
        }

        private void ApplyAll()
        {
            FinaleSettings f = Cfg;
            if (rows != null)
                for (int i = 0; i < rows.Length && i < _rowLevel.Length; i++)
                    Apply(rows[i], _rowLevel[i], f.lightEmission);
            // Emission multipliers are relative to rows. With lightEmission 5, rows get 5, the
            // windows 3 and the lantern 7.
            Apply(stationWindows, _stationLevel, f.lightEmission * 0.6f);
            Apply(lantern, _lanternLevel, f.lightEmission * 1.4f);
            if (lanternLight != null)
            {
                // The light is disabled below 0.001 so a faded lantern costs nothing. Range is
                // re-applied every frame so balance edits take effect live.
                lanternLight.enabled = _lanternLevel > 0.001f;
                lanternLight.intensity = f.lanternLightIntensity * _lanternLevel;
                lanternLight.range = f.lanternLightRange;
            }
        }

        private void Apply(Renderer r, float level, float emission)
        {
            if (r == null) return;
            // Reads the renderer's existing block first so other properties on it survive. The
            // single block is reused across renderers.
            r.GetPropertyBlock(_block);
            _block.SetFloat(EmissionIntensity, emission * level);
            // Tint blends from DarkGlass at 0 to white at 1. Level 0.5 gives the midpoint.
            _block.SetColor(BaseTint, Color.Lerp(DarkGlass, Color.white, level));
            r.SetPropertyBlock(_block);
        }
    }
}
