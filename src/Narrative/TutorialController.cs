using System.Collections.Generic;
using LastRide.Core;
using static LastRide.Core.GameBalance;
using LastRide.Fire;
using LastRide.Level;

namespace LastRide.Narrative
{
    /// <summary>Пролог: свои подсказки обучения по шагам и таймерам.</summary>
    public sealed class TutorialController
    {
        /// <summary>
        /// Read on every Cfg access, so a Balance assigned after construction takes effect at once.
        /// </summary>
        private readonly GameManager _gm;
        public PrologueState State { get; private set; } = PrologueState.FindJar;

        private float _clock;
        private bool _begun;
        private bool _stoveOpened;
        private bool _firstThrowDone;

        // Показанные подсказки не повторяются (триггеры-зоны бывают однократными, на всякий случай дублируем ключами)
        private readonly HashSet<string> _shown = new HashSet<string>();

        /// <summary>Подсказки, уже показанные игроку (для сохранения).</summary>
        public IReadOnlyCollection<string> Shown => _shown;
        /// <summary>Пометить подсказки показанными (кадр пролога).</summary>
        public void MarkShown(IEnumerable<string> keys)
        {
            if (keys == null) return;
            foreach (var k in keys) _shown.Add(k);
        }

        // Расписание подсказок по часам пролога
        private float _controlsAt = -1f;
        private float _findJarAt = -1f;
        private float _sitAt = -1f;
        private float _drivingAt = -1f;
        private float _lampHintAt = -1f;   // подсказка про лампу в правой руке — когда игрок выйдет с ней

        /// <summary>
        /// Without Balance, a default TutorialSettings is created on first access and reused, so
        /// every value comes from one instance.
        /// </summary>
        TutorialSettings Cfg => _gm.Balance != null ? _gm.Balance.tutorial : _fallback ??= new TutorialSettings();
        TutorialSettings _fallback;

        /// <summary>
        /// Subscribes once per instance; Begin, Restore and SkipPrologue only reset fields and
        /// never subscribe again.
        /// </summary>
        public TutorialController(GameManager gm)
        {
            _gm = gm;
            EventBus<PlayerModeChanged>.Subscribe(OnModeChanged);
            EventBus<StoveFlapChanged>.Subscribe(OnStoveFlap);
            EventBus<FuelThrown>.Subscribe(OnFuelThrown);
        }

        /// <summary>Начало новой игры / свежего пролога: всё с нуля.</summary>
        public void Begin()
        {
            _shown.Clear();
            _stoveOpened = _firstThrowDone = false;
            _clock = 0f;
            State = PrologueState.FindJar;
            _gm.Spark.Reset();
            _begun = true;
            _controlsAt = Cfg.firstHintDelaySeconds;
            // The find-jar timer counts from the controls hint plus one hintSeconds. Example:
            // firstHintDelaySeconds 3, hintSeconds 6, findJarHintDelaySeconds 5 give controls at 3
            // s and find_jar at 14 s.
            _findJarAt = _controlsAt + Cfg.hintSeconds + Cfg.findJarHintDelaySeconds;
            _sitAt = _drivingAt = -1f;
        }

        /// <summary>Кадр с уже разведённым огнём: пролог (и таймеры его подсказок) снимается — иначе sitAt
        /// позовёт героя в фургон поверх игры.</summary>
        public void SkipPrologue()
        {
            State = PrologueState.SparkPlaced;
            _begun = true;
            // _shown and _clock stay as they are, so hints already shown stay suppressed.
            _controlsAt = _findJarAt = _sitAt = _drivingAt = -1f;
        }

        /// <summary>Восстановление шага пролога из сохранения без повторов показанных подсказок.
        /// Шаги: <paramref name="state"/> — FindJar (банка ещё не найдена), JarTaken (искра взята, её несут в печку), SparkPlaced (горит).
        /// Для FindJar таймеры подсказок стартуют заново от текущего момента.</summary>
        public void Restore(PrologueState state, IEnumerable<string> shown, bool firstThrowDone)
        {
            _shown.Clear();
            MarkShown(shown);
            _stoveOpened = false;
            _firstThrowDone = firstThrowDone;
            _lampHintAt = -1f;
            _clock = 0f;
            State = state;
            _begun = true;
            // All timers are disarmed first, so restoring JarTaken or SparkPlaced arms no prologue
            // hint. Only FindJar gets its two timers again.
            _controlsAt = _findJarAt = _sitAt = _drivingAt = -1f;
            if (state == PrologueState.FindJar)
            {
                _controlsAt = Cfg.firstHintDelaySeconds;
                _findJarAt = _controlsAt + Cfg.hintSeconds + Cfg.findJarHintDelaySeconds;
            }

            // Clears any hint still on screen from before the load.
            Hide();
        }

        /// <summary>Контроллер сообщает: банка с Искрой взята.</summary>
        public void TakeJar()
        {
            // Runs only from FindJar, so a repeated call changes nothing and jar_taken is not
            // requested again.
            if (State != PrologueState.FindJar) return;
            State = PrologueState.JarTaken;
            _controlsAt = _findJarAt = -1f;
            Hint("jar_taken", "Отнесите Искру к фургону и поставьте её в печку", 0f);
        }
        public void PlaceSparkInStove()
        {
            if (State != PrologueState.JarTaken) return;
            State = PrologueState.SparkPlaced;
            // The 120 s fallback applies only when no Balance is loaded.
            float startBurn = _gm.Balance != null ? _gm.Balance.fire.startBurnSeconds : 120f;
            _gm.Spark.PlaceSpark(FireSourceKind.Stove, startBurn);
            // стартовые щепки на первую растопку
            var kindling = _gm.Config != null ? _gm.Config.GetFuel("kindling") : null;
            // Kindling is added only when the config has a "kindling" fuel and startKindling is
            // above zero.
            if (kindling != null && Cfg.startKindling > 0) _gm.Inventory.Add(kindling, Cfg.startKindling);
            Hide();
            _gm.AudioLogs.Play("A1_01"); // голос первой печки
            // потом — про сиденье: сначала дать осмотреться возле печки
            _sitAt = _clock + Cfg.sitHintDelaySeconds;
        }

        // ─── механика подсказок (TutorialHintRequested шина) ─────────────────────────────
        public void Hint(string key, string text, float duration = 0f)
        {
            // A non-empty key is shown once for as long as _shown keeps it, because Add both
            // checks and records it. A null or empty key is never deduplicated.
            if (!string.IsNullOrEmpty(key) && !_shown.Add(key)) return;
            EventBus<TutorialHintRequested>.Publish(new TutorialHintRequested
            {
                Text = text, Duration = duration > 0f ? duration : Cfg.hintSeconds,
            });
        }
        /// <summary>
        /// Empty text with zero duration is the signal to hide the current hint.
        /// </summary>
        public void Hide() => EventBus<TutorialHintRequested>.Publish(new TutorialHintRequested { Text = string.Empty, Duration = 0f });

        /// <summary>Подсказка от триггера-зоны: «TUT_Stove» молчит, если печку уже открывали.</summary>
        public void ShowTriggerHint(string id, string text, float duration)
        {
            // TUT_Stove is dropped without recording its key, so a later call while the stove is
            // still unopened can show it.
            if (id == "TUT_Stove" && _stoveOpened) return;
            Hint(id, text, duration);
        }

        public void Tick(float dt)
        {
            if (!_begun) return;
            _clock += dt;
            // Each timer is disarmed before the state check, so it fires at most once. If the
            // state has moved on, the hint is simply skipped.
            if (_controlsAt >= 0f && _clock >= _controlsAt) { _controlsAt = -1f; if (State == PrologueState.FindJar) Hint("controls", Cfg.controlsHintText, Cfg.hintSeconds + 4f); }
            if (_findJarAt >= 0f && _clock >= _findJarAt) { _findJarAt = -1f; if (State == PrologueState.FindJar) Hint("find_jar", Cfg.findJarHintText, Cfg.hintSeconds + 2f); }
            // Already driving at that moment means the sit hint is not needed.
            if (_sitAt >= 0f && _clock >= _sitAt) { _sitAt = -1f; if (_gm.PlayerMode != PlayerMode.InVan) Hint("sit", "Подойдите к двери фургона и нажмите [E], чтобы сесть", 0f); }
            if (_lampHintAt >= 0f && _clock >= _lampHintAt)
            {
                _lampHintAt = -1f;
                var lh = _gm.Balance != null ? _gm.Balance.lampHand : new LampHandSettings();
                if (_gm.PlayerMode == PlayerMode.OnFootWithLamp) Hint("lamp_r", lh.rHintText, Cfg.hintSeconds + 2f);
            }
            // горящая лампа отогревает на ходу — подсказка один раз, когда сядется прохлада
            if (_gm.PlayerMode == PlayerMode.OnFootWithLamp && _gm.Warmth.Fraction < 0.5f && _gm.Spark.State == SparkState.Burning)
                Hint("lamp_warm", "Остановитесь — горящая лампа согреет вас", Cfg.hintSeconds + 2f);
            if (_drivingAt >= 0f && _clock >= _drivingAt)
            {
                _drivingAt = -1f;
                Hint("driving", "W / S — газ и тормоз, A / D — руль, Space — ручной тормоз, мышь — камера, колесо — дальность, Tab — печка", Cfg.hintSeconds + 4f);
            }
        }

        // ─── слушатели ────────────────────────────────────────────────────────────────
        private void OnModeChanged(PlayerModeChanged e)
        {
            // Only entering InVan after the spark is placed matters here. It cancels the sit
            // hint and arms the driving hint.
            if (e.Current != PlayerMode.InVan) return;
            if (State != PrologueState.SparkPlaced) return;
            _sitAt = -1f;
            // A driving hint already shown, for example one restored from a save, is not scheduled
            // again.
            if (!_shown.Contains("driving")) _drivingAt = _clock + Cfg.drivingHintDelaySeconds;
        }

        private void OnStoveFlap(StoveFlapChanged e)
        {
            if (!e.Open) return;
            _stoveOpened = true;
            // Only until the first throw. After that, opening the stove shows nothing.
            if (!_firstThrowDone) Hint("stove_keys", "1 · 2 · 3 — подкинуть щепки, доски или брикеты", Cfg.hintSeconds + 2f);
        }

        /// <summary>Фонарь взят в правую руку — через задержку подсказка про него.</summary>
        public void LampTaken() { var lh = _gm.Balance != null ? _gm.Balance.lampHand : new LampHandSettings(); _lampHintAt = _clock + lh.rHintDelaySeconds; }
        /// <summary>Игрок открыл дверцу лампы — подсказка про подкинуть.</summary>
        public void LampPanelOpened()
        {
            // Opening the lamp panel cancels the delayed lamp_r hint, because lamp_keys covers it.
            _lampHintAt = -1f;
            Hint("lamp_keys", "1 · 2 · 3 — подкинуть щепки, доски или брикеты в лампу", Cfg.hintSeconds + 2f);
        }

        private void OnFuelThrown(FuelThrown e)
        {
            // Throwing into the lamp counts as knowing the lamp keys, so that hint is suppressed
            // too.
            if (_gm.Spark.Source == FireSourceKind.Lamp)
            {
                _lampHintAt = -1f; // игрок сам подкинул в лампу
                _shown.Add("lamp_keys");
            }
            // The first throw of any kind, into stove or lamp, plays A1_02 and marks stove_keys as
            // shown.
            if (_firstThrowDone) return; // следующие броски — без подсказки
            _firstThrowDone = true;
            _gm.AudioLogs.Play("A1_02");
            _shown.Add("stove_keys"); // сами справились — подсказку гасим
            Hide();
        }

        public override string ToString() => $"пролог: {State}, подсказок показано {_shown.Count}";
    }
}
