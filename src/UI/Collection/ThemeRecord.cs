/*
 * Collection record that, instead of changing the character model, broadcasts a color theme named
 * by its product ID after the first six characters.
 */
using UnityEngine;
using valdetix;
using Common;

namespace UI.Collection
{
	public class ThemeRecord : Record
	{
		protected override void UseModel(bool justPurchased)
		{
			string theme = _inAppProductID.Substring(6);
			MessengerGlobal<string>.Broadcast("COLORS_MANAGER_MSG_SET_COLOR_THEME", theme);
			MessengerGlobal<string, bool>.Broadcast("UI_COLLECTION_RECORD_USED", _inAppProductID, justPurchased);
		}
		
	} // End of class ThemeRecord
}
