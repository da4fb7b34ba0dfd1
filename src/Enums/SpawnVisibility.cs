/*
 * Chooses which peers see an object spawned through RequestSpawn.
 */
namespace Enums
{
    public enum SpawnVisibility
    {
        Global, OwnerOnly, HostOnly, LocalOnly
    }
}
