/*
 * Names of the two scenes, kept as shared constants.
 */
namespace LastRide.Core
{
    public static class SceneNames
    {
        public const string MainMenu = "MainMenu";
        public const string Game = "Game";
    }
}
