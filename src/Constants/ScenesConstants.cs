/*
 * Holds the scene names given to the netcode scene manager, plus the group name that
 * ScenesEventManager checks when loading completes.
 */
namespace Constants
{
    public class ScenesConstants
    {
        public const string MainMenuScene = "MainMenu";
        public const string GameScene = "Game";
        public const string AlbaScene = "Alba";
        public const string EnvironmentScene = "Environment";
        public const string GameDebugScene = "GameDebug";
        public const string InGameScenesGroup = "InGameScenesGroup";
    }
}
