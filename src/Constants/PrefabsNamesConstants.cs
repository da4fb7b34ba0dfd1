/*
 * Holds the prefab names that NetworkObjectSpawner matches against prefab object names: one per
 * team and role, plus the HUD.
 */
namespace Constants
{
    public class PrefabsNamesConstants
    {
        public const string KnightPlayer1 = "KnightPlayer1";
        public const string KnightPlayer2 = "KnightPlayer2";
        
        public const string PriestPlayer1 = "PriestPlayer1";
        public const string PriestPlayer2 = "PriestPlayer2";
        
        
        public const string HUD = "HUD";
    }
}
