/*
 * Builds an endless chain of level segments under this object. Each new prefab instance is placed
 * just past the end connection cube of the previous one and may be turned 90 degrees left or
 * right. Awake adds the message listeners and then creates three segments, or one when
 * _themesScreenshotEnabled is set. Later segments come from GenerateNewSegmentIfNeeded, which idle
 * and teleport messages trigger. Prefabs are drawn from the EASY list until it is empty, then from
 * MEDIUM, then from _availableSegments with repeat avoidance. _oldSegmentContainer and
 * _newSegmentContainer hold the last two segments created, and _newSegmentScript holds the newest
 * Segment once there are at least two.
 */
using System.Collections.Generic;
using Oblanix.Entities.Characters;
using UnityEngine;
using valdetix;
using Oblanix.Playground.Cubes;
namespace Oblanix.Playground.Segments
{
	public abstract class SegmentsGenerator : MonoBehaviourExtend 
	{
		[SerializeField]
		private bool _themesScreenshotEnabled;
		[SerializeField]
		private int _rotationStartedFromJump = 50;
		/// <summary>
		/// Sign of the next 90 degree turn. It flips after each turn, so curves alternate
		/// direction: +90, then -90, then +90.
		/// </summary>
		private float _rotationIndex = 1f;
        [SerializeField]
        private List<GameObject> _availableSegmentsEASY;
        [SerializeField]
        private List<GameObject> _availableSegmentsMEDIUM;
        [SerializeField]
        private List<GameObject> _availableSegments;

        /// <summary>
        /// Indices into _availableSegments picked since the last reset. An index is never stored
        /// twice, so when the count reaches _availableSegments.Count every index has been used.
        /// </summary>
        private List<UsedSegmentData> _alreadyUsedSegmentData; 

		private GameObject _oldSegmentContainer;
		private GameObject _newSegmentContainer;
		private Segment _newSegmentScript;
		private int _generatedSegmentsCount = 0;
		/// <summary>
		/// Set after a curve so the segment that follows is never curved. That next segment clears
		/// it whatever its roll.
		/// </summary>
		private bool _skipNextRotation = false;
		/// <summary>
		/// Latest value from MOVEMENTS_COUNT_CHANGED. Curves are allowed only once it reaches
		/// _rotationStartedFromJump.
		/// </summary>
		private int _movementsCount = 0;
		private Character _playerCharacter;

        private class UsedSegmentData
        {
            public UsedSegmentData(int index)
            {
                Index = index;
            }

            public int Index 
            { 
                get;
                private set;
            }
        }

		void Awake()
		{
            _alreadyUsedSegmentData = new List<UsedSegmentData>();

			AddMessages();	
			CreateFirstSegments();
		}

		void OnDestroy()
		{
			RemoveMessages();
		}

		private void CreateFirstSegments()
		{
			CreateSegment();
			
			// With _themesScreenshotEnabled only one segment exists, so _newSegmentScript is never
			// set and GenerateNewSegmentIfNeeded creates nothing more.
			if (!_themesScreenshotEnabled)
			{	
				CreateSegment();
				CreateSegment();
			}
		}



		private void CreateSegment()
		{
			GameObject segmentGO = null;

			// EASY prefabs are taken first and removed from the list, so each is used once before
			// MEDIUM prefabs are drawn the same way.
			if ((_availableSegmentsEASY != null) && (_availableSegmentsEASY.Count > 0)) {
				segmentGO = _availableSegmentsEASY [UnityEngine.Random.Range (0, _availableSegmentsEASY.Count)];
				_availableSegmentsEASY.Remove (segmentGO);
			} 
			else if ((_availableSegmentsMEDIUM != null) && (_availableSegmentsMEDIUM.Count > 0)){
				segmentGO = _availableSegmentsMEDIUM [UnityEngine.Random.Range (0, _availableSegmentsMEDIUM.Count)];
				_availableSegmentsMEDIUM.Remove (segmentGO);
			} 
			else
			{	
                // clear all if all were used
                if (_alreadyUsedSegmentData.Count == _availableSegments.Count)
                {
                    _alreadyUsedSegmentData.Clear();
                }
                
                // Rerolls up to 20 times to avoid used indices. With 4 prefabs and 0 and 2 used, a
                // roll of 2 is retried; if 2 still comes up after 20 tries it is used anyway.
                int segmentIndex = UnityEngine.Random.Range(0, _availableSegments.Count);

				// we want random values because we keep a small list
				for (int i=0; _alreadyUsedSegmentData.Find(
                    x =>(x.Index == segmentIndex)) != null && i < 20; ++i)
				{
					segmentIndex = UnityEngine.Random.Range(0, _availableSegments.Count);
				}
                
                // Adds the index only if it is new, which keeps the list free of duplicates after
                // a failed reroll.
                if (_alreadyUsedSegmentData.Find(
                    x => (x.Index == segmentIndex)) == null)
                {
                    _alreadyUsedSegmentData.Add(new UsedSegmentData(segmentIndex));
                }

				segmentGO = _availableSegments[segmentIndex];
			}

            // Create segment
            GameObject segmentObj = Instantiate(segmentGO);
			RemoveCloneFromName(segmentObj);
			segmentObj.transform.parent = gameObject.transform;
			
			// Set the position

			_oldSegmentContainer = _newSegmentContainer;
			// Shifts the newest segment into the old slot. The first segment has no predecessor
			// and stays at Vector3.zero.
			_newSegmentContainer = segmentObj;
			_generatedSegmentsCount++;

			Vector3 position = Vector3.zero;
			
			if (_oldSegmentContainer != null)
			{
				// The new segment starts with the old one's facing, so an earlier turn carries
				// over.
				segmentObj.transform.forward = _oldSegmentContainer.transform.forward;

				Vector3 forward = _oldSegmentContainer.transform.forward;
				
				Segment oldSegment = _oldSegmentContainer.GetComponentInChildren<Segment>();
				Cube oldEndConnection = oldSegment.EndConnectionCube;
				
				Segment newSegment = _newSegmentContainer.GetComponentInChildren<Segment>();
				Cube newStartConnection = newSegment.StartConnectionCube;
				// GenerateNewSegmentIfNeeded measures the player's distance from this segment's
				// start connection cube.
				_newSegmentScript = newSegment;

				// Negated local height of the new start cube, so that cube, rather than the
				// container origin, lines up with the old end cube's height.
				float newStartConnectionYCorrection = -newStartConnection.transform.localPosition.y;
				

				// Steps one cube length along the old facing, per axis. For example, forward
				// (0,0,1), end cube bounds size z of 2 and start cube local y of 0.5 give an
				// offset of (0, -0.5, 2).
				Vector3 offsetForward = new Vector3(
					forward.x * oldEndConnection.CubeCollider.bounds.size.x,
					forward.y * oldEndConnection.CubeCollider.bounds.size.y + newStartConnectionYCorrection,
					forward.z * oldEndConnection.CubeCollider.bounds.size.z
				);
				
				position = new Vector3(
					oldEndConnection.transform.position.x + offsetForward.x,
					oldEndConnection.transform.position.y + offsetForward.y,
					oldEndConnection.transform.position.z + offsetForward.z
				);
				
				_newSegmentContainer.transform.position = position;

				// Rotating segments
				
				if ((Random.Range(1, 100) < newSegment.CurveChancePercentage) && _movementsCount >= _rotationStartedFromJump)
				{
					// A roll that would curve is spent clearing the flag instead when the previous
					// segment curved or disables a curve after it.
					if (_skipNextRotation || 
					    (oldSegment != null && oldSegment.CurveForNextSegmentDisabled))
					{
						_skipNextRotation = false;
					}
					else
					{
						// Resets to the old segment's rotation, then turns about the up axis
						// around the new segment's own position, so it stays where it was just
						// placed.
						_newSegmentContainer.transform.rotation = _oldSegmentContainer.transform.rotation;
						
						_newSegmentContainer.transform.RotateAround(_newSegmentContainer.transform.position, new Vector3(0, 1, 0), 90 * _rotationIndex);
						_rotationIndex *= -1f;
						
						_skipNextRotation = true;
					}
				}
				else if (_skipNextRotation)
				{
					// A segment that does not curve also clears the flag, so the skip lasts
					// exactly one segment.
					_skipNextRotation = false;
				}
			}
		}

		/// <summary>
		/// Called in Awake before the first segments are built. OnDestroy removes each listener
		/// again through RemoveMessages.
		/// </summary>
		private void AddMessages()
		{
			MessengerGlobal<Character>.AddListener("CHARACTER_START", CharacterStart);
			MessengerGlobal<Character>.AddListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_START", CharacterDeathEventStart);
			MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_END", CharacterDeathEventEnd);
			MessengerGlobal<Character, int>.AddListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", TeleportActionEnded);
			MessengerGlobal<int, float>.AddListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", TeleportActionStarted);
			MessengerGlobal<int>.AddListener("MOVEMENTS_COUNT_CHANGED", MovementsCountChanged);

		}
		
		private void RemoveMessages()
		{
			MessengerGlobal<Character>.RemoveListener("CHARACTER_START", CharacterStart);
			MessengerGlobal<Character>.RemoveListener("CHARACTER_IDLE_BEGAN", CharacterIdleBegan);
			MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", CharacterDeathEventStart);
			MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_END", CharacterDeathEventEnd);
			MessengerGlobal<Character, int>.RemoveListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", TeleportActionEnded);
			MessengerGlobal<int, float>.RemoveListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", TeleportActionStarted);
			MessengerGlobal<int>.RemoveListener("MOVEMENTS_COUNT_CHANGED", MovementsCountChanged);
		}
		
		private void MovementsCountChanged(int value)
		{
			_movementsCount = value;
		}

		private void CharacterStart(Character character)
		{
			_playerCharacter = character;
		}

		private void TeleportActionStarted(int value, float minDistanceFromDestination)
		{
			// Teleport start always adds one segment, whatever the distance.
			GenerateNewSegmentIfNeeded(true);
		}

		private void TeleportActionEnded(Character character, int teleportType)
		{
			// Teleport end runs the same distance check as going idle.
			CharacterIdleBegan(character);
		}
		
		private void CharacterIdleBegan(Character character)
		{
			GenerateNewSegmentIfNeeded(false);
		}

		private void GenerateNewSegmentIfNeeded(bool forced)
		{
			if (_playerCharacter != null && _newSegmentScript != null)
			{
				// A new segment is added once the player is within 5 units of the newest segment's
				// start cube, or always when forced.
				float distance = Vector3.Distance(_playerCharacter.transform.position, _newSegmentScript.StartConnectionCube.transform.position);

				if (distance < 5 || forced) 
				{
					CreateSegment();
				}
			}
		}

		private void CharacterDeathEventStart(Character character)
		{
			// Clearing the player stops all further generation until CHARACTER_START supplies a
			// character again.
			if (character.IsPlayer)
			{
				_playerCharacter = null;
			}
		}
		
		private void CharacterDeathEventEnd(Character character)
		{
			
		}
	}
}
