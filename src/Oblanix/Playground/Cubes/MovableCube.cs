/*
 * Moves a cube along a chain of marker children, from its Start marker through any Middle markers
 * to its End marker and, while loops remain, back to where it started. Create runs first: it
 * orders the markers into a list and moves the root onto the Start marker. Start records that spot
 * as StartPosition, and the first Update launches a delayed first start that calls
 * GoToNextPosition. Each leg is an iTween move whose completion callback reports the reached
 * marker to subclasses and queues the next leg, until the loop limit stops the chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Oblanix.Playground.Segments;

namespace Oblanix.Playground.Cubes
{
	/// <summary>
	/// A cube that moves from one position to another.
	/// </summary>
	public class MovableCube : Cube
	{
		#region static and const vars
		#endregion

		#region public vars
		#endregion

		#region serialize vars
		/// <summary>
		/// Bounds in seconds for the delay before the first move: equal values give that exact
		/// delay, Min below Max a random one between them, and Min above Max none.
		/// </summary>
		[System.Serializable]
		public class StartingDelay
		{
			public float Min;
			public float Max;
		}
		
		[SerializeField]
		private float _duration = 1.0f;
		public float Duration { get { return _duration; } }
		[SerializeField]
		private iTween.EaseType _easeType = iTween.EaseType.easeInOutSine;
		public iTween.EaseType EaseType { get { return _easeType; } set { _easeType = value; } }
		[SerializeField]
		private StartingDelay _startingDelay;
		public StartingDelay StartDelay { get { return _startingDelay; } }
		[SerializeField]
		private float _waitingTime;
		public float WaitingTime { get { return _waitingTime; } set { _waitingTime = value; } }
		[SerializeField]
		[HideInInspector]
		private List<GameObject> _positionsObjects;
		/// <summary>
		/// -1 means loop forever; otherwise movement stops once this many passes through the marker
		/// list are done, and 0 stops before the first leg.
		/// </summary>
		[SerializeField]
		private int _loopsCount = -1;
		public int LoopsCount { get { return _loopsCount; } set { _loopsCount = value; } }

		public List<GameObject> PositionsObjects { get { return _positionsObjects; } }
		#endregion

		#region protected vars
		/// <summary>
		/// While true, the next Update starts the first-start sequence and clears it, so it runs
		/// once unless a subclass sets it again.
		/// </summary>
		protected bool _firstStart = true;
		#endregion

		#region private vars
		public Vector3 StartPosition { get; private set; }

		private IEnumerator _goToNextPositionCoroutine;
		/// <summary>
		/// Index into _positionsObjects of the marker the current leg heads for; it wraps to 0, the
		/// Start marker, after the last one.
		/// </summary>
		private int _positionIndex = 0;
		private int _actualLoop = 0;
		#endregion
		
		#region public functions
		/// <summary>
		/// Create the specified segmentObj.
		/// </summary>
		/// <param name="segmentObj">Segment object.</param>
		public override void Create(GameObject segmentObj)
		{
			SegmentObj = segmentObj;
			SegmentScript = segmentObj.GetComponentInChildren<Segment>();
			
			GameObject start = null;
			GameObject end = null;

			_positionsObjects = new List<GameObject>();
			
			for(int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;

				if (child.name.IndexOf("Start") != -1)
				{
					child.name = "Start";
					CubeCollider = child.AddComponent<BoxCollider>();

					// Create the collider data
					CreateColliderData(child);
					
					CubeCollider.isTrigger = true;

					start = child;

					if (CubeType == Type.LIFT)
					{
						start.transform.localScale = new Vector3(0.99f, 0.99f, 0.99f);
					}
					else if (CubeType == Type.RAIN)
					{
						start.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
					}
				} 
				else if (child.name.IndexOf("End") != -1) 
				{
					child.name = "End";
					end = child;
					child.SetActive(false);
				} 
				else if (child.name.IndexOf("Middle") != -1) 
				{
					child.name = "Middle";
					child.SetActive(false);
				}
			}

			// The list order is the visiting order: Start first, Middle markers in child order,
			// End last.
			_positionsObjects.Add(start);

			// Middle and End markers are parented to Start for now, so moving the root and then
			// zeroing Start leaves them where they were in the world. E.g. with Start at local
			// offset s, moving the root by s shifts Start and its children by s, and zeroing Start
			// shifts them back by s.
			List<GameObject> childs = new List<GameObject>();
			for(int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;

				if (child.name.IndexOf("Middle") != -1) 
				{
					_positionsObjects.Add(child);
					child.transform.parent = start.transform;

					childs.Add(child);
				}
			}

			_positionsObjects.Add(end);

			end.transform.parent = start.transform;
			childs.Add(end);

			// The root takes over the Start marker's world position, so the StartPosition recorded
			// in Start is where the Start marker was placed.
			gameObject.transform.position = start.transform.position;
			start.transform.localPosition = Vector3.zero;

			// Reparent the markers back to the root; they travel with it, so the legs measure them
			// from StartPosition.
			for(int i = 0; i < childs.Count; i++)
			{
				childs[i].transform.parent = gameObject.transform;
			}
		}

		/// <summary>
		/// Copy the specified old cube.
		/// </summary>
		/// <param name="oldCube">Old cube.</param>
		public override void Copy(Cube oldCube)
		{
			// Only tuning values are taken, not markers or loop progress; StartingDelay is a
			// class, so both cubes end up sharing one instance.
			MovableCube movableCube = oldCube as MovableCube;
			if (movableCube != null)
			{
				_duration = movableCube.Duration;
				_easeType = movableCube.EaseType;
				_startingDelay = movableCube.StartDelay;
				_waitingTime = movableCube.WaitingTime;
				_loopsCount = movableCube.LoopsCount;
			}
		}
		#endregion
		
		#region protected functions
		/// <summary>
		/// FirstStart.
		/// </summary>
		protected virtual void OnFirstStart()
		{}

		/// <summary>
		/// Move reaches target position.
		/// </summary>
		/// <param name="targetObject">Target position object.</param>
		protected virtual void OnTargetReached(GameObject targetObject)
		{}

		protected override void Start()
		{
			base.Start();

			StartPosition = gameObject.transform.position;
		}

		/// <summary>
		/// Create the collider data.
		/// </summary>
		/// <param name="scriptOwner">Script owner.</param>
		protected virtual void CreateColliderData(GameObject scriptOwner)
		{
			ColliderData colliderData = scriptOwner.AddComponent<ColliderData>();
			colliderData.Cube = this;
			ColliderData = colliderData;
		}

		/// <summary>
		/// Go to the next position.
		/// </summary>
		protected void GoToNextPosition()
		{
			_goToNextPositionCoroutine = GoToNextPositionCoroutine();
			StartForkCoroutine(_goToNextPositionCoroutine);
		}
		#endregion
		
		#region private functions
		private void Update()
		{
			if(_firstStart)
			{
				StartForkCoroutine(FirstStartCoroutine());
				_firstStart = false;
			}
		}

		private IEnumerator FirstStartCoroutine()
		{
			// Equal bounds, within float tolerance, give Min; e.g. 0.5 and 1.5 give a random value
			// between them.
			float startingDelay = 0.0f;

			if(Mathf.Approximately(_startingDelay.Min, _startingDelay.Max))
			{
				startingDelay = _startingDelay.Min;
			}
			else if(_startingDelay.Min < _startingDelay.Max)
			{
				startingDelay = Random.Range(_startingDelay.Min, _startingDelay.Max);
			}

			yield return new WaitForSeconds(startingDelay);

			OnFirstStart();

			GoToNextPosition();
		}

		private IEnumerator GoToNextPositionCoroutine()
		{
			// The pause wait follows the waiting time only, so with no waiting time the leg starts
			// even while paused.
			if (_waitingTime > 0.0f)
			{
				yield return new WaitForSeconds(_waitingTime);
				while (IsPaused)
				{
					yield return null;
				}
			}

			Vector3 targetPosition = _positionsObjects[_positionIndex].transform.position;

			// Move to the next position
			_positionIndex++;
			// Passing the last marker finishes a loop and heads back to StartPosition, with index
			// 0 so the callback reports the Start marker.
			if(_positionIndex >= _positionsObjects.Count)
			{
				_actualLoop++;

				_positionIndex = 0;
				targetPosition = StartPosition;
			}
			else
			{
				// Markers move with the root, so their offset from it stays fixed as the cube
				// travels; adding it to StartPosition gives the marker's place as it first stood.
				// E.g. End 4 units above the root always yields StartPosition plus 4 up.
				targetPosition = StartPosition + (_positionsObjects[_positionIndex].transform.position - transform.position);
			}

			// Verify if all the loops are done
			if (_loopsCount != -1 && _actualLoop >= _loopsCount)
			{
				yield break;
			}
			
			List<Vector3> positions = new List<Vector3>();
			positions.Add(transform.position);
			positions.Add(targetPosition);
			
			// The path holds only the current and target points; iTween calls
			// TargetReachedCallback on this object by name when the move ends.
			iTween.MoveTo(gameObject, 
			              iTween.Hash("path", positions.ToArray(),
			            		      "easetype", _easeType, 
			            		      "time", _duration, 
			            		      "oncomplete", "TargetReachedCallback"));
		}

		private void TargetReachedCallback()
		{
			// _positionIndex already points at the marker this leg reached, e.g. End on the last
			// leg, which subclasses test by name.
			OnTargetReached(_positionsObjects[_positionIndex]);

			GoToNextPosition();
		}
		#endregion
	}
}
