/*
 * Extends the Oblanix player character with per-cause death sequences, placement of the new-record
 * marker, snapping of the idle rotation, and the choice of move animation. That choice is made
 * from the swipe and four floor probes. The facing direction is kept in _movementDirection, and
 * each horizontal swipe that reverses it turns the model temporarily while the probes are tested.
 */
using System.Collections;
using UnityEngine;

namespace Entities.Characters
{
	using Common;
	using valdetix;
	using Oblanix.Common;
	using Oblanix.Playground.Cubes;
	using UI;

	public class PlayerCharacter : Oblanix.Entities.Characters.PlayerCharacter
	{
		/// <summary>
		/// Starts as RIGHT and flips only on a swipe against the current direction.
		/// </summary>
		private MovementDirection _movementDirection = MovementDirection.RIGHT;
		protected override void OnAwake()
		{			
		}
		
		protected override void OnStart()
		{
		}
		
		protected override void AddMessages()
		{
			base.AddMessages();
			MessengerGlobal<int>.AddListener(Common.MsgEvents.NEW_RECORD_ACHIEVED, NewRecordAchieved);
		}
		
		protected override void RemoveMessages()
		{
			base.RemoveMessages();
			MessengerGlobal<int>.RemoveListener(Common.MsgEvents.NEW_RECORD_ACHIEVED, NewRecordAchieved);
		}
		
		/// <summary>
		/// A missing floor pauses the game, hides the in-game panel, runs the full fall sequence
		/// and then unpauses. A killer cube plays particles and waits 1.3 s. Out of screen waits
		/// 0.1 s, and any other cause waits 0.5 s. Every path then moves the character away and
		/// shows the result panel.
		/// </summary>
		protected override IEnumerator DeathCoroutine(int deathType, ColliderData colliderData, Vector3 characterPosition)
		{
			if (deathType == DeathType.FLOOR_MISSING)
			{
			  MessengerGlobal<bool>.Broadcast("PAUSE_EVENT", true);
			  MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.INGAME, true);

			  yield return StartChildCoroutine(ProcessFullSequenceFallDownCoroutine());
			  MessengerGlobal<bool>.Broadcast("PAUSE_EVENT", false);
			}
			else
			if (deathType == DeathType.KILLER)
			{
			  PlayDeathParticles(colliderData.Cube.transform.position, characterPosition);
			  yield return new WaitForSeconds(1.3f);
			}
			else
			{
			  float waitTime = 0;
			  if (deathType == DeathType.OUT_OF_SCREEN)
			  {
			    waitTime = 0.1f;
			  }
			  else
			  {
			    waitTime = 0.5f;
			  }
			  yield return new WaitForSeconds(waitTime);
			}


			// Moves the model far above the playfield instead of destroying it.
			CharacterObj.transform.position = new Vector3(0, 10000, 0);
			StopCoroutine(_fallDownCoroutine);

			MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.RESULT, true, UIPanel.PanelType.UNDEFINED);
			
			MessengerGlobal<int>.Broadcast("UI_SHOW_RESULT_BROADCASTED", -1);
		}
		
		private void NewRecordAchieved(int oldRecord)
		{
			// Positions the marker only when a best score above zero is already stored.
			if(PlayerPrefs.GetInt("BEST_SCORE") > 0)
			{
				GameObject newRecordObj = GameObject.Find("Common/NewRecord");
				newRecordObj.transform.position = transform.position;
				newRecordObj.transform.forward = transform.forward;
			}
		}
		
		protected override void OnDeathEnd()
		{

		}
		
		private enum MovementDirection
		{
		  LEFT,
		  RIGHT
		};		
		
        protected override void OnIdleBegan()
        {
            base.OnIdleBegan();

            Vector3 angles = CharacterObj.transform.eulerAngles;

            // Snaps the yaw to the nearest axis. Values from 330 to 360 and from 0 to 30 become 0,
            // values from 60 to 120 become 90, and values from 150 to 210 become 180; for example,
            // 95 becomes 90. Exactly 0, and yaws from 210 to 330, are left unchanged.
            if (angles.y > 330 && angles.y <= 360)
            {
                CharacterObj.transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else
                if (angles.y > 0 && angles.y < 30)
                {
                    CharacterObj.transform.eulerAngles = new Vector3(0, 0, 0);
                }
                else
                    if (angles.y > 60 && angles.y < 120)
                    {
                        CharacterObj.transform.eulerAngles = new Vector3(0, 90, 0);
                    }
                    else
                        if (angles.y > 150 && angles.y < 210)
                        {
                            CharacterObj.transform.eulerAngles = new Vector3(0, 180, 0);
                        }
        }		
		
        /// <summary>
        /// When the swipe reverses direction, the model is turned 180 degrees so that the four
        /// probes test the new facing. It is then turned back and "_rotated" is added to the
        /// animation name, so the probes must run between the two turns.
        /// </summary>
        protected override string IdentityAnimation(TouchHandler.TouchType touchType)
		{			
			bool rotated = false;
			string rotateKey = string.Empty;
		
		
			if (_movementDirection == MovementDirection.RIGHT && touchType == TouchHandler.TouchType.SWIPE_LEFT)
			{
			  CharacterObj.transform.RotateAround(CharacterObj.transform.position, new Vector3(0, 1, 0), 180);
			  _movementDirection = MovementDirection.LEFT;
			  rotated = true;
			}
			else
			if (_movementDirection == MovementDirection.LEFT && touchType == TouchHandler.TouchType.SWIPE_RIGHT)
			{
			  CharacterObj.transform.RotateAround(CharacterObj.transform.position, new Vector3(0, 1, 0), 180);
			  _movementDirection = MovementDirection.RIGHT;
			  rotated = true;
			}
		
		  
			bool testStraight = FellerFloorTest(GetFeller("Straight").FellerObject);
			bool test1StAbove = FellerFloorTest(GetFeller("1stAbove").FellerObject);
			bool test1StUnder = FellerFloorTest(GetFeller("1stUnder").FellerObject);
			bool test2NdUnder = FellerFloorTest(GetFeller("2ndUnder").FellerObject);			
				  
			if (rotated)
			{
			  CharacterObj.transform.RotateAround(CharacterObj.transform.position, new Vector3(0, 1, 0), 180);
			  rotateKey = "_rotated";
			}
		
			// An upward swipe always jumps. Otherwise the probe results choose the move: with
			// testStraight false and test1StUnder true, the result is MoveForward. When
			// testStraight and test1StAbove are both true, no branch matches and an empty string
			// is returned.
			if (touchType == TouchHandler.TouchType.SWIPE_UP)
			{
			  return "JumpUp" + rotateKey;
			}
			else
			if (!testStraight && test1StUnder)
			{
			  return "MoveForward" + rotateKey;
			}
			else
			if (!test1StAbove && testStraight)
			{
			  return "Move1stAbove" + rotateKey;
			}
			else
			if (test2NdUnder && !test1StUnder && !testStraight)
			{
			  return "Move1stUnder" + rotateKey;
			}
			else
			if (!test2NdUnder && !test1StUnder && !testStraight)
			{
			  return "MoveForward" + rotateKey;
			}
		
			return string.Empty;		
		}
	}
}
