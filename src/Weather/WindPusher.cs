/*
 * Applies weather wind to the van on physics steps and to the robot each frame, reading
 * WeatherSystem and balance through GameManager. The van gets roll torque from storm noise and
 * crosswind gusts. During a gust it also gets reduced grip and a push along the gust, and grip
 * returns to 1 otherwise. The robot gets external velocity only during a gust while the player is
 * out of the van and the robot is not seated.
 */
using LastRide.Core;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Weather
{
    /// <summary>
    /// Ветер действует на фургон и робота. Фургон качается в шторм и от порывов, во время порыва
    /// теряет сцепление и получает силу по направлению ветра. Робот вне фургона получает
    /// внешнюю скорость от порыва.
    /// </summary>
    public sealed class WindPusher : MonoBehaviour
    {
        VanController _van;
        /// <summary>
        /// While no van is found, the search repeats at most once per second of unscaled time.
        /// </summary>
        float _nextSearch;

        void FixedUpdate()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Weather == null || gm.Balance == null)
                return;

            if (_van == null && Time.unscaledTime >= _nextSearch)
            {
                _van = FindAnyObjectByType<VanController>();
                _nextSearch = Time.unscaledTime + 1f;
            }
            if (_van == null)
                return;

            var w = gm.Weather;
            var g = gm.Balance.gusts;
            if (!gm.IsGameplayActive)
            {
                // Outside gameplay, grip is restored and no wind force is applied.
                _van.GripMultiplier = 1f;
                return;
            }

            // Болтанка в шторм + крен от порыва.
            var wv = gm.Balance.weather;
            // Scaled by StormMix, so the sway is zero in full calm.
            float sway = (Mathf.PerlinNoise(Time.time * wv.vanSwayHz, 3.3f) - 0.5f) * 2f * wv.vanSwayTorque * w.StormMix;
            // Only the gust component along the van's right axis rolls it; head and tail winds
            // give no roll.
            float gustRoll = -Vector3.Dot(w.GustDirection, _van.transform.right) * wv.vanGustRollTorque * w.GustStrength01 * w.GustPower;
            float rollTorque = sway + gustRoll;
            if (Mathf.Abs(rollTorque) > 0.01f)
                _van.Body.AddTorque(_van.transform.forward * rollTorque, ForceMode.Force);

            if (!w.GustActive)
            {
                _van.GripMultiplier = 1f; // без порыва сцепление ровное
                return;
            }
            // For example, vanGripLoss 0.5 at full gust strength halves the grip.
            _van.GripMultiplier = 1f - g.vanGripLoss * w.GustStrength01;
            _van.AddForce(w.GustDirection * (g.vanForce * w.GustStrength01 * w.GustPower));
        }

        void Update()
        {
            var robot = RobotController.Active;
            if (robot == null)
                return;

            var gm = GameManager.Instance;
            bool wind = gm != null && gm.Weather != null && gm.Balance != null
                        && gm.IsGameplayActive && gm.Weather.GustActive && gm.PlayerMode != PlayerMode.InVan
                        && !robot.Seated;
            // Reset to zero whenever the conditions fail, so the push stops as soon as the gust
            // ends.
            robot.ExternalVelocity = wind
                ? gm.Weather.GustDirection * (gm.Balance.gusts.robotPush * gm.Weather.GustStrength01 * gm.Weather.GustPower)
                : Vector3.zero;
        }
    }
}
