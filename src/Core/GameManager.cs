/*
 * A persistent singleton creates itself before the first scene loads, builds the gameplay
 * subsystems and attached views in Awake, and owns the game state. Every state change goes through
 * RequestState, which checks it against the Transitions table. Each accepted change reapplies time
 * scale, input context and cursor, then publishes GameStateChanged. While Playing, Update ticks
 * the subsystems in a fixed order each frame and teleports the on-foot robot back to its last safe
 * spot when it strays from the road or falls. SceneFlow calls ResetForNewGame, SetDifficulty and
 * RequestState around each scene load.
 */
using System.Collections.Generic;
using LastRide.DebugTools;
using LastRide.Fire;
using LastRide.Level;
using LastRide.Narrative;
using LastRide.Player;
using LastRide.Save;
using LastRide.UI;
using LastRide.Weather;
using LastRide.Audio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace LastRide.Core
{
    /// <summary>
    /// Единственный источник состояния игры. Все переходы проходят через RequestState().
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public sealed class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy. A second manager destroys its own object
        /// instead of replacing this one.
        /// </summary>
        public static GameManager Instance { get; private set; }

        public GameState State { get; private set; }
        public PlayerMode PlayerMode { get; private set; } = PlayerMode.OnFoot;

        public GameConfig Config { get; private set; }
        public DifficultyProfile Difficulty { get; private set; }
        /// <summary>
        /// Null when the config asset failed to load; subsystems are constructed with whatever
        /// value this gives.
        /// </summary>
        public GameBalance Balance => Config != null ? Config.balance : null;

        public Inventory Inventory { get; } = new Inventory();
        public LevelProgress Progress { get; } = new LevelProgress();
        public SparkFire Spark { get; private set; }
        public WarmthSystem Warmth { get; private set; }
        public WeatherSystem Weather { get; private set; }
        public ActController Acts { get; private set; }
        public TutorialController Tutorial { get; private set; }
        public AudioLogPlayer AudioLogs { get; private set; }
        public CheckpointSystem Checkpoints { get; private set; }
        public DeathDirector Death { get; private set; }
        public CreditsDirector Credits { get; private set; }
        public SceneFlow Flow { get; private set; }
        public ScreenFader Fader { get; private set; }

        /// <summary>
        /// Safe-position state for KeepRobotNearRoad. _hasSafeRobotPos is cleared whenever the
        /// guard stops applying, so a stale point is never reused after the robot sits or boards
        /// the van.
        /// </summary>
        private Vector3 _lastSafeRobotPos;
        private float _lastSafeStamp;
        private bool _hasSafeRobotPos;
        private float _debugTimeMultiplier = 1f;

        public float DebugTimeMultiplier
        {
            get => _debugTimeMultiplier;
            // Values are clamped to at least 0.01, and time scale is reapplied immediately. While
            // Paused the scale stays 0 regardless of this value.
            set { _debugTimeMultiplier = Mathf.Max(0.01f, value); ApplyTimeScale(); }
        }

        /// <summary>
        /// Allowed targets for each current state. For example, Dying can only move to Restoring,
        /// and Ending only to Credits. A state with no entry can never transition.
        /// </summary>
        private static readonly Dictionary<GameState, GameState[]> Transitions = new Dictionary<GameState, GameState[]>
        {
            { GameState.MainMenu, new[] { GameState.Playing } },
            { GameState.Playing, new[] { GameState.Paused, GameState.Dying, GameState.Restoring, GameState.Ending, GameState.MainMenu } },
            { GameState.Paused, new[] { GameState.Playing, GameState.Restoring, GameState.MainMenu } },
            { GameState.Dying, new[] { GameState.Restoring } },
            { GameState.Restoring, new[] { GameState.Playing } },
            { GameState.Ending, new[] { GameState.Credits } },
            { GameState.Credits, new[] { GameState.MainMenu } }
        };

        /// <summary>
        /// Runs before any scene loads, so the manager exists before the objects of the first scene
        /// call Awake.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            // Guards against creating a second manager if one already exists.
            if (Instance != null) return;
            var go = new GameObject("[GameManager]");
            // The object persists across the scene loads that SceneFlow performs, along with every
            // component added in Awake.
            DontDestroyOnLoad(go);
            go.AddComponent<GameManager>();
        }

        private void Awake()
        {
            // A duplicate removes its whole object, including any components already on it, and
            // returns before touching any shared state.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            Config = GameConfig.Load();
            Difficulty = Config != null ? Config.defaultDifficulty : null;

            // Input must be initialized before ApplyStateSideEffects at the end of Awake calls
            // ApplyContext.
            GameInput.Initialize();
            int player = LayerMask.NameToLayer("Player");
            int roadWall = LayerMask.NameToLayer("RoadWall");
            // Makes the Player and RoadWall layers ignore each other's collisions. This is skipped
            // if either layer is undefined, since NameToLayer returns -1 for unknown names.
            if (player >= 0 && roadWall >= 0) Physics.IgnoreLayerCollision(player, roadWall);
            // Outside the editor, actions not marked for background use are reset and disabled
            // when the application loses focus.
            if (!Application.isEditor && InputSystem.settings != null)
                InputSystem.settings.backgroundBehavior = InputSettings.BackgroundBehavior.ResetAndDisableNonBackgroundActions;
            // The overlay lambdas read their subsystem on every call, so they always show current
            // values.
            Spark = new SparkFire(Balance);
            Warmth = new WarmthSystem(Balance);
            DebugOverlay.RegisterLine("Тепло", () => Warmth.ToString());
            Weather = new WeatherSystem(Config, Balance);
            DebugOverlay.RegisterLine("Погода", () => Weather.ToString());
            Acts = new ActController(this);
            DebugOverlay.RegisterLine("Акт", () => Acts.ToString());
            AudioLogs = new AudioLogPlayer(Config, Balance);
            DebugOverlay.RegisterLine("Записи", () => AudioLogs.ToString());
            Tutorial = new TutorialController(this);
            DebugOverlay.RegisterLine("Обучение", () => Tutorial.ToString());
            Checkpoints = new CheckpointSystem(this);
            DebugOverlay.RegisterLine("Чекпоинт", () => Checkpoints.LastId ?? "нет");
            // These components live on the persistent object, so they survive scene changes
            // together with the manager.
            Death = gameObject.AddComponent<DeathDirector>();
            Flow = gameObject.AddComponent<SceneFlow>();
            Fader = gameObject.AddComponent<ScreenFader>();
            UiKit.EnsureEventSystem(transform);
            gameObject.AddComponent<SubtitleView>();
            Credits = gameObject.AddComponent<CreditsDirector>();
            gameObject.AddComponent<SettingsView>();
            gameObject.AddComponent<PauseMenuView>();
            gameObject.AddComponent<TutorialHintView>();
            gameObject.AddComponent<WindPusher>();
            gameObject.AddComponent<SnowfallView>();
            gameObject.AddComponent<AtmosphereView>();
            gameObject.AddComponent<PostFxView>();
            gameObject.AddComponent<FrostView>();
            gameObject.AddComponent<AudioManager>();

            DebugOverlay.RegisterLine("Путь", () => Progress.ToString());
            DebugOverlay.RegisterLine("Инвентарь", () => Inventory.ToString());
            DebugOverlay.RegisterLine("Огонь", () => Spark.ToString());

            // The starting state comes from the active scene name: MainMenu gives MainMenu, and
            // any other scene starts directly in Playing. This assignment bypasses RequestState,
            // so no GameStateChanged event is published for it.
            State = SceneManager.GetActiveScene().name == "MainMenu" ? GameState.MainMenu : GameState.Playing;
            ApplyStateSideEffects();
        }

        private void Update()
        {
            // Pausing is blocked while SceneFlow is loading, so a pause cannot interleave with a
            // scene change.
            if (State == GameState.Playing && GameInput.PausePressed && (Flow == null || !Flow.Busy))
                RequestState(GameState.Paused);

            if (State == GameState.Playing)
            {
                // Everything in this block runs only while Playing, so pausing or any other state
                // freezes all of these systems.
                Spark.Tick(Time.deltaTime);
                Weather.Tick(Time.deltaTime, Warmth);
                Progress.Tick(this);
                KeepRobotNearRoad();
                Acts.Tick(Time.deltaTime);
                AudioLogs.Tick(Time.deltaTime);
                Tutorial.Tick(Time.deltaTime);
                var ro = RobotController.Active;
                // Warmth receives the robot's speed only when it is walking. Warmth is ticked
                // last, after this value is set.
                Warmth.MoveSpeed = ro != null && !ro.Seated ? ro.Speed : 0f;
                Warmth.Tick(Time.deltaTime, PlayerMode, Spark);
            }
        }

        /// <summary>
        /// Clears the singleton only when this object is the registered instance.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public bool CanTransition(GameState to) =>
            Transitions.TryGetValue(State, out var targets) && System.Array.IndexOf(targets, to) >= 0;

        public bool RequestState(GameState to)
        {
            // Requesting the current state succeeds without reapplying side effects or publishing
            // an event.
            if (to == State) return true;
            if (!CanTransition(to))
            {
                Debug.LogWarning($"[GameManager] Переход {State} → {to} запрещён.");
                return false;
            }
            // Side effects are applied before the event is published, so listeners already see the
            // new time scale, input maps and cursor.
            var previous = State;
            State = to;
            ApplyStateSideEffects();
            EventBus<GameStateChanged>.Publish(new GameStateChanged { Previous = previous, Current = to });
            return true;
        }

        /// <summary>
        /// Does nothing in any state other than Playing or Paused.
        /// </summary>
        public void TogglePause()
        {
            if (State == GameState.Playing) RequestState(GameState.Paused);
            else if (State == GameState.Paused) RequestState(GameState.Playing);
        }

        /// <summary>
        /// Reapplies the input context so the Van and OnFoot maps swap, then publishes the change.
        /// A call with the current mode does nothing.
        /// </summary>
        public void SetPlayerMode(PlayerMode mode)
        {
            if (mode == PlayerMode) return;
            var prev = PlayerMode;
            PlayerMode = mode;
            GameInput.ApplyContext(State, PlayerMode);
            EventBus<PlayerModeChanged>.Publish(new PlayerModeChanged { Previous = prev, Current = mode });
        }

        public void SetDifficulty(DifficultyProfile profile)
        {
            if (profile != null) Difficulty = profile;
        }

        /// <summary>
        /// Unlike SetPlayerMode, this always reapplies input for the given mode but publishes no
        /// event.
        /// </summary>
        public void ResetPlayerMode(PlayerMode mode)
        {
            PlayerMode = mode;
            GameInput.ApplyContext(State, PlayerMode);
        }

        /// <summary>
        /// Cancels any death sequence in progress, then clears inventory, fire, warmth, audio logs,
        /// triggers, pickups, act progress and checkpoints. It also turns off both invulnerability
        /// flags and resets the time multiplier.
        /// </summary>
        public void ResetForNewGame()
        {
            if (Death != null) Death.Cancel();
            Inventory.Clear();
            Spark.Reset();
            Spark.Invulnerable = false;
            Warmth.Reset();
            Warmth.Invulnerable = false;
            AudioLogs.ResetPlayback();
            AudioLogs.ClearPlayed();
            Level.LevelTrigger.ClearFired();
            PickupRegistry.Reset();
            Acts.Restore(ActId.Act1, 0f, 0f, 0f);
            Checkpoints.Clear();
            DebugTimeMultiplier = 1f;
            // This sets the mode field directly without reapplying input or publishing
            // PlayerModeChanged. The input maps update on the next state side effects.
            PlayerMode = PlayerMode.OnFoot;
            // Restores the config's default difficulty. SceneFlow may override it right after this
            // call.
            if (Config != null && Config.defaultDifficulty != null) Difficulty = Config.defaultDifficulty;
        }

        /// <summary>
        /// Turns off both invulnerability flags and resets the time multiplier, but keeps all other
        /// game state.
        /// </summary>
        public void DisableDebugEffects()
        {
            Spark.Invulnerable = false;
            Warmth.Invulnerable = false;
            DebugTimeMultiplier = 1f;
        }

        private void KeepRobotNearRoad()
        {
            var robot = RobotController.Active;
            // The guard does not apply while the robot is absent or seated, in van mode, when
            // progress is invalid, or without balance data. In any of these cases the safe point
            // is forgotten.
            if (robot == null || robot.Seated || PlayerMode == PlayerMode.InVan || !Progress.Valid || Balance == null)
            {
                _hasSafeRobotPos = false;
                return;
            }

            var m = Balance.movement;
            var position = robot.transform.position;
            // The robot counts as too far once its AxisDistance exceeds the configured maximum
            // distance from the road.
            bool tooFar = Progress.AxisDistance > m.maxRobotDistanceFromRoad;
            // Липкая безопасная позиция: как только робот уходит с дороги вниз, защита
            // включается и остаётся до возврата наверх (иначе телепорт зацикливается: он падает
            // со старой точки и между телепортами проходит больше секунды).
            bool fellOff = _hasSafeRobotPos &&
                           position.y < _lastSafeRobotPos.y - m.maxRobotFallMeters;
            // Both checks require a recorded safe point. The teleport keeps the robot's yaw and
            // lifts it 0.1 up. Returning here prevents the same frame from recording a new safe
            // point. Example: with a safe y of 5 and maxRobotFallMeters of 3, a teleport happens
            // once y drops below 2.
            if ((tooFar || fellOff) && _hasSafeRobotPos)
            {
                robot.Teleport(_lastSafeRobotPos + Vector3.up * 0.1f, robot.Yaw);
                return;
            }

            // Recording uses a stricter band than the teleport check, so the robot must be
            // grounded and well inside the limit. Example: with a maximum of 10, points are only
            // saved below 8.5. Between 8.5 and 10 the robot is neither saved nor teleported. A new
            // point is saved at most once every 0.5 s.
            if (!tooFar && Progress.AxisDistance < m.maxRobotDistanceFromRoad * 0.85f && robot.IsGrounded &&
                Time.time - _lastSafeStamp > 0.5f)
            {
                _lastSafeRobotPos = position;
                _lastSafeStamp = Time.time;
                _hasSafeRobotPos = true;
            }
        }

        public bool IsGameplayActive => State == GameState.Playing;

        private void ApplyStateSideEffects()
        {
            // Time scale is applied first, then input maps, then the cursor, which is locked and
            // hidden only while Playing.
            ApplyTimeScale();
            GameInput.ApplyContext(State, PlayerMode);
            bool play = State == GameState.Playing;
            Cursor.lockState = play ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !play;
        }

        private void ApplyTimeScale()
        {
            // Paused forces 0. Every other state uses the debug multiplier, which is 1 unless
            // changed.
            Time.timeScale = State == GameState.Paused ? 0f : _debugTimeMultiplier;
        }
    }
}
