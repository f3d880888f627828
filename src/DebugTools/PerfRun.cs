/*
 * Runs a scripted performance measurement when the game starts with the command-line flag, or when
 * Launch is called. Run starts a new game, skips the prologue, and lets a PacingBot drive the van
 * route and then walk an Act 3 stretch, both at ×1. While the bot runs, Sampling updates the
 * current phase name each frame, and Update records every real frame time into a bucket for that
 * phase. WriteReport turns the buckets into a table with system information and the bot's log, and
 * writes it to two files. Outside the editor the application then quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LastRide.DebugTools
{
    /// <summary>
    /// Замер производительности. Проходит фиксированный отрезок под ботом с ×1 — на фургоне,
    /// затем пешком с лампой в Акте 3 — и складывает кадры по фазам: Акт 1, Акт 2 в шторм и в
    /// затишье, Акт 3. Числа пишутся в perf_report.txt: FPS и худшие кадры.
    ///
    /// Почему ×1, а не ×4: замер несёт в себе физику, звук и партикли — полное поведение игры,
    /// и FPS при ×4 — не FPS игры.
    /// </summary>
    public sealed class PerfRun : MonoBehaviour
    {
        /// <summary>
        /// Compared with each command-line argument exactly, as a whole string.
        /// </summary>
        public const string Arg = "-lr-perf";

        /// <summary>
        /// Runs after the first scene has loaded and starts the measurement only when the flag is
        /// present.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (Array.IndexOf(Environment.GetCommandLineArgs(), Arg) < 0) { return; }
            Launch();
        }

        public static PerfRun Launch()
        {
            // Замер должен идти и без фокуса окна.
            Application.runInBackground = true;
            var go = new GameObject("[PerfRun]");
            // The host object is kept across scene loads so it survives the switch to the Game
            // scene that Run waits for.
            DontDestroyOnLoad(go);
            return go.AddComponent<PerfRun>();
        }

        /// <summary>
        /// Set at the end of WriteReport, once ReportText holds the full report.
        /// </summary>
        public bool   Finished   { get; private set; }
        public string ReportText { get; private set; }

        void Start() { StartCoroutine(Run()); }

        // ─── Фазы ───

        readonly Dictionary<string, Bucket> _buckets = new Dictionary<string, Bucket>();
        /// <summary>
        /// The dictionary is keyed by phase name; this list keeps phases in first-seen order, and
        /// the report table follows that order.
        /// </summary>
        readonly List<string>               _order   = new List<string>();
        /// <summary>
        /// A null phase means frames are not counted.
        /// </summary>
        string _phase;

        void Update()
        {
            // Кадры считаются в реальном времени и только пока идёт фаза.
            if (_phase == null) { return; }
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f) { return; }
            // The bucket is created before the one-second filter, so a phase seen only during long
            // frames gets an empty bucket, and WriteReport skips it.
            if (!_buckets.TryGetValue(_phase, out Bucket b)) { b = new Bucket(); _buckets[_phase] = b; _order.Add(_phase); }

            // Кадры длиннее секунды (подгрузка, телепорт) не учитываются — иначе 1 % худших врёт.
            if (dt > 1f) { return; }

            b.Frames.Add(dt);
            // Frames over 100 ms are counted as hitches and still kept in the frame list.
            if (dt > 0.1f) { b.Hitches++; }
        }

        string CurrentPhase(GameManager gm)
        {
            if (gm.State != GameState.Playing) { return null; }   // вырезка, меню — не мир

            // Any act other than Act1 or Act2 counts as Act 3.
            return gm.Acts.Current switch
            {
                ActId.Act1 => "Акт 1",
                ActId.Act2 => gm.Weather.Phase == WeatherPhase.Storm ? "Акт 2 шторм" : "Акт 2 затишье",
                _          => "Акт 3",
            };
        }

        // ─── Замер ───

        IEnumerator Run()
        {
            GameManager gm = GameManager.Instance;
            yield return new WaitForSecondsRealtime(2f);     // мир дозагружается, кадры не наши

            gm.Flow.StartNewGame();
            float wait = 0f;
            // Waits up to 60 real seconds for the Game scene, the Playing state and an idle game
            // flow.
            while ((SceneNameNow() != "Game" || gm.State != GameState.Playing || gm.Flow.Busy) && wait < 60f)
            { wait += Time.unscaledDeltaTime; yield return null; }
            yield return new WaitForSecondsRealtime(2f);

            // Пролог пропускается: искра сразу в печи.
            gm.Tutorial.TakeJar();
            gm.Tutorial.PlaceSparkInStove();
            // Fire and warmth stay safe for the drive; they are made vulnerable again at 626 for
            // the walk.
            gm.Spark.Invulnerable  = true;
            gm.Warmth.Invulnerable = true;

            // The bot is added to the GameManager's object, with report rows every 200 m.
            var bot = gm.gameObject.AddComponent<PacingBot>();
            bot.reportEvery = 200f;

            // Первый отрезок — на фургоне по дороге.
            bot.DriveVan(10f, 3181f, 1f);
            // Sampling returns once the bot clears Running.
            yield return Sampling(gm, bot);

            // Act 3 is set up by hand: a stove fire with 200 s of reserve moved to the lamp, the
            // player on foot holding it, and 6 of each fuel type.
            gm.Acts.StartAct(ActId.Act3);
            gm.Spark.PlaceSpark(FireSourceKind.Stove, 200f);
            gm.Spark.MoveToLamp();
            gm.SetPlayerMode(PlayerMode.OnFootWithLamp);
            RobotController.Active.GetComponent<Player.HeldLamp>().SetHeld(true, 1f);
            foreach (FuelType ft in gm.Config.fuelTypes) { gm.Inventory.Add(ft, 6); }
            gm.Warmth.Reset();
            // Invulnerability is off so the walk, with resting and fuel throwing enabled, measures
            // normal fire and warmth behaviour.
            gm.Warmth.Invulnerable  = false;
            gm.Spark.Invulnerable   = false;

            bot.WalkRobot(3226f, 3675f, 1f, true, true);
            yield return Sampling(gm, bot);

            // Counting stops before the report is built, so the report's own frames are not
            // sampled.
            _phase = null;
            WriteReport(bot);
            if (!Application.isEditor) { Application.Quit(); }
        }

        IEnumerator Sampling(GameManager gm, PacingBot bot)
        {
            yield return null;
            // The current phase is set every frame; a null phase from a cutscene or menu pauses
            // counting.
            while (bot.Running)
            {
                _phase = CurrentPhase(gm);
                yield return null;
            }
        }

        static string SceneNameNow() => SceneManager.GetActiveScene().name;

        // ─── Отчёт ───

        void WriteReport(PacingBot bot)
        {
            var sb = new StringBuilder();
            sb.AppendLine("THE LAST RIDE — замер производительности");
            sb.AppendLine($"Дата: {DateTime.Now:yyyy-MM-dd HH:mm}");
            sb.AppendLine($"Разрешение: {Screen.width}×{Screen.height}, режим {Screen.fullScreenMode}, VSync {QualitySettings.vSyncCount}, TargetFPS {Application.targetFrameRate}");
            sb.AppendLine("Качество: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
            sb.AppendLine($"GPU: {SystemInfo.graphicsDeviceName} ({SystemInfo.graphicsMemorySize} МБ), API {SystemInfo.graphicsDeviceType}");
            sb.AppendLine($"CPU: {SystemInfo.processorType} ×{SystemInfo.processorCount}, ОЗУ {SystemInfo.systemMemorySize} МБ");
            sb.AppendLine($"Сборка: development={Debug.isDebugBuild}, версия {Application.version}, Unity {Application.unityVersion}");
            sb.AppendLine();
            sb.AppendLine("Фаза              кадров   средний FPS   1% худших FPS   макс кадр, мс   кадров >100 мс");

            var all = new List<float>();
            foreach (string name in _order)
            {
                Bucket b = _buckets[name];
                if (b.Frames.Count == 0) { continue; }
                all.AddRange(b.Frames);
                sb.AppendLine(Row(name, b.Frames, b.Hitches));
            }
            int totalHitches = 0;
            foreach (Bucket b in _buckets.Values) { totalHitches += b.Hitches; }
            if (all.Count > 0) { sb.AppendLine(Row("ВСЁ", all, totalHitches)); }

            sb.AppendLine();
            sb.AppendLine("Бот: " + (bot.Failed ? "СБОЙ" : "ок"));
            sb.AppendLine(bot.Report);

            string text = sb.ToString();
            ReportText = text;
            // The main copy goes to persistentDataPath. A write failure is logged as a warning and
            // does not stop the second copy.
            try { File.WriteAllText(Path.Combine(Application.persistentDataPath, "perf_report.txt"), text); }
            catch (Exception e) { Debug.LogWarning(e.Message); }

            // Копия: рядом с игрой, в редакторе — в Assets/Screenshots.
            string dir = Application.isEditor
                ? Path.Combine(Application.dataPath, "Screenshots")
                : Path.GetDirectoryName(Application.dataPath) ?? ".";
            // The second copy goes to Assets/Screenshots in the editor, or to the folder that
            // contains the data folder in a build.
            try { Directory.CreateDirectory(dir); File.WriteAllText(Path.Combine(dir, "perf_report.txt"), text); }
            catch (Exception e) { Debug.LogWarning(e.Message); }

            Finished = true;
        }

        /// <summary>
        /// Average FPS is the frame count over the summed seconds. The 1 % figure takes the sorted
        /// frame time at index min(count − 1, ⌊count × 0.99⌋): with 1000 frames that is index 990,
        /// which leaves 9 longer frames. A 20 ms frame there shows as 50.0 FPS.
        /// </summary>
        static string Row(string name, List<float> frames, int hitches)
        {
            var sorted = new List<float>(frames);
            sorted.Sort();
            double sum = 0;
            foreach (float f in frames) { sum += f; }
            float avg = (float)(frames.Count / sum);
            // «1 % худших» — 99-й перцентиль длительности кадра.
            float p99 = sorted[Mathf.Min(sorted.Count - 1, (int)(sorted.Count * 0.99f))];
            float worst = sorted[sorted.Count - 1];
            return $"{name,-16} {frames.Count,8} {avg,12:0.0} {1f / p99,15:0.0} {worst * 1000f,15:0.0} {hitches,16}";
        }

        sealed class Bucket
        {
            public int Hitches;
            /// <summary>
            /// Capacity for 20000 frames is reserved up front to avoid growing the list while
            /// measuring.
            /// </summary>
            public readonly List<float> Frames = new List<float>(20000);
        }
    }
}
