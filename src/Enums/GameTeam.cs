/*
 * Names the two teams; SpawnPlayer maps A to the Player1 prefabs.
 */
namespace Enums
{
    public enum GameTeam
    {
        A,B
    }
}
