/*
 * Movement that plays its animation queue with a configurable generic-animation flag, and
 * broadcasts even when the queue is empty.
 */
using Oblanix.Entities.Characters;
using UnityEngine;

namespace Oblanix.Entities.ExplicitActions.Movements
{
    public class AutomaticMovement : Movement
    {
        /// <summary>
        /// Sent as the broadcast's third argument; Movement always sends false there.
        /// </summary>
        [SerializeField]
        private bool _useGenericAnimation = true;
        // =================================================================
        // PUBLIC METHODS
        // =================================================================
        public bool GenericAnimationEnabled
        {
            get
            {
                return _useGenericAnimation;
            }

            protected set
            {
                this._useGenericAnimation = value;
            }
        }
        #region Movement implementation

        /// <summary>
        /// Each call broadcasts the head of the queue and removes it. The call that finds the queue
        /// empty still broadcasts, with an empty name, and then marks the action executed. With
        /// ["Jump"], the first call sends "Jump" and the second sends "" and finishes.
        /// </summary>
        public override void Process()
        {
            // =======================================
            // Control if this action have been executed
            // =======================================
            if (Executed) return;

            // =======================================
            // Access the target animator through the character
            // =======================================
            Character targetCharacter = GetComponentInChildren<Character>();
            string toPerformAnimation = string.Empty;
            if (AnimationsForExecute.Count > 0)
                toPerformAnimation = AnimationsForExecute[0];

            MessengerGlobal<Character, string, bool>
                .Broadcast("CHARACTER_ANIMATION_TRIGGER_FIRED", targetCharacter, toPerformAnimation, GenericAnimationEnabled);

            if (AnimationsForExecute.Count > 0)
                AnimationsForExecute.RemoveAt(0);
            else
                Executed = true;
        }

        #endregion
    }
}
