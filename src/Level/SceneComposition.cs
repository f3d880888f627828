using LastRide.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LastRide.Level
{
    /// <summary>
    /// The scenes ship empty: when one loads, its contents are built here by its name, once per
    /// load. Objects kept by DontDestroyOnLoad (GameManager and its views) are not rebuilt.
    /// </summary>
    public static class SceneComposition
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            // Removed first, so a second registration in the same domain does not build twice.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            switch (scene.name)
            {
                case SceneNames.MainMenu: MainMenuScene.Build(); break;
                case SceneNames.Game: GameScene.Build(); break;
                case TestTrackScene.SceneName: TestTrackScene.Build(); break;
            }
        }
    }
}
