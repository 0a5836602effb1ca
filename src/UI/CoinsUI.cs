/*
 * Keeps the player's coin total in PlayerPrefs and mirrors it on a CoinsCounter. It updates on
 * coin pickup and increment messages and plays panel animator triggers.
 */
using UnityEngine;
using valdetix;
using UnityEngine.UI;
using Oblanix.Playground.Cubes;

namespace UI
{
	public class CoinsUI : UIPanel 
	{	
		[SerializeField]
		private Text _coinsText;
		[SerializeField]
		private CoinsCounter _counter;
		private int _coinsCount = 0;

		protected override void RegisterMessages()
		{
			base.RegisterMessages();
			MessengerGlobal<Coin>.AddListener("COIN_COLLECTED", CoinCollected);
			MessengerGlobal<int, string>.AddListener("COINS_INCREMENT", CoinsIncrement);
			MessengerGlobal<int>.AddListener("UI_COINS_NEEDED", CoinsNeeded);
		}
		
		protected override void UnregisterMessages()
		{
			base.UnregisterMessages();
			MessengerGlobal<Coin>.RemoveListener("COIN_COLLECTED", CoinCollected);
			MessengerGlobal<int, string>.RemoveListener("COINS_INCREMENT", CoinsIncrement);
			MessengerGlobal<int>.RemoveListener("UI_COINS_NEEDED", CoinsNeeded);
		}
				
		private void Start()
		{
			// On first run it stores 0, then loads the total and shows it without counting.
			if (!PlayerPrefs.HasKey("APPSTOREKIT_PLAYERPREFS_COINS")) 
			{
				PlayerPrefs.SetInt("APPSTOREKIT_PLAYERPREFS_COINS", 0);
				PlayerPrefs.Save();
			}
			
			_coinsCount = PlayerPrefs.GetInt("APPSTOREKIT_PLAYERPREFS_COINS");
			_counter.SetValue(_coinsCount, true, true);
		}

		private void CoinsNeeded(int neededValue)
		{
			PanelAnimator.SetTrigger("CoinsNeeded");
		}
		
		private void CoinsIncrement(int value, string animationName)
		{
			// Spending fires CoinsUsed. Gains fire the trigger named by animationName unless that
			// name is empty.
			if (value < 0)
			{
				PanelAnimator.SetTrigger("CoinsUsed");
			}
			else if (animationName != string.Empty)
			{
				PanelAnimator.SetTrigger(animationName);
			}

			_coinsCount += value;
			
			// The total never goes below zero: 3 coins and an increment of -5 leave 0.
			if (_coinsCount < 0)
			{
				_coinsCount = 0;
			}
			
			PlayerPrefs.SetInt("APPSTOREKIT_PLAYERPREFS_COINS", _coinsCount);
			// Passing false lets the counter count up or down, except at 1000 or more, where it
			// jumps.
			_counter.SetValue(_coinsCount, false, true);
		}
		
		private void CoinCollected(Coin coin)
		{	
			_coinsCount++;
			
			PlayerPrefs.SetInt("APPSTOREKIT_PLAYERPREFS_COINS", _coinsCount);
			// Single pickups update the text at once rather than counting.
			_counter.SetValue(_coinsCount, true, true);
			PanelAnimator.SetTrigger("CoinCollected");
		}
	}
}
