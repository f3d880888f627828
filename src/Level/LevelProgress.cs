using LastRide.Core;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Прогресс по пути: дистанция от старта по дуге, смещение от оси и акт, определённый позицией на маршруте.
    /// </summary>
    public sealed class LevelProgress
    {
        Vehicle.VanController _van;
        /// <summary>
        /// -1 means no previous position, and Project then searches the whole path.
        /// </summary>
        float _hint = -1f;
        public bool Valid { get; private set; }
        public float Distance { get; private set; }     // от старта по дуге
        public float Lateral { get; private set; }      // поперёк оси, + вправо
        public float AxisDistance { get; private set; } // до ближайшей точки оси (мера схода)
        public ActId ActByPosition { get; private set; } = ActId.Act1;
        public RoadPath Path { get; private set; }

        /// <summary>Читает позицию игрока (робот или фургон) и считает проекцию на ось пути.</summary>
        public void Tick(GameManager gm)
        {
            // Load returns the cached path. While the asset is missing, it tries to load again on
            // every tick and Valid stays false.
            Path = RoadPath.Load();
            if (Path == null || !TryGetPlayerPosition(gm, out var pos)) { Valid = false; return; }

            var p = Path.Project(pos, _hint); // дёшево: рядом с прошлым положением
            // The windowed search covers only ±80 m around the hint. A result over 120 m from the
            // axis suggests the player left that window, for example after a reset, so the whole
            // path is searched again.
            if (p.axisDistance > 120f) p = Path.Project(pos, -1f); // далеко от оси — полный поиск
            _hint = p.distance;

            Distance = p.distance;
            Lateral = p.lateral;
            AxisDistance = p.axisDistance;
            ActByPosition = Path.ActAt(p.distance);
            Valid = true;
            // Weather gets trail progress only in act 3.
            if (gm.Weather != null && gm.Weather.Act == ActId.Act3)
                gm.Weather.SetProgress01(Path.TrailProgress01(p.distance));
        }

        /// <summary>После ресетов, сохранения и перехода в следующий акт — пересчитать с нуля.</summary>
        public void ResetHint() => _hint = -1f;

        /// <summary>Пешком — позиция робота, иначе — позиция фургона на сцене.</summary>
        bool TryGetPlayerPosition(GameManager gm, out Vector3 pos)
        {
            var robot = Player.RobotController.Active;
            // On foot, the robot counts only while RobotController.Active is set. Otherwise the
            // van's position is used.
            if (gm.PlayerMode != PlayerMode.InVan && robot != null)
            {
                pos = robot.transform.position;
                return true;
            }

            // The van is looked up once and cached. The search runs again only while the reference
            // is null or destroyed.
            if (_van == null) _van = Object.FindAnyObjectByType<Vehicle.VanController>();
            if (_van == null) { pos = default; return false; }
            pos = _van.transform.position;
            return true;
        }

        public override string ToString()
        {
            if (Path == null) return "RoadPath не собран (The Last Ride/Level/Build Road Path)";
            if (!Valid) return "нет фургона/робота";
            var s = Path.Evaluate(Distance);
            return $"{ActByPosition} {Distance:0} из {Path.Length:0} м, от оси {Lateral:+0.0;-0.0} м (ширина {s.width:0.#}), уклон {s.slopeDeg:0.0}°";
        }
    }
}
