/*
 * Holds the string keys for UI messages passed through MessengerGlobal; each constant's value is
 * the same as its own name.
 */
using UnityEngine;
using UI;
using Common;
using Oblanix.Entities.Characters;

namespace UI
{
	public class MsgEvents
	{
		public const string UI_SHOW_PANEL = "UI_SHOW_PANEL";
		public const string UI_HIDE_PANEL = "UI_HIDE_PANEL";
		/// <summary>
		/// Broadcast with the number of coins still missing for a purchase.
		/// </summary>
		public const string UI_COINS_NEEDED = "UI_COINS_NEEDED";
		public const string UI_COLLECTION_RECORD_USED = "UI_COLLECTION_RECORD_USED";
		public const string UI_SHOW_RESULT_BROADCASTED = "UI_SHOW_RESULT_BROADCASTED";
		public const string UI_INCREMENT_DISTANCE_VALUE = "UI_INCREMENT_DISTANCE_VALUE";
	}
}
