/*
 * Holds the game's tuning numbers as one Unity asset. It is a sealed ScriptableObject whose public
 * fields are nested serializable sections, one for each area: fire, warmth, walking, the van and
 * its camera, weather and gusts, snowfall, lighting, post effects, frost, death, menu, finale,
 * tutorial, subtitles and audio. There is no logic here. Each member is a field with a default
 * value, and other code reads the sections from an asset instance. Inspector edits are stored in
 * the asset and override these initializers for that asset, so the defaults here matter for new
 * assets and for fields the stored data does not yet have. Range and Min only limit editing in the
 * inspector and do not clamp values assigned from code.
 */
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// CreateAssetMenu adds an entry under the "The Last Ride" group of the Create menu and names
    /// the new asset file GameBalance. The field initializers below give that new asset its
    /// starting values.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Game Balance", fileName = "GameBalance")]
    public sealed class GameBalance : ScriptableObject
    {
        /// <summary>
        /// Each section is built in its own initializer, so an asset made from the menu or with
        /// CreateInstance starts with every section non-null and filled with the defaults below.
        /// The field names are the serialized keys. Renaming one loses the values stored under the
        /// old name in existing assets unless the field carries FormerlySerializedAs.
        /// </summary>
        public FireSettings fire = new FireSettings();
        public WarmthSettings warmth = new WarmthSettings();
        public MovementSettings movement = new MovementSettings();
        public SparkVisualSettings sparkVisual = new SparkVisualSettings();
        public VanSettings van = new VanSettings();
        public GustSettings gusts = new GustSettings();
        public WeatherSettings weather = new WeatherSettings();
        public VanCameraSettings vanCamera = new VanCameraSettings();
        public PresentationSettings presentation = new PresentationSettings();
        public SubtitleSettings subtitles = new SubtitleSettings();
        public TutorialSettings tutorial = new TutorialSettings();
        public BreakdownSettings breakdown = new BreakdownSettings();
        public LampHandSettings lampHand = new LampHandSettings();
        public SnowfallSettings snowfall = new SnowfallSettings();
        public AtmosphereSettings atmosphere = new AtmosphereSettings();
        public PostFxSettings postFx = new PostFxSettings();
        public FrostSettings frost = new FrostSettings();
        public DeathSettings death = new DeathSettings();
        public MenuSettings menu = new MenuSettings();
        public FinaleSettings finale = new FinaleSettings();
        public AudioSettingsData audio = new AudioSettingsData();

        /// <summary>
        /// Mixes three kinds of unit, and confusing them is the main trap. Bus levels are in
        /// decibels and have no clamp. Limiter and layer thresholds are linear amplitudes.
        /// Per-layer, per-group and per-act levels are 0..1 fractions bound by Range.
        /// </summary>
        [System.Serializable]
        public sealed class AudioSettingsData
        {
            /// <summary>
            /// A float left without an initializer defaults to 0, so the master, SFX and voice
            /// buses start at 0 dB, which is unity gain.
            /// </summary>
            [Header("Громкость шин по умолчанию (дБ)")]
            public float masterDb;
            public float sfxDb;
            public float voiceDb;
            /// <summary>
            /// Converted with 10^(dB/20), -4 dB is about 0.63 of full amplitude and -3 dB is about
            /// 0.71, so music and ambience start slightly below the other buses.
            /// </summary>
            public float musicDb = -4f;
            public float ambienceDb = -3f;

            /// <summary>
            /// Both values are amplitudes, not decibels: 0.95 is about -0.45 dBFS and 0.7 is about
            /// -3.1 dBFS. The two ranges are edited independently. The defaults keep the threshold
            /// 0.25 below the ceiling, which gives the soft knee room before the peak level.
            /// </summary>
            [Header("Лимитер")]
            [Tooltip("Запас по пику на AudioListener: выход никогда не выше этого уровня (линейно).")]
            [Range(0.5f, 1f)] public float limiterCeiling = 0.95f;
            [Tooltip("Порог, с которого лимитер начинает плавно прижимать сигнал (линейно).")]
            [Range(0.3f, 0.95f)] public float limiterThreshold = 0.7f;
            /// <summary>
            /// This threshold is for each continuous layer on its own, separate from the
            /// listener-level limiter above. At 0.8 it sits about 1.9 dB below full scale.
            /// </summary>
            [Tooltip("Порог мягкого ограничения внутри каждого непрерывного слоя (линейно).")]
            [Range(0.3f, 0.95f)] public float layerThreshold = 0.8f;

            [Header("SFX")]
            [Tooltip("Размер пула AudioSource для коротких звуков.")]
            [Range(4, 32)] public int sfxPoolSize = 12;

            /// <summary>
            /// These gains scale amplitude. For example, windGain 0.55 is about -5.2 dB and
            /// mechanismGain 0.24 is about -12.4 dB.
            /// </summary>
            [Header("Слои: общая громкость слоя 0…1")]
            [Range(0f, 1f)] public float windGain = 0.55f;
            [Range(0f, 1f)] public float fireGain = 0.5f;
            [Range(0f, 1f)] public float mechanismGain = 0.24f;
            [Range(0f, 1f)] public float engineGain = 0.5f;

            [Header("Ветер")]
            [Tooltip("Ветер (м/с), при котором слой звучит на полную. Обычно = Gusts.referenceWind.")]
            [Min(1f)] public float windFullAt = 12f;
            [Tooltip("Минимальная громкость ветра при полном штиле (доля), чтобы тишина не была мёртвой.")]
            [Range(0f, 0.5f)] public float windFloor = 0.12f;
            [Tooltip("Во сколько раз ветер приглушён внутри фургона (громкость).")]
            [Range(0f, 1f)] public float windInVanGain = 0.6f;
            [Tooltip("Частота среза ветра внутри фургона, Гц.")]
            [Min(100f)] public float windInVanCutoff = 450f;

            [Header("Огонь")]
            [Tooltip("Трески в секунду при полной Искре.")]
            [Min(0f)] public float crackleRateMax = 14f;
            [Tooltip("Расстояние (м) от фургона, на котором печка снаружи слышна на уровне фона.")]
            [Min(1f)] public float stoveHearRange = 22f;
            [Tooltip("Громкость лампы в руке (доля).")]
            [Range(0f, 1f)] public float lampHandGain = 0.55f;

            [Header("Механизм робота")]
            [Tooltip("Громкость тиканья внутри фургона (доля).")]
            [Range(0f, 1f)] public float mechanismInVanGain = 0.27f;
            [Tooltip("Громкость скрипа при холоде (доля).")]
            [Range(0f, 1f)] public float creakGain = 0.5f;

            [Header("Двигатель")]
            [Tooltip("Частота основного тона на холостых, Гц.")]
            [Min(10f)] public float engineIdleHz = 34f;
            [Tooltip("Частота основного тона на максимальной скорости, Гц.")]
            [Min(10f)] public float engineMaxHz = 88f;
            [Tooltip("Скорость роста оборотов, Гц/с.")]
            [Min(1f)] public float engineRevUp = 45f;
            [Tooltip("Скорость падения оборотов (при заглохшем) Гц/с.")]
            [Min(1f)] public float engineRevDown = 14f;
            [Tooltip("Громкость шума колёс по снегу (доля).")]
            [Range(0f, 1f)] public float wheelNoiseGain = 0.5f;

            [Header("SFX: громкости по группам 0…1")]
            [Range(0f, 1f)] public float footstepGain = 0.5f;
            [Range(0f, 1f)] public float interactGain = 0.7f;
            [Range(0f, 1f)] public float vanGain = 0.9f;
            [Range(0f, 1f)] public float radioGain = 0.6f;
            [Range(0f, 1f)] public float radioStaticGain = 0.12f;
            [Range(0f, 1f)] public float voiceClipGain = 1f;
            [Tooltip("Разброс высоты тона у повторяющихся звуков (±).")]
            [Range(0f, 0.3f)] public float pitchJitter = 0.06f;
            [Tooltip("Интервал сигнала тления, с: при полном запасе тления … перед угасанием.")]
            public Vector2 embersAlarmInterval = new Vector2(1.4f, 0.55f);

            [Header("Музыка")]
            [Range(0f, 1f)] public float musicGain = 0.55f;
            [Tooltip("Скорость смены настроения (сглаживание), 1/с.")]
            [Min(0.01f)] public float musicMoodSpeed = 0.12f;
            [Tooltip("Сколько секунд звучит аккорд (Am–F–C–G): акт 1 / акт 2 / акт 3.")]
            public Vector3 chordSeconds = new Vector3(9f, 14f, 16f);

            [Header("Акт 1: тёплый эмбиент")]
            [Range(0f, 1f)] public float act1Pad = 0.55f;
            [Range(0f, 1f)] public float act1Melody = 0.6f;

            /// <summary>
            /// Act 2 drops the pad to 0.16 and blends dissonance between a calm value of 0.3 and a
            /// storm value of 0.9, over a constant drone of 0.25.
            /// </summary>
            [Header("Акт 2: разреженные диссонансы")]
            [Range(0f, 1f)] public float act2Pad = 0.16f;
            [Range(0f, 1f)] public float act2DissonanceCalm = 0.3f;
            [Range(0f, 1f)] public float act2DissonanceStorm = 0.9f;
            [Range(0f, 1f)] public float act2Drone = 0.25f;

            [Header("Акт 3: почти тишина → подъём")]
            [Range(0f, 1f)] public float act3Drone = 0.3f;
            [Range(0f, 1f)] public float act3PadAtSummit = 0.28f;
            [Range(0f, 1f)] public float act3MelodyAtSummit = 0.5f;

            [Header("Кода (Искра в Маяке и титры)")]
            [Range(0f, 1f)] public float codaPad = 0.6f;
            [Range(0f, 1f)] public float codaMelody = 0.8f;

            [Header("Критическое состояние (тление, холод)")]
            [Tooltip("Насколько критическое состояние сжимает музыку (0 — не влияет).")]
            [Range(0f, 1f)] public float tensionSqueeze = 0.75f;
            [Range(0f, 1f)] public float tensionDrone = 0.35f;

            [Header("Гул Маяка")]
            [Range(0f, 1f)] public float beaconGain = 0.5f;
            [Tooltip("С какого прогресса подъёма в акте 3 появляется гул (0…1).")]
            [Range(0f, 1f)] public float beaconStartProgress = 0.45f;
            [Tooltip("Громкость гула у самой Вершины до финала (доля).")]
            [Range(0f, 1f)] public float beaconSummitLevel = 0.55f;
            [Tooltip("За сколько секунд гул нарастает до полного после доставки Искры.")]
            [Min(1f)] public float beaconFinaleRise = 20f;

            [Header("Главное меню")]
            [Tooltip("Громкость музыки в главном меню (0 — тишина).")]
            [Range(0f, 1f)] public float menuMusicLevel = 0.8f;
            [Tooltip("Громкость ветра и фона в главном меню.")]
            [Range(0f, 1f)] public float menuAmbienceLevel = 0.4f;

            [Header("Ducking")]
            [Tooltip("На сколько дБ приглушается музыка во время аудиозаписи.")]
            public float duckDb = -9f;
            [Tooltip("На сколько дБ приглушаются ветер/огонь/двигатель (Ambience) во время аудиозаписи.")]
            public float duckAmbienceDb = -6f;
            /// <summary>
            /// The attack of 0.25 s is shorter than the release of 0.8 s, so the duck comes in
            /// quickly and recovers slowly. Min(0.01) keeps both times from being zero.
            /// </summary>
            [Min(0.01f)] public float duckAttack = 0.25f;
            [Min(0.01f)] public float duckRelease = 0.8f;
        }

        /// <summary>
        /// Frost has two sources: cold, scaled by coldStrength, and the weather preset's base
        /// frost, scaled by weatherStrength. At 0.5 per second, frost builds from clear to full in
        /// about 2 s, and at 0.35 per second it melts in about 2.9 s. The death fill of 1.5 s
        /// equals presentation.deathFadeSeconds but is a separate field.
        /// </summary>
        [System.Serializable]
        public sealed class FrostSettings
        {
            [Tooltip("Сила инея от холода при полном холоде (0..1).")]
            [Range(0f, 1f)] public float coldStrength = 0.9f;
            [Tooltip("Множитель базового инея погоды (WeatherPreset.frost).")]
            [Range(0f, 1f)] public float weatherStrength = 1f;
            [Tooltip("Скорость нарастания инея, 1/с.")]
            [Min(0.01f)] public float growSpeed = 0.5f;
            [Tooltip("Скорость таяния инея, 1/с (когда согрелись).")]
            [Min(0.01f)] public float meltSpeed = 0.35f;
            [Tooltip("За сколько секунд экран полностью покрывается при смерти.")]
            [Min(0.05f)] public float deathFillSeconds = 1.5f;
            /// <summary>
            /// The melt time after a restore (1.2 s) is shorter than restoreHoldSeconds plus
            /// holdFullFrostSeconds in the death section. Both are separate from the gradual
            /// meltSpeed above.
            /// </summary>
            [Tooltip("За сколько секунд заполнение тает после восстановления.")]
            [Min(0.05f)] public float meltSeconds = 1.2f;
        }

        /// <summary>
        /// The tooltips describe a sequence: the screen fills with frost, full frost is held for
        /// 0.35 s, the checkpoint restore happens, then the game waits in Restoring for 0.6 s
        /// before control returns. With frost.deathFillSeconds at 1.5, that is about 2.45 s from
        /// the start of death to control at the defaults.
        /// </summary>
        [System.Serializable]
        public sealed class DeathSettings
        {
            [Tooltip("Сколько секунд держится полный иней после заполнения экрана, до восстановления.")]
            [Min(0f)] public float holdFullFrostSeconds = 0.35f;
            [Tooltip("Сколько секунд после восстановления игра стоит в состоянии Restoring (иней тает), прежде чем вернуть управление.")]
            [Min(0f)] public float restoreHoldSeconds = 0.6f;
            /// <summary>
            /// The default of 100 equals warmth.max, so a restore refills warmth completely. Only
            /// Min(0) is attached, so nothing here ties this value to warmth.max if either one is
            /// edited.
            /// </summary>
            [Tooltip("Тепло после восстановления с чекпоинта, 0..max (защита от тупика: полное).")]
            [Min(0f)] public float restoreWarmth = 100f;
        }

        /// <summary>
        /// Changing scenes costs 0.7 s of fade-out plus 1.3 s of fade-in, 2 s in all plus load
        /// time. The menu camera orbits at 3.5°/s, about 103 s per lap. Over a 40 s breathing
        /// period its radius moves within 9..13 m and its height within 1.5..3.2 m.
        /// </summary>
        [System.Serializable]
        public sealed class MenuSettings
        {
            [Tooltip("Затемнение перед загрузкой сцены, с.")]
            [Min(0.05f)] public float fadeOutSeconds = 0.7f;
            [Tooltip("Проявление новой сцены, с.")]
            [Min(0.05f)] public float fadeInSeconds = 1.3f;
            [Tooltip("Скорость облёта камеры вокруг Искры, градусов в секунду.")]
            public float cameraOrbitDegreesPerSecond = 3.5f;
            [Tooltip("Радиус облёта: минимум и максимум (плавно дышит), м.")]
            public Vector2 cameraRadius = new Vector2(9f, 13f);
            [Tooltip("Высота камеры над землёй: минимум и максимум, м.")]
            public Vector2 cameraHeight = new Vector2(1.5f, 3.2f);
            [Tooltip("Период «дыхания» радиуса и высоты, с.")]
            [Min(1f)] public float cameraBreathSeconds = 40f;
            [Tooltip("Сдвиг точки взгляда вбок, м (Искра смещается вправо от центра, меню слева).")]
            public float lookSideOffset = 2.6f;
            [Tooltip("Непрозрачность фона всплывающих окон меню (выбор сложности, «Начать заново?»): 1 — полностью непрозрачно.")]
            [Range(0.3f, 1f)] public float popupBackgroundAlpha = 0.97f;
            [Tooltip("Размер шрифта кнопок меню.")]
            [Min(10f)] public float buttonFontSize = 36f;
        }

        /// <summary>
        /// The finale times follow the order in the tooltips. The robot turns for 0.9 s, lowers the
        /// lamp for 1 s, pauses 0.8 s, then the cabin rises for 18 s while the robot backs away
        /// during the first 4 s. After the cabin arrives, the lantern ramps over 3 s, the A3_FINAL
        /// line waits 1.5 s, and FinaleCompleted follows 2 s after that line ends.
        /// </summary>
        [System.Serializable]
        public sealed class FinaleSettings
        {
            /// <summary>
            /// The prompt text is stored without the key label, as the tooltip notes.
            /// </summary>
            [Tooltip("Подсказка у гнезда (без «[E]»).")]
            public string socketPrompt = "Вставить Искру";
            [Tooltip("За сколько секунд робот поворачивается к гнезду.")]
            [Min(0.1f)] public float lookSeconds = 0.9f;
            [Tooltip("За сколько секунд опускается лампа к гнезду.")]
            [Min(0.1f)] public float lowerSeconds = 1f;
            [Tooltip("Пауза после того, как Искра в кабинке, до начала подъёма.")]
            [Min(0f)] public float preLiftSeconds = 0.8f;
            [Tooltip("Сколько секунд кабинка едет вверх.")]
            [Min(1f)] public float liftSeconds = 18f;
            [Tooltip("Сколько секунд после начала подъёма робот пятится от Маяка, чтобы кабинка осталась в кадре.")]
            [Min(0f)] public float retreatSeconds = 4f;

            [Header("Огни Маяка")]
            [Tooltip("За сколько секунд зажигается один ряд огней.")]
            [Min(0.05f)] public float lightRowRampSeconds = 0.7f;
            [Tooltip("Яркость горящих огней (HDR-множитель свечения).")]
            [Min(0f)] public float lightEmission = 8f;
            [Tooltip("Окна электростанции зажигаются за столько секунд после вставки Искры.")]
            [Min(0.05f)] public float stationRampSeconds = 3f;
            [Tooltip("Фонарь на вершине разгорается за столько секунд после прибытия кабинки.")]
            [Min(0.05f)] public float lanternRampSeconds = 3f;
            [Tooltip("Сила света фонаря (point light) и его дальность, м.")]
            [Min(0f)] public float lanternLightIntensity = 60f;
            [Min(1f)] public float lanternLightRange = 120f;

            [Header("Реплика A3_FINAL")]
            [Tooltip("Пауза после прибытия кабинки до реплики A3_FINAL.")]
            [Min(0f)] public float finalLogDelaySeconds = 1.5f;
            [Tooltip("Пауза после конца реплики до события FinaleCompleted (начало белого фейда).")]
            [Min(0f)] public float afterLogSeconds = 2f;

            [Header("Белый фейд и титры")]
            [Tooltip("За сколько секунд экран заливается белым после конца финала.")]
            [Min(0.1f)] public float whiteFadeSeconds = 4f;
            [Tooltip("За сколько секунд белый уходит, открывая цветок.")]
            [Min(0.1f)] public float clearFadeSeconds = 2.5f;
            [Tooltip("За сколько секунд цветок вырастает и раскрывается.")]
            [Min(1f)] public float flowerGrowSeconds = 16f;
            [Tooltip("Пауза от появления цветка до первой строки титров.")]
            [Min(0f)] public float creditsStartDelaySeconds = 2.5f;
            [Tooltip("Сколько секунд держится каждая строка титров (включая появление и угасание).")]
            [Min(1f)] public float creditsLineSeconds = 5f;
            [Tooltip("Пауза после последней строки до ухода в белый и в меню.")]
            [Min(0f)] public float creditsHoldSeconds = 3f;
            [Tooltip("За сколько секунд титры уходят в белый перед возвратом в меню.")]
            [Min(0.1f)] public float endFadeSeconds = 2f;
            [Tooltip("Через сколько секунд титров можно пропустить (Esc / Enter / Space).")]
            [Min(0f)] public float skipAfterSeconds = 3f;
            [Tooltip("Строки титров по очереди (первая — крупно, последняя — подпись).")]
            public string[] creditsLines = new[]
            {
                "THE LAST RIDE",
                "Ты довёз Искру до Вершины.",
                "Тепло — это не цифра на шкале.",
                "Спасибо за игру.",
                "Frostline production"
            };

            [Header("Цветок титров")]
            [Tooltip("Яркость свечения лепестков и сердцевины цветка (HDR-множитель материала мира; у обычных поверхностей 4). Меньше — цветок не засвечивается.")]
            [Min(0f)] public float flowerEmission = 0.25f;
            [Tooltip("Сила тёплого света у цветка в титрах.")]
            [Min(0f)] public float stageLightIntensity = 1.1f;
            [Tooltip("Насколько быстро камера следит за кабинкой (1/с).")]
            [Min(0.1f)] public float cameraFollow = 3f;
        }

        /// <summary>
        /// Cold is measured as 1 minus the warmth fraction. With coldStart at 0.25, the vignette
        /// and desaturation begin once warmth drops below 75%. Blur begins at cold 0.5, which is
        /// half warmth.
        /// </summary>
        [System.Serializable]
        public sealed class PostFxSettings
        {
            [Header("Bloom")]
            [Tooltip("Порог яркости Bloom (HDR).")]
            [Min(0f)] public float bloomThreshold = 1f;
            [Range(0f, 1f)] public float bloomScatter = 0.6f;

            [Header("Холод")]
            [Tooltip("Доля холода (1 − тепло), с которой начинается эффект.")]
            [Range(0f, 1f)] public float coldStart = 0.25f;
            [Tooltip("Добавка к виньетке при полном холоде.")]
            [Range(0f, 1f)] public float coldVignette = 0.35f;
            [Tooltip("Обесцвечивание при полном холоде (Color Adjustments → Saturation).")]
            [Range(0f, 100f)] public float coldDesaturation = 45f;
            [Tooltip("Размытие при холоде (Depth of Field Gaussian): с какой доли холода включается.")]
            [Range(0f, 1f)] public float blurStart = 0.5f;
            /// <summary>
            /// For both blur pairs, X applies when the effect starts and Y at full cold, so the
            /// blur band closes in from 60–120 m to 1.5–8 m. In both pairs the end distance stays
            /// greater than the start distance at each end.
            /// </summary>
            [Tooltip("Дистанция начала размытия, м: при начале эффекта → при полном холоде.")]
            public Vector2 blurStartDistance = new Vector2(60f, 1.5f);
            [Tooltip("Дистанция конца размытия, м: при начале эффекта → при полном холоде.")]
            public Vector2 blurEndDistance = new Vector2(120f, 8f);
            [Tooltip("Максимальный радиус размытия при полном холоде.")]
            [Range(0.5f, 3f)] public float blurMaxRadius = 1.6f;

            [Header("Сглаживание")]
            [Tooltip("Скорость реакции на холод, 1/с.")]
            [Min(0.1f)] public float coldSmoothing = 3f;
        }

        /// <summary>
        /// skyMaterial has no default and stays null until it is assigned in the asset.
        /// </summary>
        [System.Serializable]
        public sealed class AtmosphereSettings
        {
            [Tooltip("Материал неба (шейдер The Last Ride/Sky). Создаёт «Setup/Create Materials».")]
            public Material skyMaterial;
            [Tooltip("Насколько шторм (фаза акта 2) приглушает солнце (доля интенсивности при штормовом миксе 1).")]
            [Range(0f, 1f)] public float stormSunDim = 0.45f;
            [Tooltip("Насколько шторм приглушает рассеянный свет неба.")]
            [Range(0f, 1f)] public float stormAmbientDim = 0.25f;
            [Tooltip("Плотность тумана, при которой небо полностью сливается с туманом (белая мгла).")]
            [Min(0.001f)] public float whiteoutFogDensity = 0.03f;
            [Tooltip("Скорость сглаживания света к значениям акта: множитель к 1/transitionSeconds акта.")]
            [Min(0.1f)] public float lightingSmoothing = 3f;
        }

        /// <summary>
        /// At a steady rate, the number of live particles is the rate times the lifetime. At snow
        /// density 1 that is 5000 × 6 = 30 000 far flakes in a 32 × 18 × 32 m box, and 220 × 2.2 ≈
        /// 484 near flakes in a 9 × 6 × 9 m box.
        /// </summary>
        [System.Serializable]
        public sealed class SnowfallSettings
        {
            /// <summary>
            /// flakeMaterial has no default and stays null until it is assigned in the asset.
            /// </summary>
            [Tooltip("Материал снежинки (URP Particles/Unlit, прозрачный, мягкий круг). Создаёт «Setup/Create Materials».")]
            public Material flakeMaterial;

            [Header("Дальний слой (мелкий снег)")]
            [Tooltip("Частиц в секунду при плотности снега 1.")]
            [Min(0f)] public float farRate = 5000f;
            [Tooltip("Размеры области вокруг камеры, м (X, Y, Z).")]
            public Vector3 farVolume = new Vector3(32f, 18f, 32f);
            [Tooltip("Время жизни частицы, с.")]
            [Min(0.5f)] public float farLifetime = 6f;
            /// <summary>
            /// The size pairs are (minimum, maximum) in metres. The near flakes at 0.12–0.32 m are
            /// larger than the far flakes at 0.05–0.12 m.
            /// </summary>
            [Tooltip("Размер частицы (мин, макс), м.")]
            public Vector2 farSize = new Vector2(0.05f, 0.12f);
            [Range(0f, 1f)] public float farAlpha = 0.85f;

            [Header("Ближний слой (крупные хлопья у камеры)")]
            [Min(0f)] public float nearRate = 220f;
            public Vector3 nearVolume = new Vector3(9f, 6f, 9f);
            [Min(0.2f)] public float nearLifetime = 2.2f;
            public Vector2 nearSize = new Vector2(0.12f, 0.32f);
            [Range(0f, 1f)] public float nearAlpha = 0.5f;
            [Tooltip("Доля ближнего слоя в шторме акта 2 (в акте 3 — 1).")]
            [Range(0f, 1f)] public float nearStormShare = 0.3f;
            [Tooltip("Как быстро меняется доля ближнего слоя, 1/с.")]
            [Min(0.01f)] public float nearBlendSpeed = 0.2f;

            [Header("Движение")]
            [Tooltip("Какая доля скорости ветра сносит снег по горизонтали.")]
            [Range(0f, 2f)] public float windCarry = 0.8f;
            [Tooltip("Минимальная скорость падения, м/с (даже в штиль).")]
            [Min(0f)] public float minFallSpeed = 0.8f;
            [Tooltip("Во сколько раз порыв усиливает снос снега при силе порыва 1.")]
            [Min(0f)] public float gustBoost = 1.2f;
            [Tooltip("Завихрения: боковая турбулентность, м/с.")]
            [Min(0f)] public float turbulence = 0.6f;
            [Tooltip("Насколько вперёд по ходу камеры смещается область появления (в секундах скорости камеры).")]
            [Min(0f)] public float leadSeconds = 1.2f;
        }

        /// <summary>
        /// Both fuel reserves hold 240 s, or 4 minutes. A new game starts at 120 s, half of the
        /// stove's reserve. Once the reserve runs out the embers last 10 s more, so a full stove
        /// left alone goes from full to dark in 250 s.
        /// </summary>
        [System.Serializable]
        public sealed class FireSettings
        {
            [Tooltip("Максимальный запас горения печки, с.")]
            [Min(1f)] public float stoveMaxBurnSeconds = 240f;
            [Tooltip("Максимальный запас горения лампы, с.")]
            [Min(1f)] public float lampMaxBurnSeconds = 240f;
            [Tooltip("Сколько тлеет уголь после того, как запас кончился, с.")]
            [Min(0f)] public float embersSeconds = 10f;
            [Tooltip("Запас огня на старте новой игры (Искра только что поставлена в печку), с.")]
            [Min(0f)] public float startBurnSeconds = 120f;
            [Tooltip("Защита от тупика: минимальный запас огня после восстановления с чекпоинта, с.")]
            [Min(0f)] public float restoreMinBurnSeconds = 90f;
        }

        /// <summary>
        /// Rates follow from max and the durations. Recovering 100 over 8 s in the van averages
        /// 12.5 per second. Freezing from 100 over 90 s outside averages about 1.1 per second, and
        /// with a lamp out in act 3 it is 100 over 20 s, or 5 per second. With
        /// gusts.warmthLossMultiplier at 2, the 90 s default would become about 45 s.
        /// </summary>
        [System.Serializable]
        public sealed class WarmthSettings
        {
            [Min(1f)] public float max = 100f;
            [Tooltip("За сколько секунд тепло восстанавливается от 0 до max в фургоне при горящей печке.")]
            [Min(0.1f)] public float vanRecoverSeconds = 8f;
            [Tooltip("Время от полного тепла до 0 снаружи по умолчанию (акт 1), с. Погода/акт переопределяют.")]
            [Min(0.1f)] public float defaultFreezeSeconds = 90f;
            [Tooltip("Акт 3: время замерзания с погасшей лампой, с (по умолчанию; акт может переопределить).")]
            [Min(0.1f)] public float lampOutFreezeSeconds = 20f;
            [Tooltip("Акт 3: за сколько секунд горящая лампа согревает стоящего робота от 0 до максимума.")]
            [Min(0f)] public float lampWarmSeconds = 30f;
            [Tooltip("Акт 3: скорость, м/с, ниже которой робот считается стоящим (лампа греет).")]
            [Min(0f)] public float lampStandSpeed = 0.35f;
            [Tooltip("За сколько секунд робот застывает после того, как тепло дошло до 0.")]
            [Min(0.1f)] public float freezeToStopSeconds = 3f;
            [Tooltip("Доля шкалы, ниже которой HUD мигает.")]
            [Range(0f, 1f)] public float criticalFraction = 0.2f;
            [Tooltip("Заводной механизм: тиков в секунду при полном тепле (для звука; темп падает с холодом).")]
            [Min(0.1f)] public float tickRateWarm = 2.5f;
            [Tooltip("Тиков в секунду при тепле 0.")]
            [Min(0.1f)] public float tickRateCold = 0.8f;
            [Tooltip("Множитель тона тиканья при тепле 0 (при полном тепле — 1).")]
            [Range(0.1f, 1f)] public float tickPitchCold = 0.6f;
            [Tooltip("Ниже этого значения тепла начинаются «заедания» механизма.")]
            [Min(0f)] public float jamThreshold = 30f;
            [Tooltip("Длительность одного заедания, с.")]
            [Min(0f)] public float jamDuration = 0.2f;
            [Tooltip("Интервал между заеданиями при тепле на пороге (x) и при 0 (y), с.")]
            public Vector2 jamInterval = new Vector2(4f, 1.2f);
        }

        /// <summary>
        /// Brightness follows a power curve of the remaining reserve, with the lower bound set by
        /// minBurnBrightness. With exponent 0.5, a 25% reserve gives 0.25^0.5 = 0.5, so brightness
        /// rises quickly at low reserves. Per the tooltip, sparks scale with the square of
        /// brightness: at brightness 0.5, 16 × 0.25 = 4 sparks per second.
        /// </summary>
        [System.Serializable]
        public sealed class SparkVisualSettings
        {
            [Header("Горение")]
            [Tooltip("Яркость (0..1) при почти нулевом запасе. При полном запасе — 1.")]
            [Range(0f, 1f)] public float minBurnBrightness = 0.3f;
            [Tooltip("Степень кривой яркости от запаса: < 1 — быстро набирает яркость при малых запасах.")]
            [Min(0.1f)] public float brightnessExponent = 0.5f;
            [Tooltip("Цвет пламени.")]
            public Color flameColor = new Color(1f, 0.62f, 0.28f);
            [Tooltip("Частота мерцания света (шум), Гц.")]
            [Min(0f)] public float flickerHz = 9f;
            [Tooltip("Глубина мерцания света (доля яркости).")]
            [Range(0f, 1f)] public float flickerAmount = 0.18f;
            [Tooltip("Искр в секунду при полном запасе (с ростом яркости растёт квадратично).")]
            [Min(0f)] public float maxSparksPerSecond = 16f;

            [Header("Тление")]
            [Tooltip("Яркость тлеющего угля (0..1).")]
            [Range(0f, 1f)] public float embersBrightness = 0.16f;
            [Tooltip("Цвет тлеющего угля — тускло-красный, тревожный.")]
            public Color embersColor = new Color(0.9f, 0.1f, 0.04f);
            [Tooltip("Частота тревожного пульса в тлении, Гц.")]
            [Min(0f)] public float embersPulseHz = 2.2f;
            [Tooltip("Глубина пульса в тлении.")]
            [Range(0f, 1f)] public float embersPulseDepth = 0.55f;
            [Tooltip("Искр в секунду в тлении.")]
            [Min(0f)] public float embersSparksPerSecond = 1.5f;

            [Header("Переходы")]
            [Tooltip("Скорость смены цвета пламя ↔ уголь, 1/с.")]
            [Min(0.1f)] public float colorBlendSpeed = 4f;
            [Tooltip("Скорость изменения яркости, 1/с (вспышка при подкидывании).")]
            [Min(0.1f)] public float brightnessSpeed = 5f;
        }

        /// <summary>
        /// Walking speed blends from 1.4 m/s when cold to 3 m/s when warm. Deep snow scales that to
        /// 0.84..1.8 m/s.
        /// </summary>
        [System.Serializable]
        public sealed class MovementSettings
        {
            [Tooltip("Скорость ходьбы при тепле 0, м/с.")]
            [Min(0f)] public float walkSpeedCold = 1.4f;
            [Tooltip("Скорость ходьбы при полном тепле, м/с.")]
            [Min(0f)] public float walkSpeedWarm = 3f;
            [Tooltip("Множитель скорости в глубоком снегу (пешком).")]
            [Range(0f, 1f)] public float deepSnowSpeedMultiplier = 0.6f;
            [Tooltip("Насколько медленно робот набирает/сбрасывает скорость на льду, с.")]
            [Min(0f)] public float iceInertiaSeconds = 0.6f;
            [Tooltip("Чувствительность мыши по умолчанию (градусы на единицу ввода).")]
            [Min(0f)] public float mouseSensitivity = 0.12f;
            [Tooltip("Дальность взаимодействия (луч из прицела), м.")]
            [Min(0f)] public float interactDistance = 2.5f;
            [Tooltip("Робот проходит сквозь невидимые стены вдоль дороги (слой RoadWall) — к топливу за ними можно дотянуться. Дальше этого расстояния от оси пути, м, его возвращает на последнее безопасное место.")]
            [Min(5f)] public float maxRobotDistanceFromRoad = 45f;
            [Tooltip("Если робот провалился ниже последнего безопасного места на столько метров — возвращаем на это место.")]
            [Min(3f)] public float maxRobotFallMeters = 25f;
            [Tooltip("Максимальная скорость фургона, при которой можно выйти (E), м/с.")]
            [Min(0f)] public float maxExitVanSpeed = 1.5f;
            [Tooltip("Пауза после выхода/посадки, прежде чем E сработает снова, с.")]
            [Min(0f)] public float boardingCooldown = 0.5f;
        }

        /// <summary>
        /// maxSpeed 14 m/s is 50.4 km/h. With airDrag k = 0.002, the drag term k·v² at top speed is
        /// 0.002 × 196 ≈ 0.39 m/s², small next to the 0.6 m/s² coast deceleration.
        /// </summary>
        [System.Serializable]
        public sealed class VanSettings
        {
            [Header("Вид")]
            [Tooltip("Цвет снега на крыше фургона (по умолчанию белый снег сливался с окружением). Применяется на лету.")]
            public Color roofSnowColor = new Color(0.66f, 0.76f, 0.93f, 1f);

            [Header("Скорость и тяга")]
            [Tooltip("Максимальная скорость, м/с.")]
            [Min(0f)] public float maxSpeed = 14f;
            [Tooltip("Максимальная скорость задним ходом, м/с.")]
            [Min(0f)] public float reverseMaxSpeed = 4f;
            [Tooltip("Ускорение на малой скорости, м/с² (падает к максимальной скорости).")]
            [Min(0f)] public float driveAcceleration = 3.5f;
            [Tooltip("Ускорение задним ходом, м/с².")]
            [Min(0f)] public float reverseAcceleration = 2f;
            [Tooltip("Торможение (S при движении вперёд), м/с².")]
            [Min(0f)] public float brakeDeceleration = 6f;
            [Tooltip("Торможение ручником, м/с².")]
            [Min(0f)] public float handbrakeDeceleration = 4f;
            [Tooltip("Замедление накатом (качение + двигатель), м/с².")]
            [Min(0f)] public float coastDeceleration = 0.6f;
            [Tooltip("Сопротивление воздуха: a = k · v².")]
            [Min(0f)] public float airDrag = 0.002f;

            [Header("Сцепление (коэффициенты трения шин о снег)")]
            [Tooltip("Продольное сцепление при разгоне. Меньше tan 20° (0.36), но больше tan 14° (0.25): 20° — только с разгона. 0.30 даёт на 20° дефицит ~0.7 м/с² — с места/короткого разгона склон не взять, с 10+ м/с — взять.")]
            [Range(0f, 2f)] public float driveTraction = 0.3f;
            [Tooltip("Продольное сцепление при торможении.")]
            [Range(0f, 2f)] public float brakeTraction = 0.6f;
            [Tooltip("Боковое сцепление (держит в повороте).")]
            [Range(0f, 2f)] public float lateralGrip = 0.9f;
            /// <summary>
            /// gripResponse is the fraction of sideways slip removed in each physics step, and the
            /// Range keeps it within 0..1.
            /// </summary>
            [Tooltip("Насколько быстро колесо гасит боковое скольжение (0..1 за шаг физики).")]
            [Range(0f, 1f)] public float gripResponse = 0.6f;
            /// <summary>
            /// Grip multipliers combine. With lateralGrip at 0.9, the handbrake leaves the rear at
            /// 0.9 × 0.35 ≈ 0.32. On ice everything drops to 0.27, and the rear falls further to
            /// 0.27 × 0.6 ≈ 0.16, weaker than the front, so the back of the van steps out.
            /// </summary>
            [Tooltip("Множитель бокового сцепления задних колёс на ручнике.")]
            [Range(0f, 1f)] public float handbrakeRearGrip = 0.35f;
            [Tooltip("Множитель сцепления на льду.")]
            [Range(0f, 1f)] public float iceGripMultiplier = 0.3f;
            [Tooltip("На льду задние колёса держат ещё слабее передних (× этот множитель) — корму уводит, фургон «заносит», а не просто плывёт прямо.")]
            [Range(0f, 1f)] public float iceRearGripBias = 0.6f;

            [Header("Глубокий снег")]
            [Tooltip("Множитель максимальной скорости в глубоком снегу.")]
            [Range(0f, 1f)] public float deepSnowMaxSpeedMultiplier = 0.5f;
            [Tooltip("Дополнительное торможение в глубоком снегу, м/с².")]
            [Min(0f)] public float deepSnowDrag = 4f;

            [Header("Руль")]
            [Tooltip("Максимальный угол передних колёс на малой скорости, °.")]
            [Range(0f, 45f)] public float steerAngleLowSpeed = 30f;
            [Tooltip("Максимальный угол на максимальной скорости, °.")]
            [Range(0f, 45f)] public float steerAngleHighSpeed = 10f;
            [Tooltip("Скорость поворота руля к нажатию, °/с.")]
            [Min(0f)] public float steerSpeed = 80f;
            [Tooltip("Скорость возврата руля в центр, °/с.")]
            [Min(0f)] public float steerReturnSpeed = 140f;

            [Header("Подвеска")]
            [Tooltip("Длина пружины в покое, м.")]
            [Min(0.05f)] public float suspensionRest = 0.35f;
            /// <summary>
            /// The wheel reaches 0.35 m of rest length plus 0.35 m of travel, 0.7 m in all, before
            /// it loses the ground.
            /// </summary>
            [Tooltip("Дополнительный ход колеса вниз от положения покоя, м. Больше — колёса дольше держатся за землю на кочках.")]
            [Min(0f)] public float suspensionTravel = 0.35f;
            [Tooltip("Жёсткость пружины одного колеса, Н/м.")]
            [Min(0f)] public float springStiffness = 26000f;
            [Tooltip("Демпфер одного колеса, Н·с/м.")]
            [Min(0f)] public float springDamper = 2800f;
            [Tooltip("Стабилизатор поперечной устойчивости, Н/м разницы сжатия.")]
            [Min(0f)] public float antiRoll = 9000f;

            [Header("Корпус")]
            [Min(1f)] public float mass = 1200f;
            [Tooltip("Центр масс относительно корня фургона (низко — не валится в поворотах).")]
            public Vector3 centerOfMass = new Vector3(0f, 0.6f, 0.15f);
            [Tooltip("Если фургон перевёрнут/завис дольше — плавно ставится на колёса, с.")]
            [Min(0.5f)] public float uprightAfterSeconds = 3f;

            [Header("Ветер")]
            [Tooltip("Боковой импульс от порыва ветра на единицу силы ветра.")]
            [Min(0f)] public float gustSideForce = 1.2f;
        }

        /// <summary>
        /// At the defaults, the camera sits 5 m behind and 4.3 m up and is pitched 20° down. Mouse
        /// orbit adds -15°..+35° to that pitch. After 1.5 s without mouse input while moving, it
        /// swings back at 90°/s.
        /// </summary>
        [System.Serializable]
        public sealed class VanCameraSettings
        {
            [Tooltip("Расстояние позади фургона (по горизонтали), м.")]
            [Min(0f)] public float distance = 5f;
            [Tooltip("Высота камеры над корнем фургона (над землёй под ним), м.")]
            [Min(0f)] public float height = 4.3f;
            [Tooltip("Наклон камеры вниз от горизонта, градусы.")]
            [Range(-10f, 80f)] public float pitchDown = 20f;
            [Tooltip("Плавность следования: время догоняния, с (меньше — жёстче).")]
            [Min(0f)] public float followSmoothTime = 0.25f;
            [Tooltip("Плавность поворота вслед за фургоном, с.")]
            [Min(0f)] public float yawSmoothTime = 0.35f;
            [Tooltip("Поле зрения по вертикали, градусы.")]
            [Range(20f, 100f)] public float fieldOfView = 60f;

            [Header("Орбита мышью")]
            [Tooltip("Чувствительность орбиты, градусов на пиксель движения мыши.")]
            [Min(0f)] public float orbitSensitivity = 0.12f;
            [Tooltip("Насколько можно опустить/поднять камеру мышью относительно базового наклона (мин, макс), °.")]
            public Vector2 orbitPitchRange = new Vector2(-15f, 35f);
            [Tooltip("Через сколько секунд без мыши камера начинает возвращаться за спину фургона (при движении).")]
            [Min(0f)] public float recenterDelay = 1.5f;
            [Tooltip("Скорость возврата за спину, °/с.")]
            [Min(0f)] public float recenterSpeed = 90f;
            [Tooltip("Радиус камеры для отталкивания от препятствий (сугробы, стены, скалы), м.")]
            [Min(0f)] public float collisionRadius = 0.3f;

            [Header("Колесо мыши — дальность камеры")]
            [Tooltip("Минимальный множитель дальности (камера ближе всего).")]
            [Min(0.2f)] public float zoomMin = 0.55f;
            [Tooltip("Максимальный множитель дальности (камера дальше всего).")]
            [Min(1f)] public float zoomMax = 2.2f;
            [Tooltip("На сколько меняется множитель за один щелчок колеса.")]
            [Min(0.01f)] public float zoomStep = 0.12f;
            [Tooltip("Плавность изменения дальности, 1/с (больше — быстрее).")]
            [Min(0.1f)] public float zoomSmooth = 10f;

            [Header("Тряска")]
            [Tooltip("Лёгкая «дорожная» тряска на максимальной скорости, °.")]
            [Min(0f)] public float rumbleAtMaxSpeed = 0.12f;
            [Tooltip("Сколько «травмы» (0..1) добавляет резкое сжатие подвески (на кочках).")]
            [Min(0f)] public float bumpTraumaScale = 4f;
            [Tooltip("Максимальный угол тряски при травме 1, °.")]
            [Min(0f)] public float maxShakeAngle = 2.5f;
            [Tooltip("Скорость затухания травмы, 1/с.")]
            [Min(0f)] public float traumaDecay = 1.8f;
            [Tooltip("Частота тряски, Гц.")]
            [Min(0f)] public float shakeFrequency = 14f;
        }

        /// <summary>
        /// Gusts arrive 8–20 s apart and last 1.5–3 s. The attack of 0.35 s plus release of 0.6 s
        /// fits inside the shortest duration. The direction varies up to ±15° from the wind.
        /// </summary>
        [System.Serializable]
        public sealed class GustSettings
        {
            [Tooltip("Интервал между порывами (мин, макс), с.")]
            public Vector2 interval = new Vector2(8f, 20f);
            [Tooltip("Длительность порыва (мин, макс), с.")]
            public Vector2 duration = new Vector2(1.5f, 3f);
            [Tooltip("Во сколько раз порыв ускоряет потерю тепла.")]
            [Min(1f)] public float warmthLossMultiplier = 2f;
            [Tooltip("Сила толчка фургона на пике порыва, Н (масса фургона 1200 кг).")]
            [Min(0f)] public float vanForce = 3500f;
            [Tooltip("Насколько порыв снижает боковое сцепление шин на пике (0.7 — до 30% от обычного): иначе сцепление гасит любую силу ветра.")]
            [Range(0f, 0.95f)] public float vanGripLoss = 0.7f;
            [Tooltip("Снос робота на пике порыва, м/с.")]
            [Min(0f)] public float robotPush = 2.5f;
            [Tooltip("Ветер, при котором порыв даёт полную силу, м/с (слабее ветер — слабее порыв, но не меньше 0.4×, не больше 1.5×).")]
            [Min(1f)] public float referenceWind = 12f;
            [Tooltip("Нарастание порыва до пика, с.")]
            [Min(0.05f)] public float attackSeconds = 0.35f;
            [Tooltip("Спад порыва, с.")]
            [Min(0.05f)] public float releaseSeconds = 0.6f;
            [Tooltip("Разброс направления порыва относительно ветра, градусов (±).")]
            [Range(0f, 90f)] public float directionJitterDeg = 15f;
        }

        /// <summary>
        /// The storm and calm phases cross-fade their settings over 4 s. If
        /// stormCycleStartsWithStorm is false, act 2 opens with a calm phase.
        /// </summary>
        [System.Serializable]
        public sealed class WeatherSettings
        {
            [Tooltip("Акт 2 начинается со шторма («начинается сильная пурга»); иначе — с затишья.")]
            public bool stormCycleStartsWithStorm = true;
            [Tooltip("Плавный бленд параметров при смене фазы шторм ↔ затишье, с.")]
            [Min(0.1f)] public float phaseBlendSeconds = 4f;

            [Header("Диегетические сигналы (камера, раскачивание) — игрок читает фазу без HUD")]
            [Tooltip("Фоновая тряска камеры фургона в шторме (при «штормистости» 1), градусов.")]
            [Min(0f)] public float vanCameraStormRumbleDeg = 0.35f;
            [Tooltip("Тряска камеры фургона на пике порыва, градусов.")]
            [Min(0f)] public float vanCameraGustRumbleDeg = 1.2f;
            [Tooltip("Дрожь камеры робота (пешком) в шторме, градусов.")]
            [Min(0f)] public float robotStormTremorDeg = 0.4f;
            [Tooltip("Наклон камеры робота в сторону толчка на пике порыва, градусов.")]
            [Min(0f)] public float robotGustLeanDeg = 3f;
            [Tooltip("Раскачивание фургона ветром: момент крена в шторме, Н·м (0 — выключить).")]
            [Min(0f)] public float vanSwayTorque = 1500f;
            [Tooltip("Дополнительный момент крена на пике порыва, Н·м.")]
            [Min(0f)] public float vanGustRollTorque = 2500f;
            [Tooltip("Частота раскачивания, Гц.")]
            [Min(0.05f)] public float vanSwayHz = 0.5f;
        }

        /// <summary>
        /// Several fields here share default values with fields in other sections but are separate:
        /// deathFadeSeconds (1.5) with frost.deathFillSeconds, finalWhiteFadeSeconds (4) with
        /// finale.whiteFadeSeconds, and hudCriticalFraction (0.2) with warmth.criticalFraction.
        /// Editing one leaves its twin unchanged.
        /// </summary>
        [System.Serializable]
        public sealed class PresentationSettings
        {
            [Tooltip("Бленд камеры при выходе из фургона / посадке, с.")]
            [Min(0f)] public float cameraBlendSeconds = 0.6f;
            [Tooltip("Фейд в иней при смерти, с.")]
            [Min(0f)] public float deathFadeSeconds = 1.5f;
            [Tooltip("Финальная засветка экрана, с.")]
            [Min(0f)] public float finalWhiteFadeSeconds = 4f;
            [Tooltip("Время полёта подобранного предмета в робота, с.")]
            [Min(0f)] public float pickupFlySeconds = 0.35f;
            [Tooltip("Время открытия/закрытия заслонки печки (панель печки), с.")]
            [Min(0.05f)] public float stoveFlapSeconds = 0.35f;
            [Tooltip("HUD: ниже этой доли шкалы (0..1) она мигает красным.")]
            [Range(0f, 1f)] public float hudCriticalFraction = 0.2f;
            /// <summary>
            /// Blinking at 2.5 Hz gives a 0.4 s cycle.
            /// </summary>
            [Tooltip("HUD: частота мигания критической шкалы, Гц.")]
            [Min(0.1f)] public float hudBlinkHz = 2.5f;
            [Tooltip("HUD: обычная непрозрачность (0..1) — полупрозрачный, без рамок.")]
            [Range(0f, 1f)] public float hudAlpha = 0.85f;
            [Tooltip("HUD: скорость плавного движения шкал (доля в секунду).")]
            [Min(0.1f)] public float hudBarSpeed = 2f;
        }

        /// <summary>
        /// Stopping from 14 m/s over 3.5 s at an even rate covers 24.5 m, more than the 20 m limit.
        /// To stop within 20 m, the deceleration must rise to v²/(2d) = 196/40 = 4.9 m/s², the
        /// stronger braking the tooltip describes.
        /// </summary>
        [System.Serializable]
        public sealed class BreakdownSettings
        {
            [Header("Остановка фургона")]
            [Tooltip("За сколько секунд фургон встаёт после поломки.")]
            [Min(0.5f)] public float stopSeconds = 3.5f;
            [Tooltip("Фургон обязан встать не дальше этого расстояния (м) — до завала. Если на скорости не успевает, тормозит сильнее.")]
            [Min(3f)] public float maxStopDistance = 20f;
            [Tooltip("Толчок камеры при лязге (0..1).")]
            [Range(0f, 1f)] public float cameraTrauma = 0.8f;

            [Header("Сцена")]
            [Tooltip("Через сколько после лязга начинается запись A3_01, с.")]
            [Min(0f)] public float logDelaySeconds = 1.2f;
            [Tooltip("Пауза после конца A3_01 до начала сцены с лампой, с.")]
            [Min(0f)] public float sceneDelaySeconds = 1.5f;
            [Tooltip("Страховка: сцена начнётся не позже этого времени после лязга, с (даже если запись не закончилась).")]
            [Min(5f)] public float maxWaitSeconds = 30f;
            [Tooltip("Сколько ждать, пока робот выйдет из фургона и камера перелетит, с.")]
            [Min(0.2f)] public float exitSeconds = 1f;
            [Tooltip("Поворот взгляда на печку фургона, с.")]
            [Min(0.1f)] public float lookAtVanSeconds = 1f;
            [Tooltip("Сколько секунд робот отходит от фургона назад, пока смотрит на печку (чтобы окно было видно не в упор).")]
            [Min(0f)] public float stepBackSeconds = 0.6f;
            [Tooltip("Подъём лампы в руку, с. На середине Искра переходит из печки в лампу.")]
            [Min(0.2f)] public float raiseSeconds = 1.8f;
            [Tooltip("Пауза с поднятой лампой, с.")]
            [Min(0f)] public float holdSeconds = 0.8f;
            [Tooltip("Поворот взгляда вдоль пути вверх по склону, с.")]
            [Min(0.1f)] public float lookAlongPathSeconds = 1.2f;
            [Tooltip("Подсказка после сцены.")]
            public string hintText = "Искра в лампе. Идите вверх по склону";
        }

        /// <summary>
        /// Positions are offsets from the eye point in metres, with x to the right, y up and z
        /// forward. The hand moves from hiddenHand, below the frame, to carryHand, and the elbow is
        /// placed to the right of the hand so the arm does not cover the lamp.
        /// </summary>
        [System.Serializable]
        public sealed class LampHandSettings
        {
            [Tooltip("Где кисть держит лампу, м (x вправо, y вверх, z вперёд от точки глаз).")]
            public Vector3 carryHand = new Vector3(0.13f, 0.07f, 0.6f);
            [Tooltip("Где локоть при удержании лампы: правее кисти, чтобы рука шла сбоку и не закрывала лампу.")]
            public Vector3 carryElbow = new Vector3(0.45f, -0.25f, 0.1f);
            [Tooltip("Где кисть до подъёма (лампа ниже кадра).")]
            public Vector3 hiddenHand = new Vector3(0.34f, -0.85f, 0.3f);
            [Tooltip("Лампа висит на ручке: насколько ниже кисти её низ, м.")]
            [Min(0f)] public float lampBelowHand = 0.34f;
            [Tooltip("Длина руки от локтя до кисти, м.")]
            [Min(0.1f)] public float armLength = 0.42f;
            [Tooltip("Покачивание при ходьбе: вертикаль и в сторону, м.")]
            [Min(0f)] public float swayVertical = 0.02f;
            [Min(0f)] public float swaySide = 0.012f;
            [Tooltip("Раскачивание лампы на ручке при ходьбе, градусов.")]
            [Min(0f)] public float swingDegrees = 5f;
            [Tooltip("Шагов в секунду для покачивания.")]
            [Min(0.1f)] public float swayStepsPerSecond = 1.6f;
            [Header("Пламя на порывах ветра")]
            [Tooltip("Насколько порыв приглушает свет лампы (доля яркости при силе порыва 1).")]
            [Range(0f, 1f)] public float gustDimAmount = 0.55f;
            [Tooltip("Во сколько раз быстрее мерцает свет лампы в порыве.")]
            [Min(1f)] public float gustFlickerMultiplier = 2.5f;
            [Tooltip("Дополнительная глубина мерцания в порыве.")]
            [Range(0f, 1f)] public float gustFlickerExtra = 0.3f;
            [Tooltip("Лампу наклоняет по ветру, градусов при силе порыва 1.")]
            [Min(0f)] public float gustLampTiltDegrees = 9f;
            [Tooltip("Сколько секунд занимает открытие панели топлива лампы (плавное появление).")]
            [Min(0.05f)] public float panelFadeSeconds = 0.2f;
            [Tooltip("Через сколько секунд после взятия лампы напомнить про R, с.")]
            [Min(0f)] public float rHintDelaySeconds = 9f;
            [Tooltip("Текст подсказки про R.")]
            public string rHintText = "R — подкинуть топливо в лампу";
        }

        /// <summary>
        /// Three pieces of kindling are given when the Spark is placed in the stove. Min(0) only
        /// limits the inspector, as the field is an int.
        /// </summary>
        [System.Serializable]
        public sealed class TutorialSettings
        {
            [Tooltip("Щепки, которые выдаются, когда Искра поставлена в печку (чтобы было что подкинуть в обучении).")]
            [Min(0f)] public int startKindling = 3;
            /// <summary>
            /// Hints show for 6 s. The first appears 1.5 s after the start, the van hint 7 s after
            /// the Spark is placed, the driving hint 1.5 s after first boarding, and the
            /// find-the-jar reminder 9 s after the first hint if the jar is still not taken.
            /// </summary>
            [Tooltip("Через сколько секунд после старта показать первую подсказку (управление).")]
            [Min(0f)] public float firstHintDelaySeconds = 1.5f;
            [Tooltip("Сколько показывается обычная подсказка, с.")]
            [Min(1f)] public float hintSeconds = 6f;
            [Tooltip("После постановки Искры в печку: через сколько напомнить про посадку в фургон, с.")]
            [Min(0f)] public float sitHintDelaySeconds = 7f;
            [Tooltip("После первой посадки: через сколько показать подсказку про управление фургоном, с.")]
            [Min(0f)] public float drivingHintDelaySeconds = 1.5f;
            [Tooltip("Если банку не взяли за столько секунд после первой подсказки — напомнить, где она, с.")]
            [Min(1f)] public float findJarHintDelaySeconds = 9f;
            [Tooltip("Первая подсказка пролога: управление + задание (вторая строка — через Enter в поле).")]
            [TextArea(2, 4)]
            public string controlsHintText =
                "WASD — идти, мышь — осмотреться\nЗадание: возьмите лампу с Искрой — она лежит на столе в гараже";
            [Tooltip("Напоминание, если лампу с Искрой долго не берут.")]
            [TextArea(1, 3)]
            public string findJarHintText = "Возьмите лампу с Искрой — она на столе в гараже";
            [Header("Вид подсказок")]
            [Min(8f)] public float hintFontSize = 30f;
            [Tooltip("Отступ подсказки обучения от верхнего края (px эталона 1920×1080).")]
            [Min(0f)] public float hintTopOffset = 150f;
            [Min(0.1f)] public float hintFadeSpeed = 4f;
        }

        [System.Serializable]
        public sealed class SubtitleSettings
        {
            [Tooltip("Авто-тайминг строки без клипа: секунд на символ.")]
            [Min(0f)] public float secondsPerChar = 0.07f;
            [Tooltip("Минимальная длительность строки, с.")]
            [Min(0f)] public float minLineSeconds = 2f;
            [Tooltip("Насколько приглушаются музыка и ветер во время записи, дБ.")]
            public float duckingDb = -9f;
            [Tooltip("Пауза между записями в очереди, с.")]
            [Min(0f)] public float queueGapSeconds = 0.8f;
            [Tooltip("Сколько держится последняя строка после конца записи, с (до начала следующей записи не ждём).")]
            [Min(0f)] public float lastLineHoldSeconds = 0.5f;

            [Header("Вид субтитров (радио-эффект)")]
            [Tooltip("Размер шрифта субтитров.")]
            [Min(8f)] public float fontSize = 36f;
            [Tooltip("Отступ субтитров от нижнего края экрана (в пикселях эталона 1920×1080). Подсказки взаимодействия выше.")]
            [Min(0f)] public float bottomOffset = 70f;
            [Tooltip("Сколько длится «шум» в начале каждой строки, с: буквы подменяются помехами и дрожат.")]
            [Min(0f)] public float glitchSeconds = 0.4f;
            [Tooltip("Амплитуда дрожания в начале строки, px.")]
            [Min(0f)] public float glitchJitterPixels = 7f;
            [Tooltip("Скорость появления/исчезновения субтитров, 1/с.")]
            [Min(0.1f)] public float fadeSpeed = 6f;
            [Tooltip("Слабое постоянное мерцание прозрачности «как в рации» (0 — нет).")]
            [Range(0f, 0.5f)] public float flickerAmount = 0.08f;
        }
    }
}
