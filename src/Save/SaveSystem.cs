using System.IO;
using UnityEngine;

namespace LastRide.Save
{
    /// <summary>
    /// Чтение/запись единственного слота в
    /// <c>persistentDataPath/save.json</c>. На вебе <c>persistentDataPath</c> смонтирован в IndexedDB,
    /// так что это реальный персист в браузере, переживающий перезапуск.
    /// </summary>
    public static class SaveSystem
    {
        public const string FileName = "save.json";

        /// <summary>Переопределяемый путь (тесты/инструменты); по умолчанию — слот игрока.</summary>
        public static string PathOverride { get; set; }

        /// <summary>
        /// When PathOverride is set it replaces the whole path, and FileName is not used.
        /// </summary>
        public static string FilePath => PathOverride ?? Path.Combine(Application.persistentDataPath, FileName);

        /// <summary>Есть прогресс и финал ещё не пройден — только тогда «Продолжить» имеет смысл.</summary>
        public static bool HasContinue => TryLoad(out var d) && !d.completed;

        public static bool Exists => File.Exists(FilePath);

        /// <summary>Сохранить на диск: сначала во временный файл, потом атомарно заменить. Не бросает. false — не вышло.</summary>
        public static bool Save(SaveData data)
        {
            if (data == null) return false;
            var path = FilePath;
            // The temp file sits beside the target, so Replace or Move stays on the same volume.
            var tmp = path + ".tmp";
            try
            {
                // GetDirectoryName returns null for a root path, and "." falls back to the working
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(path) ?? ".");
                File.WriteAllText(tmp, JsonUtility.ToJson(data, true));
                // File.Replace needs an existing destination, so the first save moves the file
                // instead. The null argument keeps no backup copy.
                if (File.Exists(path)) File.Replace(tmp, path, null);
                else File.Move(tmp, path);
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[Save] Не удалось записать {path}: {ex.Message}");
                // A failed cleanup is swallowed so that Save still returns false instead of
                // throwing.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                return false;
            }
        }

        /// <summary>Прочитать сохранение. false — файла нет, его не разобрать или версия не та.</summary>
        public static bool TryLoad(out SaveData data)
        {
            data = null;
            var path = FilePath;
            if (!File.Exists(path)) return false;
            try
            {
                data = JsonUtility.FromJson<SaveData>(File.ReadAllText(path));
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[Save] Сохранение {path} не читается: {ex.Message}");
                data = null;
                return false;
            }
            // An empty checkpointId counts as no save, the same as a missing file.
            if (data == null || data.version != SaveData.CurrentVersion || string.IsNullOrEmpty(data.checkpointId))
            {
                Debug.LogWarning($"[Save] Сохранение {path} пустое или неподходящей версии — игнорируем.");
                data = null;
                return false;
            }
            return true;
        }

        /// <summary>Стереть прогресс — «Новая игра».</summary>
        public static void Delete()
        {
            try
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[Save] Не удалось удалить сохранение: {ex.Message}");
            }
        }
    }
}
