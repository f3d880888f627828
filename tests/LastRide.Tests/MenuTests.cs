/*
 * Boots the whole game through GameHarness over a fresh temp data directory and checks the main
 * menu as a player meets it. The tests cover start-up without logged errors or warnings, the intro
 * splash with its skip hint and music ducking, New Game with the difficulty list and the restart
 * confirmation over a save, Quit, and the settings screen changing prefs and mixer levels. Boot
 * can first write a save into that directory, so the game finds it on start-up. Mixer levels are
 * read back in decibels through Db and compared against levels taken before a change.
 */
using System;
using System.IO;
using System.Linq;
using LastRide.Audio;
using LastRide.Core;
using LastRide.Save;
using LastRide.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace LastRide.Tests
{
    /// <summary>Jobs 1-4 and Quit through the game's own start-up, driven as the Player drives it.</summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory. Dispose
        /// deletes it and ignores IO errors from files that are still held open.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "lr_menu_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // Writes save.json into the data dir the way the game does, then boots over it.
        GameHarness Boot(SaveData save = null, bool skipIntro = true)
        {
            Directory.CreateDirectory(_dir);
            if (save != null)
            {
                // The override is set only for this one write and cleared right after, so it does
                // not stay pointed at this file for the rest of the test.
                SaveSystem.PathOverride = Path.Combine(_dir, SaveSystem.FileName);
                Assert.True(SaveSystem.Save(save));
                SaveSystem.PathOverride = null;
            }
            return GameHarness.Boot(skipIntro: skipIntro, dataDir: _dir);
        }

        /// <summary>
        /// Reads an exposed mixer parameter in decibels. GetFloat returns false for a name the
        /// mixer does not expose, and the assert then fails the test.
        /// </summary>
        static float Db(string param)
        {
            Assert.True(AudioManager.Instance.Mixer.GetFloat(param, out float v));
            return v;
        }

        /// <summary>
        /// Enough for the menu to offer "Продолжить" with an "Акт 2 · Обычная" note.
        /// </summary>
        static SaveData ValidSave() => new SaveData { checkpointId = "CP_Test", difficultyId = "normal", act = ActId.Act2 };

        [Fact]
        public void Job1_BootBuildsManagerAndMenuWithoutErrors()
        {
            // Console output is captured for the whole boot so it can be searched for error and
            // warning tags. The finally restores it even when an assert fails.
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            try
            {
                // The harness is disposed at the end of the try block, before the log is searched,
                // so anything logged during shutdown also counts.
                using var h = Boot();
                var gm = GameManager.Instance;
                Assert.Equal("[GameManager]", gm.name);
                Assert.True(gm.Spark != null && gm.Warmth != null && gm.Weather != null && gm.Acts != null && gm.AudioLogs != null
                            && gm.Tutorial != null && gm.Checkpoints != null && gm.Flow != null && gm.Fader != null && gm.Config != null);
                Assert.NotNull(AudioManager.Instance);
                Assert.NotNull(gm.GetComponent<SettingsView>());
                Assert.Equal(GameState.MainMenu, gm.State);
                Assert.NotNull(Camera.main.GetComponent<MenuCameraFlyover>());
                Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<MenuEmber>().GetComponentInChildren<Light>());
                Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<MainMenuView>());
                // Skip(2) drops the title and subtitle. No Continue button is expected because
                // this boot wrote no save.
                Assert.Equal(new[] { "Новая игра", "Настройки", "Выход" }, h.Screen().Skip(2)); // title, subtitle, buttons
            }
            finally { Console.SetOut(stdout); }
            Assert.DoesNotContain("[Error]", log.ToString());
            Assert.DoesNotContain("[Warning]", log.ToString());
        }

        /// <summary>
        /// Runs once skipping the intro with Enter and once with a left mouse click.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job2_IntroPlaysDucksShowsHintAndSkips(bool byClick)
        {
            using var h = Boot(skipIntro: false);
            // These levels are taken before the intro starts and serve as the baseline. Music and
            // ambience must drop by more than 40 dB while it plays and come back to two decimals
            // afterwards, while SFX stays the same throughout.
            float music = Db("MusicVol"), ambience = Db("AmbienceVol"), sfx = Db("SFXVol");
            while (!IntroSplash.Played) h.Frame();
            h.Seconds(0.7f); // the 0.5 s fade-in, then the clip runs
            h.Press(Key.Space); // inside the 0.5 s guard: ignored
            h.Seconds(0.2f);
            Assert.DoesNotContain("Esc — пропустить", h.Screen());
            // About a second after the ignored press, the skip hint must be showing.
            h.Seconds(0.8f);
            Assert.Contains("Esc — пропустить", h.Screen());
            Assert.True(Db("MusicVol") < music - 40f && Db("AmbienceVol") < ambience - 40f);
            Assert.Equal(sfx, Db("SFXVol"));

            // A click is a button press and release on separate frames, the same way Press works
            // for keys.
            if (byClick) { InputHost.SetMouseButton(0, true); h.Frame(); InputHost.SetMouseButton(0, false); h.Frame(); }
            else h.Press(Key.Enter);
            h.Seconds(0.6f);
            // 0.6 s after the skip, the intro canvas can no longer be found under the manager at
            // all.
            Assert.Null(GameManager.Instance.transform.Find("IntroCanvas"));
            Assert.DoesNotContain("Esc — пропустить", h.Screen());
            // Seven seconds gives the ducked buses time to return to their starting levels.
            h.Seconds(7f);
            Assert.Equal(music, Db("MusicVol"), 2);
            Assert.Equal(ambience, Db("AmbienceVol"), 2);
            Assert.Contains("Новая игра", h.Screen());
        }

        [Fact]
        public void Job3_NewGameOffersDifficultiesAndStartsGameLoad()
        {
            using var h = Boot();
            // With no save there is no Continue button, so Click reports no match.
            Assert.False(h.Click("Продолжить"));
            Assert.True(h.Click("Новая игра"));
            // Lines ending in a full stop are left out, so only the heading, the three
            // difficulties and Back are compared, in order.
            Assert.Equal(new[] { "Сложность", "Лёгкая", "Обычная", "Суровая", "Назад" },
                h.Screen().SkipWhile(s => s != "Сложность").Where(s => !s.EndsWith(".")));
            h.Press(Key.Escape);
            Assert.DoesNotContain("Сложность", h.Screen());
            h.Click("Новая игра");
            Assert.True(h.Click("Обычная"));
            // Choosing a difficulty writes its id to PlayerPrefs at once and starts the scene
            // flow, which is still busy on that frame. Four seconds later the Game scene is active
            // and GameManager holds the same difficulty.
            Assert.Equal("normal", PlayerPrefs.GetString(MainMenuView.DifficultyPrefKey));
            Assert.True(GameManager.Instance.Flow.Busy);
            h.Seconds(4f);
            Assert.Equal(SceneNames.Game, SceneManager.GetActiveScene().name);
            Assert.Equal("normal", GameManager.Instance.Difficulty.id);
        }

        [Fact]
        public void Job3_ContinueNoteAndConfirmOverSave()
        {
            using var h = Boot(ValidSave());
            Assert.Contains("Продолжить", h.Screen());
            Assert.Contains("Акт 2 · Обычная", h.Screen());
            h.Click("Новая игра");
            // With a save present, New Game asks for confirmation before the difficulty list
            // appears.
            Assert.Contains(h.Screen(), s => s.StartsWith("Начать заново?"));
            Assert.DoesNotContain("Сложность", h.Screen());
            // Both "Нет" and Esc close the question without opening the difficulties. Only "Да,
            // заново" goes on to them.
            h.Click("Нет");
            Assert.DoesNotContain(h.Screen(), s => s.StartsWith("Начать заново?"));
            h.Click("Новая игра");
            h.Press(Key.Escape);
            Assert.DoesNotContain(h.Screen(), s => s.StartsWith("Начать заново?"));
            h.Click("Новая игра");
            Assert.True(h.Click("Да, заново"));
            Assert.DoesNotContain(h.Screen(), s => s.StartsWith("Начать заново?"));
            Assert.Contains("Сложность", h.Screen());
            Assert.True(SaveSystem.Exists); // dropped only when the new game starts
        }

        [Fact]
        public void Job3_QuitEndsTheProgram()
        {
            using var h = Boot();
            Assert.True(h.Click("Выход"));
            // Quit shows up as a request flag on the engine host, which the test reads after the
            // click.
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void Job4_SettingsControlsChangePrefsAndMixerBackSaves()
        {
            using var h = Boot();
            float master = Db("MasterVol"), voice = Db("VoiceVol");
            h.Click("Настройки");
            Assert.Contains("Общая громкость", h.Screen());
            Assert.Contains("Ultra", h.Screen());
            // Focus starts on the master slider; Down walks the rows, Left/Right change them.
            h.Press(Key.LeftArrow);
            Key[] keys = { Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.LeftArrow, Key.LeftArrow };
            foreach (Key k in keys) h.Press(k);
            // Each of the next seven rows gets one Right step. The asserts below pin the state
            // that each row ends in.
            for (int row = 0; row < 7; row++) { h.Press(Key.DownArrow); h.Press(Key.RightArrow); }
            Assert.Equal(0.9f, PlayerPrefs.GetFloat("vol_master"), 3);
            Assert.Equal(0.8f, PlayerPrefs.GetFloat("vol_voice"), 3);
            // The mixer moves by 20·log10 of the slider value. For example, 0.9 gives about −0.92
            // dB and 0.8 about −1.94 dB relative to the levels read before.
            Assert.Equal(master + 20f * Mathf.Log10(0.9f), Db("MasterVol"), 2);
            Assert.Equal(voice + 20f * Mathf.Log10(0.8f), Db("VoiceVol"), 2);
            Assert.Equal(0, QualitySettings.GetQualityLevel()); // Ultra wraps to Very Low
            Assert.Equal((0, 1024, 768), (PlayerPrefs.GetInt(GameSettings.KeyQuality), Screen.width, Screen.height));
            Assert.False(GameSettings.Fullscreen);
            Assert.Equal(1.3f, GameSettings.MouseSensitivity, 3);
            Assert.True(GameSettings.InvertY && GameSettings.DeveloperMode && !SubtitleView.Enabled);
            Assert.Contains("90%", h.Screen());
            Assert.Contains("×1.3", h.Screen());

            string prefs = Path.Combine(_dir, "PlayerPrefs.json");
            Assert.False(File.Exists(prefs)); // written on close only
            Assert.True(h.Click("Назад"));
            Assert.DoesNotContain("Общая громкость", h.Screen());
            // Clicking Back is what writes the prefs file, including the developer-mode key.
            Assert.Contains("opt_dev_mode", File.ReadAllText(prefs));
        }

        [Fact]
        public void Job4_EscClosesSettingsSavesAndGivesTheMenuBack()
        {
            using var h = Boot();
            h.Click("Настройки");
            Assert.False(h.Click("Новая игра")); // modal: the menu behind is disabled
            // Ten Left presses are enough to bring master down to 0%.
            for (int i = 0; i < 10; i++) h.Press(Key.LeftArrow);
            Assert.Equal(-80f, Db("MasterVol")); // 0% is the mixer's floor
            h.Press(Key.Escape);
            Assert.DoesNotContain("Общая громкость", h.Screen());
            // Esc saves the prefs the same way Back does.
            Assert.Contains("vol_master", File.ReadAllText(Path.Combine(_dir, "PlayerPrefs.json")));
            Assert.True(h.Click("Новая игра"));
            // Once settings are closed, the menu takes clicks again.
            Assert.Contains("Сложность", h.Screen());
        }
    }
}
