/*
 * Names the two roles; spawning treats any non-KNIGHT role as priest.
 */
namespace Enums
{
    public enum PlayerRole
    {
        PRIEST,KNIGHT
    }
}
