/*
 * Owns the game's audio routing. On Awake it looks up five mixer groups, makes sure a listener
 * carries a MasterLimiter, builds a pool of 2D one-shot sources, adds the three director
 * components and restores saved slider volumes. Each bus value written to the mixer is a balance
 * base dB plus the slider in dB plus a duck offset. Update ramps the duck offsets toward the
 * targets set through SetDuck. PlaySfx reuses pooled sources, and CreateLayer hosts procedural
 * layers on a chosen bus.
 */
using LastRide.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace LastRide.Audio
{
    /// <summary>기본 5버스 정의 — 노출 파라미터, 믹서 그룹 경로, 저장 키.</summary>
    public static class AudioBusInfo
    {
        /// <summary>
        /// The three arrays below are indexed by (int)AudioBus, so their order must match BaseDb's
        /// order: Master, Music, SFX, Ambience, Voice.
        /// </summary>
        public const int Count = 5;
        public static readonly string[] VolumeParams = { "MasterVol", "MusicVol", "SFXVol", "AmbienceVol", "VoiceVol" };
        public static readonly string[] GroupPaths = { "Master", "Master/Music", "Master/SFX", "Master/SFX/Ambience", "Master/Voice" };
        public static readonly string[] PrefKeys = { "vol_master", "vol_music", "vol_sfx", "vol_ambience", "vol_voice" };
    }

    /// <summary>
    /// 사운드 매니저: 버스 볼륨·덕킹, 절차 레이어 host, 원샷 풀.
    /// 볼륨은 메인 스레드에서 노출 파라미터로 적용:
    ///   user(PlayerPrefs 슬라이더) + Settings(볼륨, dB) + Duck(dB) → exposed param.
    /// </summary>
    public sealed class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        /// <summary>
        /// Floor and mute level for every bus parameter; ApplyVolume never writes anything lower.
        /// </summary>
        const float MinDb = -80f;

        AudioMixer _mixer;
        readonly AudioMixerGroup[] _groups = new AudioMixerGroup[AudioBusInfo.Count];
        readonly float[] _userVolume = { 1f, 1f, 1f, 1f, 1f };
        readonly float[] _duckDb = new float[AudioBusInfo.Count];
        readonly float[] _duckTarget = new float[AudioBusInfo.Count];

        AudioSource[] _pool;
        int _poolNext;
        GameBalance.AudioSettingsData _cfg;
        MasterLimiter _limiter;

        public MasterLimiter Limiter => _limiter;
        public AudioMixer Mixer => _mixer;
        public bool HasMixer => _mixer != null;

        /// <summary>
        /// Resolved on first use and then cached; if GameManager or its Balance is missing at that
        /// moment, a default settings object is created and kept.
        /// </summary>
        GameBalance.AudioSettingsData Cfg =>
            _cfg ?? (_cfg = GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.audio
                : new GameBalance.AudioSettingsData());

        void Awake()
        {
            // Destroy(this) removes only this component, leaving the duplicate's GameObject alive.
            if (Instance != null) { Destroy(this); return; }
            Instance = this;

            var cfg = GameConfig.Load();
            _mixer = cfg != null ? cfg.mixer : null;
            if (_mixer == null)
            {
                Debug.LogWarning("[AudioManager] Нет GameMixer (GameConfig.mixer) — звук идёт мимо микшера. Запусти «The Last Ride/Setup/Create Audio Mixer».");
            }
            else
            {
                for (int i = 0; i < AudioBusInfo.Count; i++)
                {
                    var found = _mixer.FindMatchingGroups(AudioBusInfo.GroupPaths[i]);
                    // A group whose path is not found stays null, and sources routed to null play
                    // without a mixer group.
                    _groups[i] = found.Length > 0 ? found[0] : null;
                }
            }

            EnsureListener();

            // At least 4 sources, even if the balance asks for fewer.
            int pool = Mathf.Max(4, Cfg.sfxPoolSize);
            _pool = new AudioSource[pool];
            for (int i = 0; i < pool; i++)
            {
                var go = new GameObject("SFX_" + i);
                go.transform.SetParent(transform, false);
                var src = go.AddComponent<AudioSource>();
                src.playOnAwake = false;
                src.spatialBlend = 0f;
                src.outputAudioMixerGroup = _groups[(int)AudioBus.SFX];
                _pool[i] = src;
            }

            // Added after the pool and groups exist, since directors call back into this manager,
            // as MusicDirector.Start does with CreateLayer.
            gameObject.AddComponent<SoundscapeDirector>();
            gameObject.AddComponent<SfxDirector>();
            gameObject.AddComponent<MusicDirector>();

            // 사용자 볼륨은 파라미터 하나에 합쳐 적용.
            for (int i = 0; i < AudioBusInfo.Count; i++)
            {
                _userVolume[i] = PlayerPrefs.GetFloat(AudioBusInfo.PrefKeys[i], 1f);
            }
            // snapDuck copies duck targets straight into the current offsets, so nothing ramps in
            // at startup.
            ApplyAllVolumes(snapDuck: true);
        }

        void Start()
        {
            // Reapplies once every Awake has run, taking any duck targets set in the meantime
            // without a ramp.
            ApplyAllVolumes(snapDuck: true);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// 리스너 오브젝트에 리미터를 붙인다.
        /// 리스너가 없으면 자기 아래에 새로 만든다.
        /// </summary>
        void EnsureListener()
        {
            var existing = FindAnyObjectByType<AudioListener>();
            GameObject target;
            if (existing != null)
            {
                target = existing.gameObject;
            }
            else
            {
                target = new GameObject("AudioListener");
                target.transform.SetParent(transform, false);
                target.AddComponent<AudioListener>();
            }
            // An existing limiter is reused, so repeated calls through RefreshListener do not
            // stack limiters on one listener; its thresholds are reconfigured on each call.
            _limiter = target.GetComponent<MasterLimiter>();
            if (_limiter == null) _limiter = target.AddComponent<MasterLimiter>();
            _limiter.Configure(Cfg.limiterThreshold, Cfg.limiterCeiling);
        }

        /// <summary>리스너가 바뀐 뒤에도 리미터가 따라가도록.</summary>
        public void RefreshListener() => EnsureListener();

        public AudioMixerGroup Group(AudioBus bus) => _groups[(int)bus];

        // ---------------------------------------------------------------- 볼륨·덕킹
        public float GetUserVolume(AudioBus bus) => _userVolume[(int)bus];

        public void SetUserVolume(AudioBus bus, float v01)
        {
            int i = (int)bus;
            // The slider is clamped to 0..1, saved to PlayerPrefs and applied at once, without a
            // ramp.
            _userVolume[i] = Mathf.Clamp01(v01);
            PlayerPrefs.SetFloat(AudioBusInfo.PrefKeys[i], _userVolume[i]);
            ApplyVolume(i);
        }

        /// <summary>
        /// Positive values clamp to 0, so ducking can only lower a bus; Update ramps toward this
        /// target.
        /// </summary>
        public void SetDuck(AudioBus bus, float db) => _duckTarget[(int)bus] = Mathf.Min(0f, db);

        float BaseDb(int bus)
        {
            var c = Cfg;
            switch ((AudioBus)bus)
            {
                case AudioBus.Master: return c.masterDb;
                case AudioBus.Music: return c.musicDb;
                case AudioBus.SFX: return c.sfxDb;
                case AudioBus.Ambience: return c.ambienceDb;
                default: return c.voiceDb;
            }
        }

        /// <summary>노출 파라미터에 쓴다.</summary>
        void ApplyVolume(int i)
        {
            if (_mixer == null) return;
            float u = _userVolume[i];
            float userDb = u <= 0.0001f ? MinDb : ProcAudio.LinearToDb(u);
            // The sum is floored at MinDb, and a slider at or near 0 mutes outright so base or
            // duck cannot bring it back. Example: base -3, slider -6 dB and duck -10 give -19 dB.
            float total = userDb <= MinDb ? MinDb : Mathf.Max(MinDb, BaseDb(i) + userDb + _duckDb[i]);
            _mixer.SetFloat(AudioBusInfo.VolumeParams[i], total);
        }

        void ApplyAllVolumes(bool snapDuck)
        {
            for (int i = 0; i < AudioBusInfo.Count; i++)
            {
                if (snapDuck) _duckDb[i] = _duckTarget[i];
                ApplyVolume(i);
            }
        }

        void Update()
        {
            // 덕킹 램프(내려갈 땐 duckAttack, 올라올 땐 duckRelease).
            for (int i = 0; i < AudioBusInfo.Count; i++)
            {
                float target = _duckTarget[i];
                float cur = _duckDb[i];
                if (Mathf.Approximately(target, cur)) continue;
                float depth = Mathf.Abs(Cfg.duckDb);
                // The rate is the full duck depth divided by the attack or release time, so moving
                // by the whole depth takes that long whatever the target. Example: depth 12 dB and
                // attack 0.1 s ramp at 120 dB/s. Unscaled time keeps ramps running when
                // Time.timeScale is 0.
                float rate = depth / (target < cur ? Cfg.duckAttack : Cfg.duckRelease);
                _duckDb[i] = Mathf.MoveTowards(cur, target, rate * Time.unscaledDeltaTime);
                ApplyVolume(i);
            }
        }

        /// <summary>원샷 — 풀에서 재생 중이 아닌 소스를 쓰고, 없으면 다음 소스를 끊어 쓴다.</summary>
        public AudioSource PlaySfx(AudioClip clip, float volume = 1f, float pitch = 1f, AudioBus bus = AudioBus.SFX)
        {
            if (clip == null || _pool == null) return null;
            AudioSource src = null;
            for (int i = 0; i < _pool.Length; i++)
            {
                // Searches round-robin from _poolNext for an idle source. Example: with 4 sources,
                // _poolNext 2, source 2 busy and source 3 idle, source 3 is used and _poolNext
                // becomes 0.
                var c = _pool[(_poolNext + i) % _pool.Length];
                if (!c.isPlaying) { src = c; _poolNext = (_poolNext + i + 1) % _pool.Length; break; }
            }
            if (src == null)
            {
                // When every source is busy, the one at _poolNext is stopped and reused, and the
                // cursor advances.
                src = _pool[_poolNext];
                _poolNext = (_poolNext + 1) % _pool.Length;
                src.Stop();
            }
            // Set on every call because pooled sources are shared across buses.
            src.outputAudioMixerGroup = _groups[(int)bus];
            src.clip = clip;
            src.volume = Mathf.Clamp01(volume);
            src.pitch = pitch;
            src.Play();
            return src;
        }

        /// <summary>절차 레이어를 만들어 버스 그룹에 연결한다.</summary>
        public T CreateLayer<T>(string name, AudioBus bus = AudioBus.Ambience) where T : ProceduralLayer
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var layer = go.AddComponent<T>();
            // Needs Awake to have run first, since the groups and Cfg come from it; the layer
            // object is parented under this manager.
            layer.Init(_groups[(int)bus], Cfg.layerThreshold);
            return layer;
        }
    }
}
