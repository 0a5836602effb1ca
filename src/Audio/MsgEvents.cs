/*
 * Holds the message name used to request a sound effect.
 */
namespace Audio {

    public class MsgEvents
    {
        public const string PLAY_SFX = "PLAY_SFX";
    }
}
