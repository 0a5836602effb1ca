/*
 * Action that broadcasts TIME_SCALE with its scale, lerp factor and duration the first time it is
 * processed. When _onlyOnSuccessedAction is set and a TimeTriggeredMovement is on the same object,
 * the broadcast is sent only if that movement's timing check passes. With no such movement it is
 * always sent.
 */
using System;
using Oblanix.Entities.ExplicitActions.Movements;
using UnityEngine;

namespace Oblanix.Entities.ExplicitActions
{
    public class TimeScale : Action
    {
        [SerializeField]
        private float _scale = 1;
        [SerializeField]
        private float _lerpFactor = 10;
        [SerializeField]
        private float _duration = 1;

        [SerializeField]
        private bool _onlyOnSuccessedAction = true;

        // ===========================================================
        // Public Methods
        // ===========================================================

        public override void Process()
        {
            if (!Executed)
            {
                // =======================================
                // Communicate the timescale change
                // =======================================
                bool sendMessage = true;

                if (_onlyOnSuccessedAction)
                {
                    // =======================================
                    // Access the time triggered movement, if any
                    // =======================================
                    TimeTriggeredMovement timeTriggeredMovement = GetComponent<TimeTriggeredMovement>();

                    // =======================================
                    // Control the time status about the time triggered movement
                    // =======================================
                    if (timeTriggeredMovement != null)
                        if (!timeTriggeredMovement.CountdownValidationTest())
                            sendMessage = false;
                }

                if (sendMessage)
                    MessengerGlobal<float, float, float>
                        .Broadcast("TIME_SCALE", _scale, _lerpFactor, _duration);
            }

            // Runs even when the broadcast was suppressed, so the action is marked executed and a
            // failed timing check is never retried.
            base.Process();
        }
    }
}
