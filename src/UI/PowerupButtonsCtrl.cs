/*
 * Shows and hides the in-game powerup buttons and sells teleports for coins. The buttons are
 * hidden from Start until the first touch. They also hide on character death, on teleport start
 * and on a model change. They come back when a teleport ends or, after a model change, on the next
 * idle that follows a first touch. Each paid teleport deducts coins, broadcasts the change and
 * raises the price by _teleportPriceIncrement. Listeners are added in Awake and removed in
 * OnDestroy, and _messagesRegistered keeps the two calls paired.
 */
using UnityEngine;
using System.Collections;
using Oblanix.Entities.Characters;
using System.Collections.Generic;
using Oblanix.Common;
using Oblanix.Playground.Cubes;
using Common;
using valdetix;

namespace UI
{
	public class PowerupButtonsCtrl : MonoBehaviourExtend
	{

		[SerializeField] private List<UnityEngine.UI.Button> _buttons;
		[SerializeField] private GameObject _teleportPanel;
		[SerializeField] private UnityEngine.UI.Image _teleportBtnImage;
		[SerializeField] private UnityEngine.UI.Button _teleportButton;
		[SerializeField] private Animator _teleportBtnAnimator;
		[SerializeField] private UnityEngine.UI.Text _teleportPriceText;

		/// <summary>
		/// Current teleport cost in coins. With both fields at 1, successive purchases cost 1, 2, 3
		/// and so on.
		/// </summary>
		private int _teleportPriceActual = 1;
		private int _teleportPriceIncrement = 1;
		private bool _messagesRegistered;
		/// <summary>
		/// Set by a model change and cleared once the buttons are shown again on a later idle.
		/// </summary>
		private bool _characterChanged;
		private bool _firstTouchPerformed;
		private IEnumerator _delayedTeleportBtnColorCoroutine;

		
		public void ProcessTeleportButton ()
		{
			// Taps while the character is dead are ignored and cost nothing.
			if (GameSingleton.Instance.PlayerCharacter().IsDead)
				return;
            int ccount = AppStoreKit.GetActualCoinsCount();
			// Example: at price 3 with 5 coins, the teleport starts, 3 coins are taken, -3 is
			// broadcast as COINS_INCREMENT, and the label then shows 4.
			if (_teleportPriceActual <= ccount)
			{
				MessengerGlobal<int, float>.Broadcast("Oblanix.Entities.Characters.Character.MSG_START_TELEPORT", 0, 3f);
                AppStoreKit.IncrementActualCoinsCount(-1 * _teleportPriceActual);
				MessengerGlobal<int,string>.Broadcast("COINS_INCREMENT",-1 * _teleportPriceActual, string.Empty);
			    _teleportPriceActual += _teleportPriceIncrement;
			    _teleportPriceText.text = string.Empty + _teleportPriceActual;
			    UpdateTeleportBtnColor();
			}
			else
			{
				// Sends the shortfall and plays the CoinsNeeded animation. Example: at price 4
				// with 1 coin, 3 is broadcast.
				MessengerGlobal<int>.Broadcast(UI.MsgEvents.UI_COINS_NEEDED, _teleportPriceActual - AppStoreKit.GetActualCoinsCount());
				_teleportBtnAnimator.SetTrigger("CoinsNeeded");
			}
		}


		private void Awake()
		{
			// The flag prevents adding the listeners twice, and OnDestroy uses it to remove only
			// listeners that were added.
			if (!_messagesRegistered)
			{
				MessengerGlobal<TouchHandler.TouchType>.AddListener("FIRST_TOUCH_PERFORMED", FirstTouchHandled);
				MessengerGlobal<int,float>.AddListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", OnTeleportActionStart);
				MessengerGlobal<Oblanix.Entities.Characters.Character, int>.AddListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", OnTeleportActionEnd);
				MessengerGlobal<Oblanix.Entities.Characters.Character>.AddListener("CHARACTER_DEATH_EVENT_START", OnCharacterDeathStart);
				MessengerGlobal<Oblanix.Entities.Characters.Character>.AddListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
				MessengerGlobal<string>.AddListener("CHANGE_CHARACTER_MODEL", ChangeCharacterModel);
                MessengerGlobal<Coin>.AddListener("COIN_COLLECTED", CoinCollected);
				_messagesRegistered = true;
			}
		}


		void Start ()
		{
            // The label starts at the initial price, and the buttons stay hidden until
            // FirstTouchHandled shows them.
            _teleportPriceText.text = string.Empty + _teleportPriceActual;
            UpdateTeleportBtnColor();
			HideAllButtons();
		}


		void OnDestroy ()
		{
			// Stops a pending delayed update before the object is torn down.
			if (_delayedTeleportBtnColorCoroutine != null)
			{
				StopCoroutine(_delayedTeleportBtnColorCoroutine);
				_delayedTeleportBtnColorCoroutine = null;
			}
			if (_messagesRegistered)
			{
				MessengerGlobal<TouchHandler.TouchType>.RemoveListener("FIRST_TOUCH_PERFORMED", FirstTouchHandled);
				MessengerGlobal<int,float>.RemoveListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", OnTeleportActionStart);
				MessengerGlobal<Oblanix.Entities.Characters.Character, int>.RemoveListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", OnTeleportActionEnd);
				MessengerGlobal<Oblanix.Entities.Characters.Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", OnCharacterDeathStart);
				MessengerGlobal<Oblanix.Entities.Characters.Character>.RemoveListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
				MessengerGlobal<string>.RemoveListener("CHANGE_CHARACTER_MODEL", ChangeCharacterModel);
                MessengerGlobal<Coin>.RemoveListener("COIN_COLLECTED", CoinCollected);
				_messagesRegistered = false;
			}
		}


        private void CoinCollected(Coin coin)
        {
            // Each collected coin starts a fresh delayed update and replaces the stored handle.
            _delayedTeleportBtnColorCoroutine = DelayedUpdateTeleportBtnColorCoroutine();
            StartForkCoroutine(_delayedTeleportBtnColorCoroutine); // delay to give time to props to implement updated coincollected count
        }


		private void ChangeCharacterModel(string newModelName)
		{
			_characterChanged = true;
			HideAllButtons();
		}


		private void CharacterIdleBegan(Oblanix.Entities.Characters.Character character)
		{
			// Before the first touch, buttons stay hidden after a model change; FirstTouchHandled
			// shows them later.
			if (_characterChanged && _firstTouchPerformed)
			{
				ShowAllButtons();
				_characterChanged = false;
			}
		}


		private void FirstTouchHandled(TouchHandler.TouchType touchType)
		{
			_firstTouchPerformed = true;
			ShowAllButtons();
		}


		private void ShowAllButtons()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				_buttons[i].interactable = true;
				_buttons[i].gameObject.SetActive(true);
			}
			// The teleport panel is toggled with the buttons, so the teleport button shows and
			// hides together with them.
			_teleportPanel.gameObject.SetActive(true);
		}


		private void HideAllButtons()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				_buttons[i].interactable = false;
				_buttons[i].gameObject.SetActive(false);
			}
			_teleportPanel.gameObject.SetActive(false);
		}

		private IEnumerator DelayedUpdateTeleportBtnColorCoroutine()
		{
			yield return new WaitForEndOfFrame();
			UpdateTeleportBtnColor();
			// The handle is cleared once the update has run, so OnDestroy has nothing left to
			// stop.
			_delayedTeleportBtnColorCoroutine = null;
		}

		private void UpdateTeleportBtnColor()
		{
            AppStoreKit.GetActualCoinsCount();
		}


		private void OnCharacterDeathStart(Oblanix.Entities.Characters.Character character)
		{
			HideAllButtons();
		}

		private void OnTeleportActionStart(int value, float minDistanceFromDestination)
		{
			HideAllButtons();
		}

		private void OnTeleportActionEnd(Oblanix.Entities.Characters.Character character, int teleportType)
		{
			ShowAllButtons();
		}

	}
}
