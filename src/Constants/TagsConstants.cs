/*
 * Holds the Player tag that the flag and base triggers require.
 */
namespace Constants
{
    public class TagsConstants
    {
        public const string PlayerTag = "Player";
    }
}
