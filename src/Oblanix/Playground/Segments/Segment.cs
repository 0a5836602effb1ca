/*
 * A road segment that keeps the collider data of the cubes on it and destroys its parent object
 * when a living character is far away. On Start it registers for idle and teleport-end messages,
 * broadcasts its creation and may turn one coin into a zombie token; on destroy it unregisters and
 * broadcasts its removal. Token placement is spaced out by a counter in GameSingleton: after one
 * token is placed, the next three segments to start skip the attempt. AddCube and RemoveCube keep
 * the collider list free of duplicates and of cubes without collider data.
 */
using UnityEngine;
using System.Collections.Generic;

using valdetix;
using Common;
using Oblanix.Playground.Cubes;
using Oblanix.Entities.Characters;

namespace Oblanix.Playground.Segments
{
	/// <summary>
	/// Segment of the game play (road).
	/// </summary>
	public abstract class Segment : MonoBehaviourExtend
	{
		#region public vars
		/// <summary>
		/// Message names broadcast with the segment when it is created and destroyed.
		/// </summary>
		public const string MSG_SEGMENT_CREATED = "Oblanix.Playground.Segments.MSG_SEGMENT_CREATED";
		public const string MSG_SEGMENT_DESTROYED = "Oblanix.Playground.Segments.MSG_SEGMENT_DESTROYED";
		#endregion
		
		#region serialize vars
		[SerializeField]
		private bool _curveForNextSegmentDisabled = false;
		[SerializeField]
		private Cube _startConnectionCube;
		[SerializeField]
		private Cube _endConnectionCube;
		/// <summary>
		/// Collider data of the cubes on this segment; entries join and leave through AddCube and
		/// RemoveCube.
		/// </summary>
		[SerializeField]
		private List<ColliderData> _collidersData;
		[SerializeField]
		private float _curveChancePercentage = 50.0f;
		[SerializeField]
		private bool _zombieTokenEnabled = true;
		#endregion

		#region protected vars
		#endregion
		
		#region private vars
		#endregion

		#region public properties
		public Cube StartConnectionCube { get { return _startConnectionCube; } }
		public Cube EndConnectionCube { get { return _endConnectionCube; } }
		
		public float CurveChancePercentage { get { return _curveChancePercentage; } }
		public bool CurveForNextSegmentDisabled { get { return _curveForNextSegmentDisabled; } }
		
		public List<ColliderData> CollidersData { get { return _collidersData; } }
		#endregion
		
		#region public functions
		/// <summary>
		/// Removes the cube.
		/// </summary>
		/// <param name="cube">Cube.</param>
		public void RemoveCube(Cube cube)
		{
			if (cube.ColliderData == null)
			{
				return;
			}

			if (CollidersData.Find(x => x == cube.ColliderData) != null)
			{
				CollidersData.Remove(cube.ColliderData);
			}
		}

		/// <summary>
		/// Adds the cube.
		/// </summary>
		/// <param name="cube">Cube.</param>
		public void AddCube(Cube cube)
		{
			if (cube.ColliderData == null)
			{
				return;
			}

			// The lookup compares references, so a cube's data is listed once however often
			// AddCube runs.
			if (CollidersData.Find(x => x == cube.ColliderData) == null)
			{
				_collidersData.Add(cube.ColliderData);
			}
		}
		#endregion
		
		#region protected functions
		private void Start()
		{
			// Add listeners
			MessengerGlobal<Character>.AddListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<Character, int>.AddListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", TeleportActionEnded);

			// Send message
			MessengerGlobal<Segment>.Broadcast(MSG_SEGMENT_CREATED, this);

			// Each segment start uses up one skip while the counter is above 0; at 0 a token may
			// be placed, but only if zombie mode is not available and the player is not a zombie.
			if (GameSingleton.Instance.IgnoreZombieToken > 0)
			{
				GameSingleton.Instance.IgnoreZombieToken --;
			}
			else if (_zombieTokenEnabled)
			{
				if (!GameSingleton.Instance.ZombieModeAvailable 
				    && !GameSingleton.Instance.PlayerCharacter().IsZombie)
				{
					ReplaceCoinForZombieToken();
				}
			}
		}
		
		private void OnDestroy()
		{
			// Remove listeners
			MessengerGlobal<Character>.RemoveListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<Character, int>.RemoveListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", TeleportActionEnded);

			// Send message
			MessengerGlobal<Segment>.Broadcast(MSG_SEGMENT_DESTROYED, this);
		}
		#endregion
		
		#region private functions
		private void ReplaceCoinForZombieToken()
		{
			// This int overload returns 0 to 99, so 60 and above end the attempt, leaving a 60
			// percent chance to go on.
			float percentage = Random.Range(0, 100);
			if (percentage >= 60.0f)
			{
				return;
			}

			for(int i = 0; i < _collidersData.Count; i++)
			{
				if (_collidersData[i].Cube.CubeType != Cube.Type.COIN)
				{
					continue;
				}

				// Verify if exits a static under the coin
				RaycastHit hit;
				// The ray starts 0.6 below the coin and reaches 1.5 further, so it finds colliders
				// from 0.6 to 2.1 below the coin's center.
				Vector3 coinPosition = new Vector3(_collidersData[i].Cube.transform.position.x,
				                                   _collidersData[i].Cube.transform.position.y - 0.6f, 
				                                   _collidersData[i].Cube.transform.position.z);
				              
				if (Physics.Raycast(coinPosition, -Vector3.up, out hit, 1.5f))
				{
					ColliderData colliderData = hit.collider.gameObject.GetComponent<ColliderData>();
					if (colliderData != null && colliderData.Cube.CubeType == Cube.Type.STATIC)
					{
						// Verify if the static cube is in the correct distance
						// because in the corners the other static will interfere for
						// the distance
						float staticToCoinDistance = Vector3.Distance(colliderData.Cube.gameObject.transform.position, _collidersData[i].Cube.transform.position);

						// E.g. a static cube 2.2 away qualifies, one at 2.5 does not.
						if (staticToCoinDistance >= 2.0f && staticToCoinDistance < 2.5f)
						{
							// Replace the coin to a zombie token
							GameObject zombieToken = (GameObject)Instantiate(Resources.Load("Prefabs/Entities/Collectables/ZombieToken"));
							zombieToken.transform.parent = _collidersData[i].Cube.gameObject.transform.parent;
							zombieToken.transform.position = _collidersData[i].Cube.transform.position;
							zombieToken.transform.forward = _collidersData[i].Cube.transform.forward;

							ZombieToken zombieTokenScript = zombieToken.GetComponent<ZombieToken>();
							zombieTokenScript.SegmentObj = gameObject;
							zombieTokenScript.SegmentScript = this;
							
							// The token is added before the coin is destroyed and removed, so the
							// list always holds the playable piece.
							AddCube(zombieTokenScript);
							// Destroy takes effect after the current frame, so the coin's collider
							// data can still be read by RemoveCube.
							Destroy(_collidersData[i].Cube.gameObject);

							RemoveCube(_collidersData[i].Cube);

							// The counter makes the next three segment starts skip; break ends the
							// loop, so at most one coin per segment is replaced and the removal
							// cannot shift an index still in use.
							GameSingleton.Instance.IgnoreZombieToken = 3;

							break;
						}
					}
				}
			}
		}

		private void TeleportActionEnded(Character character, int teleportType)
		{
			DestroyTest(character);
		}

		private void CharacterIdleBegan(Character character)
		{
			DestroyTest(character);
		}

		private void DestroyTest(Character character)
		{
			// Distance is from the segment's own position; beyond 30 units from a living character
			// the parent object, segment included, is destroyed.
			float characterToCenterSegmentDistance = Vector3.Distance(character.transform.position, transform.position);
			if (character != null && !character.IsDead && characterToCenterSegmentDistance > 30.0f)
			{
				Destroy(gameObject.transform.parent.gameObject);
			}
		}
		#endregion
	}
}
