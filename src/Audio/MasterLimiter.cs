/*
 * Soft-limits the final mix on the listener's object. Unity passes interleaved samples to
 * OnAudioFilterRead, where any sample above the threshold is bent toward the ceiling and peak
 * statistics are kept.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 마스터 리미터 — 리스너 오브젝트에 붙어 최종 출력에서 기준선을 넘는 샘플을
    /// 상한 쪽으로 부드럽게 누른다.
    /// </summary>
    public sealed class MasterLimiter : MonoBehaviour
    {
        volatile float _threshold = 0.7f; // ≈ -3dBFS
        volatile float _ceiling = 0.95f;  // ≈ -0.45dBFS

        float _peak;
        float _maxPeak;
        long _clipped;

        public float LastPeak => _peak;
        public float MaxPeak => _maxPeak;
        public long LimitedSamples => _clipped;

        public void Configure(float threshold, float ceiling)
        {
            _ceiling = Mathf.Clamp(ceiling, 0.1f, 1f);
            // The ceiling is clamped first, then the threshold to at least 0.01 below it, so the
            // span used as a divisor stays positive.
            _threshold = Mathf.Clamp(threshold, 0.1f, _ceiling - 0.01f);
        }

        /// <summary>최대 피크와 제한된 샘플 수를 초기화한다.</summary>
        public void ResetStats()
        {
            _maxPeak = 0f;
            _clipped = 0;
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            float thr = _threshold;
            float cei = _ceiling;
            float peak = 0f;
            float span = cei - thr;
            for (int i = 0; i < data.Length; i++)
            {
                float v = data[i];
                float a = v < 0f ? -v : v;
                if (a > thr)
                {
                    // 기준선 위로 부드럽게 휜다
                    float o = thr + span * ProcAudio.SoftClip((a - thr) / span * 1.5f);
                    data[i] = v < 0f ? -o : o;
                    a = o;
                    _clipped++;
                }
                if (a > peak) peak = a;
            }
            // Peaks are measured after limiting; the maximum and the count reset only through
            // ResetStats.
            _peak = peak;
            if (peak > _maxPeak) _maxPeak = peak;
        }
    }
}
