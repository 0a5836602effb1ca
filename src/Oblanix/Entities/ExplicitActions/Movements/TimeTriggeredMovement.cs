/*
 * Movement whose animation list depends on when the player touched, relative to a
 * TriggeredCountdown on the same object. Start fetches the countdown and registers with
 * TimeTriggeredMovementsCtrl, which forwards a touch to TouchHandled. TouchHandled records the
 * time left on the countdown once. Process later plays the success list if that time is within
 * AllowedTimeDelta of zero, and the fail list otherwise.
 */
using System.Collections.Generic;
using TouchHandler = Oblanix.Common.TouchHandler;
using valdetix.Sys;
using Oblanix.Playground.Cubes.Extended;
using UnityEngine;

namespace Oblanix.Entities.ExplicitActions.Movements
{
    [RequireComponent(typeof(TriggeredCountdown))]
    public class TimeTriggeredMovement : Movement
    {
        /// <summary>
        /// Means no touch has been recorded; its absolute value 999 fails the check unless
        /// AllowedTimeDelta is at least 999.
        /// </summary>
        private const float UNDEFINED_HANDLED_COUNTDOWN = -999;

        public delegate void OnTouchHandledDelegate();
        private event OnTouchHandledDelegate OnTouchHandled;
        public void SetOnTouchHandledEvent(OnTouchHandledDelegate action)
        {
            OnTouchHandled += action;
        }

        [SerializeField]
        private float _allowedTimeDelta = 0.5f;
        private float _touchHandledCountdown = UNDEFINED_HANDLED_COUNTDOWN;
        private TriggeredCountdown _countdown;
        // ===========================================================
        // Public Properties
        // ===========================================================
        public float AllowedTimeDelta
        {
            get
            {
                return _allowedTimeDelta;
            }
        }

        public TriggeredCountdown Countdown
        {
            get
            {
                return _countdown;
            }
        }
        // ===========================================================
        // Public Methods
        // ===========================================================
        public void TouchHandled(TouchHandler.TouchType touchType)
        {
            if (_countdown.InProgress)
                if (_touchHandledCountdown == UNDEFINED_HANDLED_COUNTDOWN)
                {
                    // Only the first touch during the countdown is stored and its listeners fired;
                    // later touches are ignored. ActualCount is seconds left, for example 0.3 when
                    // touched 0.7 s into a 1 s countdown.
                    _touchHandledCountdown = _countdown.ActualCount;

                    if (OnTouchHandled != null)
                        OnTouchHandled();
                }
        }

        public bool CountdownValidationTest()
        {
            float touchHandledDelta = Mathf.Abs(_touchHandledCountdown);
            // Passes when the touch falls within AllowedTimeDelta seconds either side of the
            // countdown's end; with 0.5, remaining times of 0.3 or -0.2 pass and 0.8 fails.
            return touchHandledDelta <= _allowedTimeDelta;
        }
        // ===========================================================
        // Private Methods
        // ===========================================================

        protected override List<string> GetAnimationsListForExecute()
        {
            if (!CountdownValidationTest()) return FailAnimationsList;

            return SuccessAnimationsList;            
        }

        private void Start()
        {
            this._countdown = GetComponent<TriggeredCountdown>();

            // =======================================
            // Communicate this action to the TimeTriggeredMovementCtrl
            // =======================================
            TimeTriggeredMovementsCtrl.Instance.AddMovement(this);
        }
    }
}
