// Stand-in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup (not the engine): groups by path and exposed dB parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [Serializable]
        public class GroupData { public string path; public string volumeParameter; }

        public GroupData[] groups = new GroupData[0];

        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        AudioMixerGroup[] _built;

        internal AudioMixerGroup[] Groups()
        {
            if (_built != null && _built.Length == (groups?.Length ?? 0)) return _built;
            var list = new AudioMixerGroup[groups?.Length ?? 0];
            for (int i = 0; i < list.Length; i++)
            {
                string p = groups[i].path ?? "";
                list[i] = new AudioMixerGroup { name = p.Substring(p.LastIndexOf('/') + 1), audioMixer = this, path = p, volumeParameter = groups[i].volumeParameter };
            }
            foreach (var g in list)
            {
                int cut = g.path.LastIndexOf('/');
                if (cut > 0) g.parent = Array.Find(list, o => o.path == g.path.Substring(0, cut));
            }
            return _built = list;
        }

        /// <summary>
        /// Only group volume parameters count as exposed here, whereas Unity can also expose pitch
        /// and effect parameters.
        /// </summary>
        bool IsExposed(string name) => Array.Exists(Groups(), g => g.volumeParameter == name);

        // Groups whose path is subPath or lies below it, the exact match first.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var all = Groups();
            var found = new List<AudioMixerGroup>();
            foreach (var g in all) if (g.path == subPath) found.Add(g);
            foreach (var g in all) if (g.path.StartsWith(subPath + "/", StringComparison.Ordinal)) found.Add(g);
            return found.ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            if (!IsExposed(name)) return false;
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (!IsExposed(name)) return false;
            // An exposed parameter that was never set reads 0 here, not the value from the mixer's
            // snapshot as in Unity.
            _values.TryGetValue(name, out value);
            return true;
        }

        internal float Gain(AudioMixerGroup g)
        {
            float gain = 1f;
            for (; g != null; g = g.parent)
            {
                if (g.volumeParameter == null || !_values.TryGetValue(g.volumeParameter, out float db)) continue;
                if (db <= -80f) return 0f;
                gain *= Mathf.Pow(10f, db / 20f);
            }
            return gain;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        internal string path, volumeParameter;
        internal AudioMixerGroup parent;
    }
}
