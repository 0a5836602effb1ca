/*
 * Holds per-session game state in a singleton: the score, a pending new record, ad and post flags,
 * FB reward times, and whether store products arrived. Zombie tokens live in PlayerPrefs under
 * ZOMBIE_TOKENS, so they persist until RestartScene sets them to zero. The player character and
 * main camera are found by scene paths and cached, and the character is looked up again after each
 * level load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
	using Oblanix.Entities.Characters;
	
	using valdetix;
	using valdetix.Sys;
	
	public class GameSingleton : Singleton<GameSingleton> 
	{
		public const string DEFAULT_CHARACTER_MODEL = "Penguin";
		public const string DEFAULT_COLOR_THEME = "Default";
		
		public const int SCENE_INGAME = 1;
		
		public const float MUSIC_VOLUME = 0.4f;
		public const float MUSIC_FADE_LERP = 1;
		
		public const int FB_RESULT_REWARD_VALUE = 5;
		public const int FB_NEW_RECORD_REWARD_VALUE = 9;
		
		public const int ADD_REWARD_VALUE = 5;
		public const int NEW_RECORD_COINS_DIVISOR = 5;
		
		public const int FB_REWARD_TIME_LOCK = 120;
		public const int FB_NEW_RECORD_REWARD_TIME_LOCK = 180;
		
		public const string DISTANCE_UNIT_POSTFIX = "";
		
		[SerializeField]
		private PlayerCharacter _playerCharacter;
		
		public bool FirstRun {
			get { return _firstRun; }
		}
		/// <summary>
		/// Stays true until ConfirmFirstRun is called.
		/// </summary>
		private bool _firstRun = true;
		
		public float LastFBRewardTime = -1;
		public float LastFBNewRecordRewardTime = -1;
		
		public int ActualScore {
			get;
			set;
		}
		
		public int NewRecordScore {
			get { return _newRecord; }
		}
		/// <summary>
		/// A value of -1 means no record is pending.
		/// </summary>
		private int _newRecord = -1;
		
		public bool AdvertisementShowed {
			get { return _advertisementShowed; }
			set { _advertisementShowed = value; }
		}
		private bool _advertisementShowed;
		
		public bool FacebookPostPerformed {
			get { return _facebookPostPerformed; }
			set { _facebookPostPerformed = value; }
		}
		private bool _facebookPostPerformed;

		public bool ProductsRecieved {
			get;
			private set;
		}
		
		public int IgnoreZombieToken {
			get { return _ignoreZombieToken; }
			set { _ignoreZombieToken = value; }
		}
		private int _ignoreZombieToken;
		
		public bool ZombieModeAvailable {
			get {
				return PlayerPrefs.HasKey("ZOMBIE_TOKENS") && PlayerPrefs.GetInt("ZOMBIE_TOKENS") > 0;
			}
		}
		
		/// <summary>
		/// Changes the count without calling PlayerPrefs.Save.
		/// </summary>
		public void AddZombieToken()
		{
			if(!PlayerPrefs.HasKey("ZOMBIE_TOKENS"))
				PlayerPrefs.SetInt("ZOMBIE_TOKENS", 1);
			else
			{
				int tokens = PlayerPrefs.GetInt("ZOMBIE_TOKENS");
				PlayerPrefs.SetInt("ZOMBIE_TOKENS", tokens + 1);
			}
		}
		
		/// <summary>
		/// Returns true only after taking one token from a positive count. A missing key, zero or a
		/// negative count returns false and changes nothing.
		/// </summary>
		public bool UseZombieToken()
		{
			if(!PlayerPrefs.HasKey("ZOMBIE_TOKENS"))
				return false;
			
			int tokens = PlayerPrefs.GetInt("ZOMBIE_TOKENS");
			if(tokens == 0)
				return false;
			
			if(tokens > 0)
			{
				PlayerPrefs.SetInt("ZOMBIE_TOKENS", tokens - 1);
				return true;
			}
			
			return false;
		}
		
		public void SetNewRecordScore(int score)
		{
			_newRecord = score;
		}
		
		public void ConfirmNewRecord()
		{
			// Clears only a positive pending record; a score of 0 stays set.
			if(_newRecord > 0)
				_newRecord = -1;
		}
		
		public void PrepareForNewPlay()
		{
			ActualScore = 0;
			AdvertisementShowed = false;
			FacebookPostPerformed = false;
		}
		
		public PlayerCharacter PlayerCharacter()
		{
			return PlayerCharacter(false);
		}
		
		/// <summary>
		/// Searches the children of GObjects/Characters and caches the first living character. If
		/// every character is dead, the earlier cached value is returned unchanged.
		/// </summary>
		public PlayerCharacter PlayerCharacter(bool forced)
		{
			if(_playerCharacter == null || forced)
			{
				PlayerCharacter[] characters = GameObject.Find("GObjects/Characters")
					.GetComponentsInChildren<PlayerCharacter>();
				
				for(int i = 0; i < characters.Length; i++)
				{
					if(!characters[i].IsDead)
					{
						_playerCharacter = characters[i];
						return _playerCharacter;
					}
				}
			}
			
			return _playerCharacter;
		}
		
		private Camera _mainCamera;
		public Camera MainCamera
		{
			get
			{
				if(_mainCamera == null)
					_mainCamera = GameObject.Find("CameraContainer/CamPivot/Main Camera").GetComponent<Camera>();
				
				return _mainCamera;
			}
		}
		
		public void ConfirmFirstRun()
		{
			// Places each last reward one full lock period before time zero, for example -120 for
			// the FB result reward.
			LastFBRewardTime = -FB_REWARD_TIME_LOCK;
			LastFBNewRecordRewardTime = -FB_NEW_RECORD_REWARD_TIME_LOCK;
			_firstRun = false;
		}
		
		public void RestartScene()
		{
			// Clears the zombie tokens before the in-game scene reloads.
			PlayerPrefs.SetInt("ZOMBIE_TOKENS", 0);
			Application.LoadLevel(SCENE_INGAME);
		}
		
		private void OnLevelWasLoaded(int level)
		{
			_playerCharacter = PlayerCharacter(true);
		}
		
		private void OnEnable()
		{
			MessengerGlobal<List<StoreKitProduct>>.AddListener(AppStoreKit.MSG_PRODUCT_LIST_RECIEVED, InAppProductsRecieved);
		}
		
		private void OnDisable()
		{
			MessengerGlobal<List<StoreKitProduct>>.RemoveListener(AppStoreKit.MSG_PRODUCT_LIST_RECIEVED, InAppProductsRecieved);
		}
		
		private void InAppProductsRecieved(List<StoreKitProduct> products)
		{
			// The flag only turns true and is never cleared here; an empty or null list leaves it
			// as it is.
			if(products != null && products.Count > 0)
				ProductsRecieved = true;
		}
	}
}
