using LastRide.Core;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Состояние актов: какой акт сейчас и сколько секунд длился каждый акт.
    /// Текущий акт следует за <see cref="ActChanged"/>; переход вперёд — через
    /// <see cref="StartAct"/>, который передаёт акт и погоде.
    /// </summary>
    public sealed class ActController
    {
        private readonly GameManager _gm;
        /// <summary>
        /// Act values 1..3 map to slots 0..2. Other values are clamped into the first or last slot.
        /// </summary>
        private readonly float[] _seconds = new float[3];

        public ActController(GameManager gm)
        {
            _gm = gm;
            Current = gm.Weather != null ? gm.Weather.Act : ActId.Act1;
            // Current also follows ActChanged raised elsewhere, which can move it backwards
            // without touching the weather.
            EventBus<ActChanged>.Subscribe(e => Current = e.Current);
        }

        public LastRide.Core.ActId Current
        {
            get;
            private set;
        }

        /// <summary>Секунды текущего акта.</summary>
        public float CurrentSeconds => _seconds[Index(Current)];

        private static int Index(ActId act) => Mathf.Clamp((int)act - 1, 0, 2);

        /// <summary>Сумма по трём актам.</summary>
        public float TotalSeconds => _seconds[0] + _seconds[1] + _seconds[2];

        public float GetSeconds(ActId act) => _seconds[Index(act)];

        /// <summary>Переход к более позднему акту. С force — к любому.</summary>
        public bool StartAct(ActId act, bool instant = false, bool force = false)
        {
            // Acts are ordered by enum value. Asking for the current act again returns false and
            // leaves the weather as it is.
            if (!force && act <= Current)
            {
                return false;
            }
            Current = act;
            if (_gm.Weather != null)
            {
                _gm.Weather.SetAct(act, instant);
            }
            return true;
        }

        /// <summary>Восстановление акта и его секунд, например после перезапуска.</summary>
        public void Restore(ActId act, float act1Seconds = 0f, float act2Seconds = 0f, float act3Seconds = 0f)
        {
            // The seconds are written before the act switch, and force allows moving to an earlier
            // act.
            _seconds[0] = act1Seconds;
            _seconds[1] = act2Seconds;
            _seconds[2] = act3Seconds;
            StartAct(act, instant: true, force: true);
        }

        public void Tick(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            _seconds[Index(Current)] += dt;
        }

        public override string ToString()
        {
            return $"{Current} {Format(CurrentSeconds)} (всего {Format(TotalSeconds)}; А1 {Format(_seconds[0])} А2 {Format(_seconds[1])} А3 {Format(_seconds[2])})";
        }

        /// <summary>
        /// Seconds are truncated. For example, 125.7 s shows as "2:05".
        /// </summary>
        private static string Format(float s) => $"{(int)(s / 60f)}:{(int)(s % 60f):00}";
    }
}
