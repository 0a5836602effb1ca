/*
 * In-game HUD that counts moves as the score, tracks the best score and flies collected zombie
 * tokens from the world to their UI slot. Each time a living character begins idling, one move is
 * added through IncrementMovesCount. That method updates the counter and GameSingleton's
 * ActualScore, and pushes a new record score once the best is passed. The pause, collection and
 * colors buttons hide this panel and show their target with INGAME as owner. Listeners are added
 * and removed in paired overrides, so both lists must change together.
 */
using UnityEngine;
using UnityEngine.UI;
using valdetix;
using System.Collections;
using Common;
using Oblanix.Playground.Cubes;
using Oblanix.Entities.Characters;
using Social.FB;

namespace UI
{
	public class IngameUI : UIPanel
	{
		/// <summary>
		/// Broadcast after a token is used, carrying the world position that matches the token UI
		/// slot.
		/// </summary>
		public const string MSG_ZOMBIE_TOKEN_UI_POSITION = "UI.IngameUI.MSG_ZOMBIE_TOKEN_UI_POSITION";
		
		[SerializeField] private Text _movesCountText = null;
		[SerializeField] private CoinsCounter _movesCountCounter = null;
		[SerializeField] private Text _bestMovesCountText = null;
		
		[SerializeField] private Button _collectionBtn = null;
		[SerializeField] private Button _colorsBtn = null;
		[SerializeField] private Camera _uiCamera = null;
		
		[SerializeField] private GameObject _zombieTokenPanelObj = null;
		/// <summary>
		/// These two fields describe the one token currently flying to the UI; a new collection or
		/// a use replaces or clears them.
		/// </summary>
		private GameObject _zombieTokenUIMovable = null;
		private IEnumerator _zombieTokenMovementCoroutine = null;
		
		private int _movesCountValue = 0;
		private int _bestMovesCountValue = 0;
		
		/// <summary>
		/// Limits the new-record broadcast and animation to once per panel instance.
		/// </summary>
		private bool _newRecordMsgSent = false;
		
		private PlayerCharacter _playerCharacter = null;
		
		public void ProcessPauseButton()
		{
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.INGAME, true);
			// Type is passed as owner so the pause panel can return here.
			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.PAUSE, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessCollectionButton()
		{
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.INGAME, true);
			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.COLLECTION, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}

		public void ProcessColorsButton()
		{
			MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.INGAME, true);
			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.COLORS, true, Type);
			Audio.SfxCtrl.Play("ButtonClick");
		}
		
		protected override void RegisterMessages()
		{
			base.RegisterMessages();
			
			MessengerGlobal<Character>.AddListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<int, bool, bool>.AddListener("UI_INCREMENT_DISTANCE_VALUE", IncrementMovesCount);
			MessengerGlobal<bool>.AddListener("ON_APPLICATION_PAUSED", OnApplicationPaused);
			MessengerGlobal<ZombieToken, Vector3>.AddListener("ZOMBIE_TOKEN_COLLECTED", ZombieTokenCollected);
			MessengerGlobal<int>.AddListener("ZOMBIE_TOKEN_USED", ZombieTokenUsed);
			MessengerGlobal<int>.AddListener("Social.FB.GameFacebook.MSG_SCORE_SYNCED_FROM_FB", BestScoreSyncedFromFacebook);
		}
		
		protected override void UnregisterMessages()
		{
			base.UnregisterMessages();
			
			MessengerGlobal<Character>.RemoveListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<bool>.RemoveListener("ON_APPLICATION_PAUSED", OnApplicationPaused);
			MessengerGlobal<int, bool, bool>.RemoveListener("UI_INCREMENT_DISTANCE_VALUE", IncrementMovesCount);
			MessengerGlobal<ZombieToken, Vector3>.RemoveListener("ZOMBIE_TOKEN_COLLECTED", ZombieTokenCollected);
			MessengerGlobal<int>.RemoveListener("ZOMBIE_TOKEN_USED", ZombieTokenUsed);
			MessengerGlobal<int>.RemoveListener("Social.FB.GameFacebook.MSG_SCORE_SYNCED_FROM_FB", BestScoreSyncedFromFacebook);
		}

		protected override void OnHideStart()
		{
			base.OnHideStart();
			// The last argument is true from 1000 moves, the same threshold IncrementMovesCount
			// uses.
			_movesCountCounter.SetValue(GameSingleton.Instance.ActualScore, true, _movesCountValue >= 1000);
		}
		
		protected override void ProcessAndroidBackButton()
		{
			Application.Quit();
		}
		
		private void Start()
		{
			// On first run the best score starts at 0 and a Facebook sync is requested; the result
			// arrives through BestScoreSyncedFromFacebook.
			if (!PlayerPrefs.HasKey("BEST_SCORE"))
			{
				PlayerPrefs.SetInt("BEST_SCORE", 0);
				_bestMovesCountValue = 0;
				
				GameFacebook.Get().SyncScoreFromFB();
			}
			else
			{
				_bestMovesCountValue = PlayerPrefs.GetInt("BEST_SCORE");
			}
			
			UpdateZombieTokenVisibility();
			
			if (_bestMovesCountText != null)
			{
				_bestMovesCountText.text = "" + _bestMovesCountValue;
			}
			
			_movesCountText.text = "" + _movesCountValue;
		}
		
		private void BestScoreSyncedFromFacebook(int score)
		{
			_bestMovesCountValue = score;

			if (_bestMovesCountText != null)
			{
				_bestMovesCountText.text = "" + _bestMovesCountValue;
			}
		}
		
		/// <summary>
		/// Any application-pause message, whatever its value, opens the pause panel.
		/// </summary>
		private void OnApplicationPaused(bool value)
		{
			ProcessPauseButton();
		}

		/// <summary>
		/// After a token is used, the colors and collection buttons are hidden and disabled, and
		/// any token still flying is cancelled. The slot's position is then broadcast as a world
		/// point.
		/// </summary>
		private void ZombieTokenUsed(int value)
		{
			_colorsBtn.interactable = false;
			_colorsBtn.enabled = false;
			_colorsBtn.gameObject.SetActive(false);
			
			_collectionBtn.interactable = false;
			_collectionBtn.enabled = false;
			_collectionBtn.gameObject.SetActive(false);
			
			if (_zombieTokenMovementCoroutine != null)
			{
				StopCoroutine(_zombieTokenMovementCoroutine);
				_zombieTokenMovementCoroutine = null;
				
				if (_zombieTokenUIMovable)
				{
					Destroy(_zombieTokenUIMovable);
					_zombieTokenUIMovable = null;
				}
			}

			UpdateZombieTokenVisibility();
			
			// The slot's viewport point from the UI camera is reused on the main camera, with the
			// player-to-camera distance as depth, giving a world point at the player's depth.
			Vector2 point = _uiCamera.WorldToViewportPoint(_zombieTokenPanelObj.transform.position);
			float distance = Vector3.Distance(GameSingleton.Instance.PlayerCharacter().transform.position, GameSingleton.Instance.MainCamera.transform.position);
			Vector3 pos = new Vector3(point.x, point.y, distance);
			MessengerGlobal<Vector3>.Broadcast(MSG_ZOMBIE_TOKEN_UI_POSITION, GameSingleton.Instance.MainCamera.ViewportToWorldPoint(pos));
		}
		
		/// <summary>
		/// A new token replaces any token still flying. It spawns at the collection point from a
		/// Resources prefab.
		/// </summary>
		private void ZombieTokenCollected(ZombieToken zombieToken, Vector3 pos)
		{
			if (_zombieTokenUIMovable)
			{
				Destroy(_zombieTokenUIMovable);
				StopCoroutine(_zombieTokenMovementCoroutine);
			}

			_zombieTokenUIMovable = (GameObject)Instantiate(Resources.Load("Prefabs/Entities/ZombieTokenUIMovable"));
			_zombieTokenUIMovable.transform.position = pos;
			ZombieTokenMovable zombieTokenUIMovable = _zombieTokenUIMovable.GetComponent<ZombieTokenMovable>();
			_zombieTokenMovementCoroutine = StartZombieTokenFromWorld2UICoroutine(zombieTokenUIMovable);
			StartForkCoroutine(_zombieTokenMovementCoroutine);
		}
		
		/// <summary>
		/// The target is recomputed every frame from the same viewport point, so the token keeps
		/// homing on the slot while the main camera moves. When the movement ends, the token is
		/// destroyed and the slot's visibility is refreshed.
		/// </summary>
		private IEnumerator StartZombieTokenFromWorld2UICoroutine(ZombieTokenMovable movable)
		{
			Vector2 point = _uiCamera.WorldToViewportPoint(_zombieTokenPanelObj.transform.position);
			float distance = Vector3.Distance(GameSingleton.Instance.PlayerCharacter().transform.position, GameSingleton.Instance.MainCamera.transform.position);
			Vector3 pos = new Vector3(point.x, point.y, distance);
			movable.StartMovement(GameSingleton.Instance.MainCamera.ViewportToWorldPoint(pos), 5f, 0.5f);
			
			while (movable.InProgress)
			{
				movable.SetDestinationPosition(GameSingleton.Instance.MainCamera.ViewportToWorldPoint(pos));
				yield return null;
			}
			
			Destroy(movable.gameObject);
			UpdateZombieTokenVisibility();
		}
		
		private void UpdateZombieTokenVisibility()
		{
			// The slot is visible only when the ZOMBIE_TOKENS preference exists and is non-zero.
			if ((!PlayerPrefs.HasKey("ZOMBIE_TOKENS")) || (PlayerPrefs.GetInt("ZOMBIE_TOKENS") == 0))
			{
				_zombieTokenPanelObj.SetActive(false);
			}
			else
			{
				_zombieTokenPanelObj.SetActive(true);
			}
		}
		
		/// <summary>
		/// The record check runs before the increment, so it compares the previous total. Example:
		/// with a best of 10, the call taking moves from 10 to 11 broadcasts NEW_RECORD_ACHIEVED
		/// with 10. A stored BEST_SCORE of 0 never triggers it. forcedStartAnimation only replays
		/// the animation, without broadcasting.
		/// </summary>
		private void IncrementMovesCount(int value, bool forcedStartAnimation, bool forcedCounterAnimation)
		{
			if ((!_newRecordMsgSent) && (_movesCountValue >= _bestMovesCountValue) && (PlayerPrefs.GetInt("BEST_SCORE") > 0))
			{
				MessengerGlobal<int>.Broadcast("NEW_RECORD_ACHIEVED", _bestMovesCountValue);
				PanelAnimator.SetTrigger("NewRecordAchieved");
				_newRecordMsgSent = true;
			}
			else if (forcedStartAnimation)
			{
				PanelAnimator.SetTrigger("NewRecordAchieved");
			}

			_movesCountValue += value;
			MessengerGlobal<int>.Broadcast("MOVEMENTS_COUNT_CHANGED", _movesCountValue);

			_movesCountCounter.SetValue(_movesCountValue, forcedCounterAnimation, _movesCountValue >= 1000);
			GameSingleton.Instance.ActualScore = _movesCountValue;

			// Pushed on every move while the total exceeds the best loaded at start or synced from
			// Facebook; _bestMovesCountValue itself is not raised here.
			if (_movesCountValue > _bestMovesCountValue)
			{
				GameSingleton.Instance.SetNewRecordScore(_movesCountValue);
			}
		}

		private void CharacterIdleBegan(Character character)
		{
			if (!character.IsDead)
			{
				IncrementMovesCount(1, false, true);
			}
		}
		
	} // End of class IngameUI
}
