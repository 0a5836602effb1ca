/*
 * A collectable token that, when picked up, calls GameSingleton's AddZombieToken and clears every
 * other token from play. Create gives it a sphere trigger, collider data flagged as collectable,
 * and its collect particles. On pickup it broadcasts ZOMBIE_TOKEN_COLLECTED, and each other token
 * listening for it destroys itself. Until collected it also checks every sixth Update whether the
 * player is already a zombie or zombie mode is already available, and destroys itself if so.
 */
using UnityEngine;

using Oblanix.Entities.Characters;
using Oblanix.Playground.Segments;

using Common;

namespace Oblanix.Playground.Cubes
{
	public class ZombieToken : Collectable
	{
		#region static and const vars
		#endregion

		#region public vars
		#endregion

		#region serialize vars
		[SerializeField]
		private ParticleSystem _collectParticles;
		#endregion

		#region protected vars
		#endregion
		
		#region private vars
		/// <summary>
		/// Set on collection so the periodic check can no longer destroy a token that is being
		/// collected.
		/// </summary>
		private bool _ignoreZombieAlreadyExistsTest = false;
		/// <summary>
		/// Updates left before the next check; counting 5 down to 0 and then checking puts a check
		/// on every sixth Update.
		/// </summary>
		private int _zombieTestCooldown = 5;
		#endregion

		#region public functions
		public override void Create(GameObject segmentObj)
		{
			SegmentObj = segmentObj;
			SegmentScript = segmentObj.GetComponentInChildren<Segment>();

			CubeCollider = gameObject.AddComponent<SphereCollider>();
			(CubeCollider as SphereCollider).radius = 0.5f;
			CubeCollider.isTrigger = true;
			
			// Create the collider data
			ColliderData colliderData = gameObject.AddComponent<ColliderData>();
			colliderData.Cube = this;
			// The flag lets other colliders tell a pickup from a solid cube.
			colliderData.Collectable = true;
			ColliderData = colliderData;
			
			CreateCollectParticles();
		}

		public override void Copy(Cube oldCube)
		{}

		public override void Collect(Character playerCharacter)
		{
			// Verify if this cube was collected
			if (AlreadyCollected || playerCharacter.TeleportInProgress)
			{
				return;
			}

			_ignoreZombieAlreadyExistsTest = true;

			// Play sound
			Audio.SfxCtrl.Play("CoinCollect");

			// Active particles
			_collectParticles.Play ();

			// Add the token collected
			GameSingleton.Instance.AddZombieToken();
			
			// Send message
			MessengerGlobal<ZombieToken, Vector3>.Broadcast("ZOMBIE_TOKEN_COLLECTED", this, transform.position);

			base.Collect(playerCharacter);
		}
		#endregion

		#region protected functions
		protected override void Start()
		{
			base.Start();
			
			// Add listeners
			MessengerGlobal<ZombieToken, Vector3>.AddListener("ZOMBIE_TOKEN_COLLECTED", ZombieTokenCollected);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// Remove listeners
			MessengerGlobal<ZombieToken, Vector3>.RemoveListener("ZOMBIE_TOKEN_COLLECTED", ZombieTokenCollected);
		}

		protected override void Update()
		{
			base.Update();

			ZombieAlreadyExistsTest();
		}
		#endregion

		#region private functions
		private void ZombieAlreadyExistsTest()
		{
			if (_ignoreZombieAlreadyExistsTest)
			{
				return;
			}

			if (_zombieTestCooldown > 0)
			{
				_zombieTestCooldown --;
				return;
			}

			_zombieTestCooldown = 5;

			if (GameSingleton.Instance.PlayerCharacter().IsZombie || GameSingleton.Instance.ZombieModeAvailable)
			{
				Destroy(gameObject);
			}
		}

		private void ZombieTokenCollected(ZombieToken token, Vector3 pos)
		{
			// The sender hears its own broadcast too, so it is skipped.
			if (this != token)
			{
				Destroy(gameObject);
			}
		}

		private void CreateCollectParticles()
		{
			GameObject tokenParticles = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/ZombieTokenParticles"));
			RemoveCloneFromName(tokenParticles);
			tokenParticles.transform.parent = gameObject.transform;
			// The particles sit at the token's center and move with it.
			tokenParticles.transform.localPosition = Vector3.zero;
			
			_collectParticles = tokenParticles.GetComponentInChildren<ParticleSystem>();
		}
		#endregion
	}
}
