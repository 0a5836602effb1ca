using UnityEngine;
using System.Collections;

using valdetix;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;

namespace Oblanix.Bg
{
	/// <summary>
	/// Turns the scene light with the camera and, for a zombie player, plays repeating lightning
	/// flashes.
	/// </summary>
	public class LightCtrl : MonoBehaviourExtend
	{
		#region static and const vars
		#endregion

		#region public vars
		#endregion
		
		#region serialize vars
		[SerializeField]
		private Animator _animator;
		#endregion
		
		#region protected vars
		#endregion
		
		#region private vars
		#endregion

		#region public functions
		private void Start()
		{
			MessengerGlobal<int, Cube, float>.AddListener("CAMERA_ROTATE", ProcessRotate);

			// Add the character start message
			MessengerGlobal<Character>.AddListener("CHARACTER_START", CharacterStart);
		}

		private void OnDestroy()
		{
			// Remove listeners
			MessengerGlobal<int, Cube, float>.RemoveListener("CAMERA_ROTATE", ProcessRotate);
			
			// Remove the character start message
			MessengerGlobal<Character>.RemoveListener("CHARACTER_START", CharacterStart);
		}
		#endregion
		
		#region protected functions
		#endregion
		
		#region private functions
		private void ProcessRotate(int angle, Cube cube, float speed)
		{
			StartForkCoroutine(RotateCoroutine(angle, cube, speed));
		}

		private void CharacterStart(Character character)
		{
			// Flashes only for a zombie character; each one schedules the next, so they run until
			// this object goes.
			if (character && character.IsZombie)
			{
				StartForkCoroutine(FlashCoroutine(true));
			}
		}

		private IEnumerator FlashCoroutine(bool firstFlash)
		{
			if (firstFlash)
			{
				yield return new WaitForSeconds(2.0f);
			}

			// Change to the flash animation
			_animator.SetTrigger("Flash_" + Random.Range(0, 3));
			
			Audio.SfxCtrl.Play("Storm_0");

			// Integer ranges: 7 to 14 seconds between flashes, 10 to 14 after the first.
			float nextFlashDelay = Random.Range(7, 15);
			if (firstFlash)
			{
				nextFlashDelay = Random.Range(10, 15);
			}

			// Wait for the next flash
			yield return new WaitForSeconds(nextFlashDelay);

			StartForkCoroutine(FlashCoroutine(false));
		}

		/// <summary>
		/// Rotates about the vertical axis through the cube by speed degrees a frame until the
		/// angle is used up.
		/// </summary>
		private IEnumerator RotateCoroutine(float angle, Cube cube, float speed)
		{
			float actualAngle = Mathf.Abs(angle);

			float step = speed;

			while(actualAngle > 0.0f)
			{
				gameObject.transform.RotateAround(cube.gameObject.transform.position, 
				                                  new Vector3(0.0f, 1.0f, 0.0f),
				                                  step * (angle > 0.0f ? 1.0f : -1.0f));
				actualAngle -= step;

				// Adjust the last step
				if (actualAngle <= 0.0f)
				{
					// actualAngle is now zero or negative, the overshoot; rotating by it against
					// the turn's direction undoes the extra turn, e.g. 90 by steps of 20
					// overshoots by 10 and turns back 10.
					float deltaAngle = (actualAngle % 90.0f) * (angle > 0.0f ? 1.0f : -1.0f);
					gameObject.transform.RotateAround(cube.gameObject.transform.position, 
					                                  new Vector3(0.0f, 1.0f, 0.0f),
					                                  deltaAngle);
				}

				yield return null;
			}
		}
		#endregion
	}
}
