/*
 * Clip names to pass where a sound is looked up by name. Some names share one clip: coin and
 * zombie token collecting both use "CoinCollect", and teleport start and end both use "Teleport".
 * STORM_THUNDER_PREFIX holds only the start of a name.
 */
namespace Audio {

    public class SfxClips
    {
        public const string BUTTON_CLICK = "ButtonClick";
        public const string MOVE_STEP = "CharacterMoveStep";
        public const string COIN_COLLECT = "CoinCollect";
        public const string ZOMBIE_TOKEN_COLLECT = "CoinCollect";
        public const string ZOMBIE_TOKEN_USE = "Magic_1";
        public const string ZOMBIE_TOKEN_IMPACT = "Impact_0";
        public const string ZOMBIE_FROM_GROUND = "Lift";
        public const string ZOMBIE_GROUND_NOISE = "Rocket";
        public const string NEW_RECORD_ACHIEVED = "Trumpet_drums";
        public const string NEW_RECORD_COINS_ADDED = "Coins";
        public const string CHARACTER_VOICE_OOU = "CharacterVoice_Oou";
        public const string CHARACTER_DEATH_HIT = "Death_1";
        public const string CHARACTER_DEATH_FALL = "Death_0";
        public const string CHARACTER_TELEPORT_START = "Teleport";
        public const string CHARACTER_TELEPORT_END = "Teleport";
        public const string STORM_THUNDER_PREFIX = "Storm_";
    }
}
