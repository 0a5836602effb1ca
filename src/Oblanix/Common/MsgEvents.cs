/*
 * Holds two message-name constants: one for the end of a character animation, one for a kill by a
 * killer object.
 */
namespace Oblanix.Common
{
    public class MsgEvents
    {
        public const string CHARACTER_ANIMATION_ON_END = "OBLANIX_CHARACTER_ANIMATION_ON_END";
        public const string CHARACTER_KILLER_BY_KILLER_OBJECT = "CHARACTER_KILLER_BY_KILLER_OBJECT";

        public MsgEvents()
        {
        }
    }
}
