/*
 * Once enabled, waits one second, then asks for the RESULT panel and broadcasts
 * UI_SHOW_RESULT_BROADCASTED with -1.
 */
using UnityEngine;
using valdetix;
using System.Collections;

namespace UI
{
	public class GameOverUI : UIPanel
	{
		#region MonoBehaviour methods
		
		protected override void OnEnable() {
			base.OnEnable();
			
			StartForkCoroutine(ClosePanelCoroutine());
		}

		private IEnumerator ClosePanelCoroutine()
		{
			yield return new WaitForSeconds(1f);

			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.RESULT, true, UIPanel.PanelType.UNDEFINED);
			MessengerGlobal<int>.Broadcast("UI_SHOW_RESULT_BROADCASTED", -1);
		}
		
		#endregion
		
	} // End of class GameOverUI
}
