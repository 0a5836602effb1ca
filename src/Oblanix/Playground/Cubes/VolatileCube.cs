/*
 * A cube that, once docked on, shakes ever faster for a set delay, then vanishes in a particle
 * burst and destroys itself. ActivateDock starts two coroutines together: ProcessVolatileCoroutine
 * counts down the delay, broadcasts VOLATILE_DISAPPEAR, hides the cube and destroys it two seconds
 * later, while ShakeCoroutine jitters the cube and restarts itself each cycle. Both depend on
 * _activeTime, the moment the countdown began, which the pause handler resets on resume so the
 * countdown and the shake ramp start over. Create adds the trigger collider and builds the death
 * particles the countdown plays.
 */
using UnityEngine;
using System.Collections;

using Oblanix.Playground.Segments;

namespace Oblanix.Playground.Cubes
{
	public class VolatileCube : Cube
	{
		#region static and const vars
		#endregion

		#region public vars
		#endregion
		
		#region serialize vars
		[SerializeField]
		private float _volatileDelay = 2.0f;
		public float VolatileDelay { get { return _volatileDelay; } }
		[SerializeField]
		private float _shakeMin = 0.07f;
		public float ShakeMin { get { return _shakeMin; } }
		[SerializeField]
		private float _shakeMax = 0.12f;
		public float ShakeMax { get { return _shakeMax; } }
		[SerializeField]
		private float _shakeFrekvenci = 0.1f;
		/// <summary>
		/// Seconds between shake moves at activation; it shrinks toward 0 as the delay runs,
		/// floored at _shakeFrekvenciMin.
		/// </summary>
		public float ShakeFrekvenci { get { return _shakeFrekvenci; } }
		[SerializeField]
		private float _shakeFrekvenciMin = 0.02f;
		public float ShakeFrekvenciMin { get { return _shakeFrekvenciMin; } }
		
		[SerializeField]
		private GameObject _volatileParticlesObj;
		[SerializeField]
		private ParticleSystem _deathParticles;
		#endregion
		
		#region protected vars
		#endregion
		
		#region private vars
		private Vector3 _originPosition = Vector3.zero;
		public Vector3 OriginPosition { get { return _originPosition; } }
		private IEnumerator _shakeCoroutine;
		private IEnumerator _volatileCoroutine;
		private float _activeTime = 0.0f;
		/// <summary>
		/// Makes ActivateDock act once only and tells the pause handler there is a countdown to
		/// restart.
		/// </summary>
		private bool _volatileActivated = false;
		#endregion
		
		#region public functions
		/// <summary>
		/// Recreates the death particles.
		/// </summary>
		public void RecreateDeathParticles()
		{
			// Both the found particle child and the referenced object are removed before a new one
			// is made, so repeated calls leave one set of particles.
			if (_volatileParticlesObj != null)
			{
				if (transform.Find("VolatileParticles(Clone)"))
				{
					DestroyImmediate(transform.Find("VolatileParticles(Clone)").gameObject);
				}

				Destroy(_volatileParticlesObj);
			}

			_volatileParticlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/VolatileParticles"));
			RemoveCloneFromName(_volatileParticlesObj);

			_volatileParticlesObj.transform.parent = transform;
			_volatileParticlesObj.transform.position = transform.position;

			// The first ParticleSystem under the new object is the one played when the cube
			// disappears.
			_deathParticles = _volatileParticlesObj.GetComponentInChildren<ParticleSystem>();
		}

		/// <summary>
		/// Create the cube.
		/// </summary>
		/// <param name="segmentObj">segment object.</param>
		public override void Create(GameObject segmentObj)
		{
			SegmentObj = segmentObj;
			SegmentScript = segmentObj.GetComponentInChildren<Segment>();

			CubeCollider = gameObject.AddComponent<BoxCollider>();
			CubeCollider.isTrigger = true;

			// Create the collider data
			ColliderData colliderData = gameObject.AddComponent<ColliderData>();
			colliderData.Cube = this;
			ColliderData = colliderData;

			RecreateDeathParticles();
		}

		/// <summary>
		/// Copy the specified old cube.
		/// </summary>
		/// <param name="oldCube">Old cube.</param>
		public override void Copy(Cube oldCube)
		{
			// Any other cube type leaves the values as they are; particles are not copied, Create
			// builds them.
			if ((oldCube as VolatileCube) == null)
			{
				return;
			}

			_volatileDelay = (oldCube as VolatileCube).VolatileDelay;
			_shakeMin = (oldCube as VolatileCube).ShakeMin;
			_shakeMax = (oldCube as VolatileCube).ShakeMax;
			_shakeFrekvenci = (oldCube as VolatileCube).ShakeFrekvenci;
			_shakeFrekvenciMin = (oldCube as VolatileCube).ShakeFrekvenciMin;
		}

		/// <summary>
		/// Activates the dock.
		/// </summary>
		public override void ActivateDock()
		{
			// Verify if already was activated
			if (_volatileActivated)
			{
				return;
			}

			// Save origin position
			_originPosition = transform.position;
			_activeTime = Time.timeSinceLevelLoad;
			_volatileCoroutine = ProcessVolatileCoroutine();
			StartForkCoroutine(_volatileCoroutine);

			// Shake time
			_shakeCoroutine = ShakeCoroutine();
			StartForkCoroutine(_shakeCoroutine);

			_volatileActivated = true;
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
				// Stop the volatile coroutine; once the cube is hidden it only waits to destroy,
				// so it runs on.
				if (renderer.enabled)
				{
					StopCoroutine(_volatileCoroutine);
					_volatileCoroutine = null;
				}
			}
			else if (_volatileActivated && _volatileCoroutine == null)
			{
				// Resetting the time restarts both the countdown and the shake ramp from the
				// beginning; time spent before the pause is not kept.
				_activeTime = Time.timeSinceLevelLoad;

				// Will begin the process again
				_volatileCoroutine = ProcessVolatileCoroutine();
				StartForkCoroutine(_volatileCoroutine);
			}
		}
		#endregion
		
		#region private functions
		private IEnumerator ProcessVolatileCoroutine()
		{
			if (_volatileDelay > 0.0f)
			{
				yield return new WaitForSeconds(_volatileDelay);
			}

			MessengerGlobal<VolatileCube>.Broadcast("VOLATILE_DISAPPEAR", this);

			// Hide the cube
			renderer.enabled = false;

			// Start the destroy emitter
			_deathParticles.Play();

			yield return new WaitForSeconds(2.0f);

			// Destroy this
			Destroy(gameObject);
		}

		private IEnumerator ShakeCoroutine()
		{
			// The shake is not stopped on pause; each cycle waits here until play resumes.
			while(IsPaused)
			{
				yield return null;
			}

			// Each cycle returns to the spot it began from, not to _originPosition.
			Vector3 originPosition = transform.position;
			
			// The used share of the delay, clamped to 0..1, speeds up and narrows the shake. E.g.
			// delay 2 s with 1 s elapsed gives 0.5, an interval of 0.1 - 0.05 = 0.05 s, and an
			// upper offset of 0.12 - 0.06 = 0.06, raised to the 0.07 floor.
			float timeDelta = Time.timeSinceLevelLoad - _activeTime;
			float timeDeltaPercentage = (timeDelta / _volatileDelay);

			if (timeDeltaPercentage < 0.0f)
			{
				timeDeltaPercentage = 0.0f;
			}
			else if (timeDeltaPercentage > 1.0f)
			{
				timeDeltaPercentage = 1.0f;
			}
			
			float shakeFrekvenci = _shakeFrekvenci - (_shakeFrekvenci * timeDeltaPercentage);
			if (shakeFrekvenci < _shakeFrekvenciMin)
			{
				shakeFrekvenci = _shakeFrekvenciMin;
			}

			yield return new WaitForSeconds(shakeFrekvenci);

			float shakeMax = _shakeMax - (_shakeMax * timeDeltaPercentage);
			if (shakeMax < _shakeMin)
			{
				shakeMax = _shakeMin;
			}
			
			// Offsets are only positive on x and y; z keeps its value.
			transform.position = new Vector3(transform.position.x 
			                                 + Random.Range(_shakeMin, shakeMax), 
			                                 transform.position.y + Random.Range(_shakeMin, shakeMax), 
			                                 transform.position.z);
			yield return new WaitForSeconds(shakeFrekvenci);

			transform.position = originPosition;
			
			// A fresh instance starts each cycle, and nothing here ends the chain.
			_shakeCoroutine = ShakeCoroutine();
			StartForkCoroutine(_shakeCoroutine);
		}
		#endregion
	}
}
