using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Oblanix.Playground.Cubes
{
	/// <summary>
	/// A falling cube that spawns a copy of itself at its start every NextCubeTime seconds and
	/// removes itself on reaching End.
	/// </summary>
	public class RainCube : MovableCube
	{
		#region static and const vars
		#endregion

		#region public vars
		#endregion

		#region serialize vars
		[SerializeField]
		private float _nextCubeTime = 0.5f;
		public float NextCubeTime { get { return _nextCubeTime; } }
		#endregion
		
		#region protected vars
		#endregion
		
		#region private vars
		private float _inPauseTime = 0.0f;
		private IEnumerator _generateNextCubeCoroutine;
		#endregion
		
		#region public functions
		/// <summary>
		/// Left empty so that physical contact does nothing; only triggers count.
		/// </summary>
		public override void OnCollisionEnter(Collision collision)
		{
		}

		/// <summary>
		/// Collectables and objects without ColliderData are ignored; anything else hides the drop
		/// and leaves its particles.
		/// </summary>
		public override void OnTriggerEnter(Collider other)
		{
			ColliderData colliderScript = other.GetComponent<ColliderData>();
			if (colliderScript == null || colliderScript.Collectable)
			{
				return;
			}

			// Stop the cube
			CubeRenderer.enabled = false;
			CubeCollider.enabled = false;

			// Create the particles
			GameObject destroyParticles = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/RainParticles"));
			destroyParticles.transform.position = gameObject.transform.position;
		}

		/// <summary>
		/// Copy the specified old cube.
		/// </summary>
		/// <param name="oldCube">Old cube.</param>
		public override void Copy(Cube oldCube)
		{
			base.Copy(oldCube);

			// Assumes oldCube is a RainCube; any other Cube throws here.
			_nextCubeTime = (oldCube as RainCube).NextCubeTime;
		}
		#endregion
		
		#region protected functions
		/// <summary>
		/// Pause event performed.
		/// </summary>
		/// <param name="isPaused">If set to <c>true</c> is paused.</param>
		protected override void PauseEventPerformed(bool isPaused)
		{
			base.PauseEventPerformed(isPaused);

			if (isPaused)
			{
				// _inPauseTime holds the coroutine start time, so this turns it into the seconds
				// already waited; e.g. started at 10 s, paused at 10.3 s gives 0.3 s. A drop
				// that has already made its copy keeps 0 and makes none on resume.
				if (_generateNextCubeCoroutine != null)
					_inPauseTime = (Time.timeSinceLevelLoad - _inPauseTime);

				StopGenerateNextCubeCoroutine();
			}
			else
			{
				if (!isPaused && _inPauseTime != 0.0f)
				{
					// On resume only the rest of the wait is used; 0.5 s minus 0.3 s waited gives
					// 0.2 s.
					_generateNextCubeCoroutine = GenerateNextCubeCoroutine(_nextCubeTime - _inPauseTime);
					StartForkCoroutine(_generateNextCubeCoroutine);

					_inPauseTime = 0.0f;
				}
			}
		}

		/// <summary>
		/// FirstStart.
		/// </summary>
		protected override void OnFirstStart()
		{
			// Move only once
			LoopsCount = 1;

			_generateNextCubeCoroutine = GenerateNextCubeCoroutine(0.0f);
			StartForkCoroutine(_generateNextCubeCoroutine);
		}
		
		/// <summary>
		/// Move reaches target position.
		/// </summary>
		/// <param name="targetObject">Target position object.</param>
		protected override void OnTargetReached(GameObject targetObject)
		{
			// Matches the name given to the End marker in Create.
			if (targetObject.name == "End")
			{
				StopGenerateNextCubeCoroutine();

				// Destroy this cube object
				Destroy(gameObject);
			}
		}
		#endregion
		
		#region private functions
		private void StopGenerateNextCubeCoroutine()
		{
			if (_generateNextCubeCoroutine != null)
			{
				StopCoroutine(_generateNextCubeCoroutine);
				_generateNextCubeCoroutine = null;
			}
		}

		private IEnumerator GenerateNextCubeCoroutine(float externalDelay)
		{
			// Start time is stored for the pause arithmetic above.
			_inPauseTime = Time.timeSinceLevelLoad;

			// A zero or negative remainder falls through to a full NextCubeTime wait.
			if (externalDelay > 0.0f)
			{
				yield return new WaitForSeconds(externalDelay);
			}
			else if (_nextCubeTime > 0.0f)
			{
				yield return new WaitForSeconds(_nextCubeTime);
			}

			if (IsPaused)
			{
				yield break;
			}

			GameObject newCube = (GameObject)Instantiate(Resources.Load("Prefabs/Playground/Cubes/Rain"));
			newCube.transform.parent = transform.parent;
			newCube.transform.position = StartPosition;
			
			RainCube rainScript = newCube.GetComponent<RainCube>();
			rainScript.SegmentObj = SegmentObj;
			rainScript.SegmentScript = SegmentScript;
			rainScript.transform.forward = transform.forward;
			
			rainScript.Copy(this);
			// Index 0 is skipped since it is the Start marker, which the copy's own StartPosition
			// covers; the other markers take this cube's offsets.
			for(int i = 1; i < PositionsObjects.Count; i++)
			{
				rainScript.PositionsObjects[i].transform.localPosition = PositionsObjects[i].transform.localPosition;
			}

			// Registered so the segment's collider list holds the new drop.
			SegmentScript.AddCube(rainScript);

			_generateNextCubeCoroutine = null;
			_inPauseTime = 0.0f;
		}
		#endregion
	}
}
