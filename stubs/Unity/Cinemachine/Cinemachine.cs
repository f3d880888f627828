// Stand-in for Cinemachine 3 (Unity.Cinemachine, not the package): cameras with priority and lens; the brain moves its Camera to the live one, blending.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct PrioritySettings
    {
        public bool Enabled;
        public int Value;
        // A disabled priority counts as 0.
        public static implicit operator int(PrioritySettings p) => p.Enabled ? p.Value : 0;
        public static implicit operator PrioritySettings(int value) => new PrioritySettings { Enabled = true, Value = value };
    }

    public struct LensSettings
    {
        /// <summary>
        /// Only the field of view is carried, whereas Cinemachine's lens also holds clip planes and
        /// orthographic size, which the brain here leaves untouched on the Camera.
        /// </summary>
        public float FieldOfView;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f };
    }

    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut, Linear }
        public Styles Style;
        public float Time;
        public CinemachineBlendDefinition(Styles style, float time) { Style = style; Time = time; }
    }

    public class CinemachineCamera : MonoBehaviour
    {
        internal static readonly List<CinemachineCamera> all = new List<CinemachineCamera>();
        static int _seq;
        internal int activated;

        public PrioritySettings Priority;
        public LensSettings Lens = LensSettings.Default;
        /// <summary>
        /// Stored only: nothing here moves the camera toward these targets, whereas Cinemachine's
        /// position and rotation components do, so a camera keeps the pose of its own transform.
        /// </summary>
        public Transform Follow, LookAt;

        void OnEnable() => activated = ++_seq;

        internal override void EngineAttach() { base.EngineAttach(); all.Add(this); }
        internal override void EngineDetach() { all.Remove(this); base.EngineDetach(); }

        // The live camera: highest priority among active, enabled cameras; the most recently enabled wins a tie.
        internal static CinemachineCamera Live()
        {
            CinemachineCamera best = null;
            foreach (var c in all)
            {
                if (c == null || !c.isActiveAndEnabled) continue;
                if (best == null || c.Priority > best.Priority || (c.Priority == best.Priority && c.activated > best.activated)) best = c;
            }
            return best;
        }
    }

    [DefaultExecutionOrder(1000)]
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);

        CinemachineCamera _live, _from;
        Vector3 _fromPos;
        Quaternion _fromRot;
        float _fromFov, _blendTime, _blendElapsed;

        public bool IsBlending => _live != null && _blendElapsed < _blendTime;

        void LateUpdate()
        {
            var cam = GetComponent<Camera>();
            var live = CinemachineCamera.Live();
            if (live == null) { _live = null; return; }
            var t = cam != null ? cam.transform : transform;
            if (live != _live)
            {
                // Blend from the outgoing camera while it lives; from the current pose when interrupting a blend.
                bool blend = _live != null && DefaultBlend.Style != CinemachineBlendDefinition.Styles.Cut && DefaultBlend.Time > 0f;
                _from = IsBlending ? null : _live;
                _fromPos = t.position; _fromRot = t.rotation; _fromFov = cam != null ? cam.fieldOfView : live.Lens.FieldOfView;
                _live = live;
                _blendTime = blend ? DefaultBlend.Time : 0f;
                _blendElapsed = 0f;
            }
            else if (IsBlending) _blendElapsed += Time.deltaTime;

            Vector3 pos = live.transform.position;
            Quaternion rot = live.transform.rotation;
            var lens = live.Lens;
            if (IsBlending)
            {
                if (_from != null && _from.isActiveAndEnabled) { _fromPos = _from.transform.position; _fromRot = _from.transform.rotation; _fromFov = _from.Lens.FieldOfView; }
                float k = Ease(_blendElapsed / _blendTime);
                pos = Vector3.Lerp(_fromPos, pos, k);
                rot = Nlerp(_fromRot, rot, k);
                lens.FieldOfView = Mathf.Lerp(_fromFov, lens.FieldOfView, k);
            }
            t.SetPositionAndRotation(pos, rot);
            if (cam != null) cam.fieldOfView = lens.FieldOfView;
        }

        // Normalised lerp along the shorter arc.
        static Quaternion Nlerp(Quaternion a, Quaternion b, float k)
        {
            float s = Quaternion.Dot(a, b) < 0f ? -1f : 1f;
            return Quaternion.Normalize(new Quaternion(a.x + (s * b.x - a.x) * k, a.y + (s * b.y - a.y) * k, a.z + (s * b.z - a.z) * k, a.w + (s * b.w - a.w) * k));
        }

        float Ease(float k)
        {
            k = Mathf.Clamp01(k);
            return DefaultBlend.Style == CinemachineBlendDefinition.Styles.Linear ? k : k * k * (3f - 2f * k);
        }
    }
}
