/*
 * Animates a "Connecting" label while the panel is shown, cycling 0 to 3 trailing dots every half
 * second. OnShowStart keeps the enumerator so OnHideEnd can stop that same loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using valdetix;
using Common;

namespace UI
{
	public class ConnectingUI : UIPanel 
	{
		[SerializeField] private Text _connectingText = null;
		
		private int _dotsCount = 0;
		private IEnumerator _textCoroutine = null;
		
		protected override void OnHideEnd ()
		{
			StopCoroutine(_textCoroutine);
			_textCoroutine = null;
			base.OnHideEnd ();
		}

		protected override void OnShowStart ()
		{
			base.OnShowStart ();
			_textCoroutine = TextCoroutine();
			StartForkCoroutine(_textCoroutine);
		}
				
		private IEnumerator TextCoroutine()
		{
			while (true)
			{
				_connectingText.text = "Connecting";
				
				for (int i = 0; i < _dotsCount; i++)
				{
					_connectingText.text += ".";
				}
				
				// _dotsCount persists across shows, so the cycle resumes where it stopped.
				_dotsCount++;
				if (_dotsCount > 3)
				{
					_dotsCount = 0;
				}
								
				yield return new WaitForSeconds(0.5f);
			}
		}
		
	} // End of class ConnectingUI
}
