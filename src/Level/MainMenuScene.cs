using LastRide.UI;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// What the MainMenu scene held: the flyover camera, the ember it circles and the menu view
    /// (which builds its own canvas and runs the intro).
    /// </summary>
    public static class MainMenuScene
    {
        public static void Build()
        {
            ActorFactory.BuildSun();

            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            MenuCameraFlyover flyover = camera.AddComponent<MenuCameraFlyover>();

            // The light is in place before MenuEmber's Awake looks for it.
            var ember = new GameObject("MenuEmber");
            ember.SetActive(false);
            ember.transform.position = flyover.target - new Vector3(0f, 0.5f, 0f);
            var light = new GameObject("EmberLight").AddComponent<Light>();
            light.transform.SetParent(ember.transform, false);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.25f);
            light.range = 10f;
            ember.AddComponent<MenuEmber>();
            ember.SetActive(true);

            new GameObject("MainMenu").AddComponent<MainMenuView>();
        }
    }
}
