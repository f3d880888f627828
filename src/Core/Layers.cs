using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// 레이어 이름(문자열) — 단일 출처.
    /// </summary>
    public static class Layers
    {
        /// <summary>
        /// These strings must match the project's layer names exactly; GroundMask inverts them, so
        /// every layer not listed here counts as ground.
        /// </summary>
        public const string Vehicle = "Vehicle";
        public const string Player = "Player";
        public const string Interactable = "Interactable";
        public const string RoadWall = "RoadWall";

        /// <summary>지면 판정에 쓰는 마스크: 차량/플레이어/상호작용/도로벽/이그노어레이캐스트 제외.</summary>
        public static int GroundMask =>
            ~LayerMask.GetMask(Vehicle, Player, Interactable, RoadWall, "Ignore Raycast");
    }
}
