/*
 * Keeps a persistent developer panel and debug keys alive across scenes. Each frame Update
 * measures a smoothed frame rate. With developer mode on, it also handles the overlay toggle, the
 * gameplay cheats (checkpoint jump, fuel, invulnerability) and the ×4 time switch. OnGUI draws
 * game state plus every line other code registered through RegisterLine, calling each value
 * callback on every drawn frame. The static line list and visibility flag are cleared at subsystem
 * registration, before scene load, so no entries carry over into a new play session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LastRide.Core;
using UnityEngine;

namespace LastRide.DebugTools
{
    /// <summary>
    /// Режим разработчика: панель FPS и отладочных строк плюс отладочные
    /// клавиши. Без режима разработчика панель не показывается.
    /// </summary>
    public sealed class DebugOverlay : MonoBehaviour
    {
        /// <summary>
        /// Labelled value callbacks, drawn in list order; a label appears at most once because
        /// RegisterLine removes any earlier entry first.
        /// </summary>
        static readonly List<KeyValuePair<string, Func<string>>> Lines =
            new List<KeyValuePair<string, Func<string>>>();

        const float FastTimeMultiplier = 4f;
        /// <summary>
        /// Exponentially smoothed frames per second; zero means no sample yet, so the first sample
        /// is taken as is.
        /// </summary>
        float _fpsSmoothed;

        readonly StringBuilder _sb = new StringBuilder(512);
        GUIStyle _style;
        Texture2D _bg;

        public static bool OverlayVisible { get; private set; }

        public static void RegisterLine(string label, Func<string> value)
        {
            // Re-registering a label replaces its callback and moves the line to the end of the
            // panel.
            UnregisterLine(label);
            Lines.Add(new KeyValuePair<string, Func<string>>(label, value));
        }

        public static void UnregisterLine(string label)
        {
            // Labels are matched by string equality; an unknown label removes nothing.
            Lines.RemoveAll(l => l.Key == label);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            Lines.Clear();
            OverlayVisible = false;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Bootstrap()
        {
            var go = new GameObject("[DebugOverlay]");
            DontDestroyOnLoad(go);
            go.AddComponent<DebugOverlay>();
        }

        void Update()
        {
            float dt = Time.unscaledDeltaTime;
            // A zero delta would divide by zero, so that frame leaves the reading unchanged.
            if (dt > 0f)
            {
                float fps = 1f / dt;
                // The blend factor 1 - exp(-4·dt) keeps smoothing independent of frame rate: at dt
                // = 0.016 it is about 0.062, so each frame moves roughly 6% toward the new
                // reading.
                _fpsSmoothed = _fpsSmoothed <= 0f
                    ? fps
                    : Mathf.Lerp(_fpsSmoothed, fps, 1f - Mathf.Exp(-dt * 4f));
            }

            // The frame rate is measured before this check, so the reading is current as soon as
            // the overlay is shown again.
            if (!Save.GameSettings.DeveloperMode)
            {
                OverlayVisible = false;
                return;
            }

            if (GameInput.DebugOverlayPressed) OverlayVisible = !OverlayVisible;

            var gm = GameManager.Instance;
            // Cheats that change the run only work during active gameplay, unlike the time switch
            // below.
            if (gm != null && gm.IsGameplayActive)
            {
                if (GameInput.DebugNextCheckpointPressed) TeleportToNextCheckpoint(gm);
                if (GameInput.DebugAddFuelPressed) AddFuel(gm);
                if (GameInput.DebugGodModePressed) ToggleGodMode(gm);
            }

            if (GameInput.DebugTimeScalePressed && GameManager.Instance != null)
            {
                // Any multiplier above 1 counts as fast and resets to 1; otherwise, including a
                // value below 1, it jumps to 4.
                var g = GameManager.Instance;
                // Переключатель ×4 работает и из паузы.
                g.DebugTimeMultiplier =
                    g.DebugTimeMultiplier > 1.01f ? 1f : FastTimeMultiplier;
            }
        }

        /// <summary>
        /// Reports on only when both the warmth and the fire are invulnerable.
        /// </summary>
        static bool GodMode(GameManager gm) =>
            gm.Warmth.Invulnerable && gm.Spark.Invulnerable;

        static void ToggleGodMode(GameManager gm)
        {
            // If just one flag was set, GodMode reads false, so the toggle turns both on and
            // brings them back in step.
            bool on = !GodMode(gm);
            gm.Warmth.Invulnerable = on;
            gm.Spark.Invulnerable = on;
            Debug.Log("[Debug] Бессмертие: " + (on ? "вкл" : "выкл"));
        }

        static void AddFuel(GameManager gm)
        {
            if (gm.Config == null) return;
            // Adds 10 of every non-null fuel type from the config.
            foreach (var f in gm.Config.fuelTypes)
                if (f != null) gm.Inventory.Add(f, 10);
        }

        public static void TeleportToNextCheckpoint(GameManager gm)
        {
            // Without a road path the jump does nothing at all, not even the events before the
            // target.
            var path = Level.RoadPath.Load();
            if (path == null) return;
            float d = gm.Progress.Distance;

            Level.LevelTrigger target = null;
            foreach (var t in Level.LevelTrigger.All)
            {
                if (t == null) continue;
                if (t.kind != Level.LevelTriggerKind.Checkpoint &&
                    t.kind != Level.LevelTriggerKind.Breakdown) continue;
                // Takes the first matching trigger in LevelTrigger.All order lying more than 3 m
                // ahead, so the checkpoint the player is standing on is not chosen again.
                if (t.distance > d + 3f) { target = t; break; }
            }
            if (target == null)
            {
                Debug.Log("[Debug] F2: впереди больше нет чекпоинтов.");
                return;
            }

            // Поломка — только в свой черёд: пока она не пройдена,
            // прыжок сначала ведёт к ней.
            var bd = FindAnyObjectByType<Narrative.BreakdownDirector>();
            if (bd != null && bd.Running)
            {
                Debug.Log("[Debug] F2: идёт сцена поломки.");
                return;
            }
            // While the breakdown is unplayed, a non-breakdown target is swapped for the first
            // breakdown trigger before it.
            if (bd != null && !bd.Done && target.kind != Level.LevelTriggerKind.Breakdown)
            {
                foreach (var t in Level.LevelTrigger.All)
                {
                    if (t == null || t.kind != Level.LevelTriggerKind.Breakdown) continue;
                    if (t.distance < target.distance) { target = t; break; }
                }
            }

            // 1) события до цели — прыжок проходит их, как обычный заезд;
            //    уже сработавшие не повторяются.
            foreach (var t in Level.LevelTrigger.All)
            {
                if (t == null) continue;
                if (t.kind != Level.LevelTriggerKind.Story) continue;
                if (t.distance > target.distance) continue;
                // Story triggers that already fired are skipped so their events do not repeat.
                if (Level.LevelTrigger.HasFired(t.id)) continue;
                t.Fire();
            }

            // 2) позиция: фургон и робот ставятся на дорогу у цели
            var s = path.Evaluate(target.distance);
            // Cross(up, tangent) is horizontal and to the right of the road direction; a tangent
            // of (0,0,1) gives (1,0,0).
            var lateral = Vector3.Cross(Vector3.up, s.flatTangent).normalized;
            var van = FindAnyObjectByType<Vehicle.VanController>();
            var robot = Player.RobotController.Active;
            bool onFoot = gm.PlayerMode != PlayerMode.InVan;

            // The van stays put while the player is on foot with the lamp, unless the jump goes to
            // the unplayed breakdown, which seats the player in it.
            bool toBreakdown = target.kind == Level.LevelTriggerKind.Breakdown && bd != null && !bd.Done;
            // The van is placed 0.6 m above the road point, facing along the road.
            if (van != null && (gm.PlayerMode != PlayerMode.OnFootWithLamp || toBreakdown))
                van.ResetTo(s.position + Vector3.up * 0.6f,
                            Quaternion.LookRotation(s.flatTangent, Vector3.up));
            if (robot != null && onFoot)
            {
                // Yaw from atan2(x, z): a tangent of (1,0,0) gives 90°.
                float yaw = Mathf.Atan2(s.flatTangent.x, s.flatTangent.z) * Mathf.Rad2Deg;
                // The robot lands 2.4 m beside the road and 0.8 m up, so it does not overlap the
                // van.
                robot.Teleport(s.position + lateral * 2.4f + Vector3.up * 0.8f, yaw);
            }

            // Snap runs after both moves so the camera starts at the new position.
            if (Vehicle.VanCamera.Active != null)
                Vehicle.VanCamera.Active.Snap();

            // 3) триггер цели. Поломка запускается напрямую, если её
            //    триггер не сработал.
            gm.Progress.ResetHint();
            // The hint reset and progress tick run after relocation and before the target trigger
            // fires.
            gm.Progress.Tick(gm);
            if (toBreakdown)
            {
                gm.SetPlayerMode(PlayerMode.InVan);
                // If the breakdown trigger does not fire (Fire returns false), the director is
                // started directly so the scene still plays.
                if (!target.Fire()) bd.Trigger();
            }
            else target.Fire();
            Debug.Log($"[Debug] F2 → {target.id} ({target.distance:0} м)");
        }

        void OnGUI()
        {
            if (!OverlayVisible || !Save.GameSettings.DeveloperMode) return;
            EnsureStyle();
            _sb.Clear();

            var gm = GameManager.Instance;
            _sb.Append("FPS: ").Append(_fpsSmoothed.ToString("0"))
               .Append("  (").Append((1000f / Mathf.Max(1f, _fpsSmoothed)).ToString("0.0")).Append(" мс)\n");
            if (gm != null)
            {
                _sb.Append("Состояние: ").Append(gm.State).Append('\n');
                _sb.Append("Режим: ").Append(gm.PlayerMode).Append('\n');
                _sb.Append("Время: ×").Append(gm.DebugTimeMultiplier.ToString("0.#")).Append('\n');
                if (GodMode(gm)) _sb.Append("БЕССМЕРТИЕ: вкл\n");
                if (gm.Difficulty != null)
                    _sb.Append("Сложность: ").Append(gm.Difficulty.displayName).Append('\n');
            }
            foreach (var kv in Lines)
            {
                string v;
                // A callback that throws shows its exception type name instead of breaking the
                // rest of the panel.
                try { v = kv.Value(); }
                catch (Exception e) { v = "<" + e.GetType().Name + ">"; }
                _sb.Append(kv.Key).Append(": ").Append(v).Append('\n');
            }
            _sb.Append("\nF1 — оверлей   F2 — след. чекпоинт   F3 — +10 топлива   F4 — бессмертие   F5 — время ×4");

            var content = new GUIContent(_sb.ToString());
            var size = _style.CalcSize(content);
            // The box is sized to the measured text plus 4 px, anchored 10 px from the top-left
            // corner.
            GUI.Box(new Rect(10f, 10f, size.x + 4f, size.y + 4f), content, _style);
        }

        void EnsureStyle()
        {
            // Built lazily here because GUI.skin is only usable inside OnGUI; the 1×1 texture
            // gives a 60% black background.
            if (_style != null) return;
            _bg = new Texture2D(1, 1);
            _bg.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.6f));
            _bg.Apply();
            _style = new GUIStyle(GUI.skin.box)
            {
                alignment = TextAnchor.UpperLeft,
                fontSize = 14,
                padding = new RectOffset(8, 8, 6, 6),
                richText = false
            };
            _style.normal.background = _bg;
            _style.normal.textColor = Color.white;
        }

        void OnDestroy()
        {
            // A texture created in code is not freed with the component, so it is destroyed
            // explicitly.
            if (_bg != null) Destroy(_bg);
        }
    }
}
