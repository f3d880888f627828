/*
 * Provides palette colors by key from a ScriptableObject that is loaded from Resources once and
 * then cached. When there is no asset, or the asset has no entry for a key, the built-in defaults
 * are used, so lookups always return a color.
 */
using System;
using UnityEngine;

namespace LastRide.ProcGen
{
    /// <summary>
    /// Палитра: «сильно приглушённая снежно-ледяная».
    /// Персистится ScriptableObject по пути <c>Resources/Palette</c>, чтобы перекладку можно было
    /// сделать без перекомпиляции — а отсутствие ассета не роняет сборку (встроенные дефолты).
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Palette", fileName = "Palette")]
    public sealed class PaletteAsset : ScriptableObject
    {
        /// <summary>
        /// Entry is serializable so the key-color pairs show up in the inspector as an editable
        /// array.
        /// </summary>
        [Serializable] public struct Entry { public PaletteColor key; public Color color; }

        public const string ResourcePath = "Palette";

        /// <summary>
        /// A new asset starts with one entry for every enum key, filled with its default color.
        /// </summary>
        public Entry[] colors = Defaults();

        static PaletteAsset _cached;

        public static PaletteAsset Load()
        {
            // If no asset exists, Resources.Load returns null and the load is tried again on every
            // call.
            if (_cached == null) _cached = Resources.Load<PaletteAsset>(ResourcePath);
            return _cached;
        }

        /// <summary>Цвет по ключу; если ключ не найден, fallback на встроенное значение <see cref="DefaultColor"/>.</summary>
        public Color this[PaletteColor key]
        {
            get
            {
                // A linear scan returns the first match, so when a key appears twice the earlier
                // entry wins.
                if (colors != null)
                    for (int i = 0; i < colors.Length; i++)
                        if (colors[i].key == key) return colors[i].color;
                return DefaultColor(key);
            }
        }

        public static Color Get(PaletteColor key)
        {
            var asset = Load();
            return asset != null ? asset[key] : DefaultColor(key);
        }

        /// <summary>Все дефолты в порядке перечисления <see cref="PaletteColor"/>.</summary>
        public static Entry[] Defaults()
        {
            // Enum.GetValues returns keys ordered by their underlying value.
            var keys = (PaletteColor[])Enum.GetValues(typeof(PaletteColor));
            var arr = new Entry[keys.Length];
            for (int i = 0; i < keys.Length; i++) arr[i] = new Entry { key = keys[i], color = DefaultColor(keys[i]) };
            return arr;
        }

        /// <summary>Встроенные цвета; неизвестный ключ — пурпурный, чтобы сразу бросался в глаза.</summary>
        public static Color DefaultColor(PaletteColor key) => key switch
        {
            PaletteColor.Snow        => Hex(0xEEF3FA),
            PaletteColor.SnowShadow  => Hex(0xB9C6DC),
            PaletteColor.Ice         => Hex(0x9FC3D9),
            PaletteColor.RockLight   => Hex(0x7D7F8A),
            PaletteColor.RockDark    => Hex(0x4A4C57),
            PaletteColor.WoodLight   => Hex(0x9A6B45),
            PaletteColor.WoodDark    => Hex(0x5C3D2A),
            PaletteColor.Rust        => Hex(0xA4532E),
            PaletteColor.MetalDark   => Hex(0x3A3F47),
            PaletteColor.RobotBody   => Hex(0xC9A45C),
            PaletteColor.Pine        => Hex(0x2F4F43),
            PaletteColor.Fabric      => Hex(0xB23A3A),
            PaletteColor.WarmGlow    => Hex(0xFFB35C),
            PaletteColor.Concrete    => Hex(0x8E9196),
            PaletteColor.BeaconLight => Hex(0xFFF1C9),
            _ => Color.magenta,
        };

        /// <summary>
        /// Each 8-bit channel is divided by 255; for example, 0x336699 gives R 0.2, G 0.4, B 0.6,
        /// with alpha always 1.
        /// </summary>
        static Color Hex(int rgb) =>
            new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);
    }
}
