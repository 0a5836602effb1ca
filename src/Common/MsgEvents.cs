/*
 * String keys for global messenger events, each equal to its constant name. Senders and listeners
 * must use the same key; PlayerCharacter listens for NEW_RECORD_ACHIEVED with an int.
 */
namespace Common {
	public class MsgEvents
	{
		public const string NEW_RECORD_ACHIEVED = "NEW_RECORD_ACHIEVED";
		
		public const string COIN_COLLECTED = "COIN_COLLECTED";
		
		public const string ZOMBIE_TOKEN_COLLECTED = "ZOMBIE_TOKEN_COLLECTED";
		public const string ZOMBIE_TOKEN_USED = "ZOMBIE_TOKEN_USED";
		
		public const string COINS_INCREMENT = "COINS_INCREMENT";
		
		public const string CHANGE_CHARACTER_MODEL = "CHANGE_CHARACTER_MODEL";
		
		public const string MOVEMENTS_COUNT_CHANGED = "MOVEMENTS_COUNT_CHANGED";
	}
}
