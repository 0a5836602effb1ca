/*
 * Singleton that routes each TOUCH_HANDLED message to one registered TimeTriggeredMovement.
 * Movements add themselves in their Start, and the first AddMovement subscribes to the message. On
 * a touch, the movement whose countdown is running and started earliest receives it and is dropped
 * from the list. Each movement therefore gets at most one touch through here.
 */
using System.Collections.Generic;
using TouchHandler = Oblanix.Common.TouchHandler;
using valdetix.Sys;
using UnityEngine;

namespace Oblanix.Entities.ExplicitActions.Movements
{
    public class TimeTriggeredMovementsCtrl : Singleton<TimeTriggeredMovementsCtrl>
    {
        // ===========================================================
        // Public Methods
        // ===========================================================
        public void AddMovement(TimeTriggeredMovement timeTriggeredMovement)
        {
            // =======================================
            // Message registering
            // =======================================
            if (!_messageRegistered)
            {
                // Registering once keeps a single subscription however many movements are added;
                // UnregisterMessages clears the flag, so a later AddMovement subscribes again.
                MessengerGlobal<TouchHandler.TouchType>
                    .AddListener("TOUCH_HANDLED", TouchHandled);

                _messageRegistered = true;
            }

            // =======================================
            // Movements processing
            // =======================================
            if (this._timeTriggeredMovements == null)
                this._timeTriggeredMovements = new List<TimeTriggeredMovement>();

            this._timeTriggeredMovements.Add(timeTriggeredMovement);
        }

        public void UnregisterMessages()
        {
            if (_messageRegistered)
            {
                MessengerGlobal<TouchHandler.TouchType>
                    .RemoveListener("TOUCH_HANDLED", TouchHandled);

                _messageRegistered = false;
            }
        }

        // ===========================================================
        // Private Methods
        // ===========================================================

        private void TouchHandled(TouchHandler.TouchType touchType)
        {
            if (this._timeTriggeredMovements == null)
                this._timeTriggeredMovements = new List<TimeTriggeredMovement>();

            if (this._timeTriggeredMovements.Count == 0)
                return;

            // Starting at float.MaxValue lets any running countdown win the first comparison; the
            // strict less-than keeps the earlier list entry when start times are equal.
            float earliestStartTime = float.MaxValue;
            TimeTriggeredMovement toProcessMovement = null;

            for (int i = 0; i < _timeTriggeredMovements.Count; i++)
            {
                if (this._timeTriggeredMovements[i].Countdown.StartTime < earliestStartTime)
                {
                    // Movements whose countdown is not running are skipped; if none is running,
                    // the touch is dropped and the list stays unchanged.
                    if (this._timeTriggeredMovements[i].Countdown.InProgress)
                    {
                        earliestStartTime = this._timeTriggeredMovements[i].Countdown.StartTime;
                        toProcessMovement = this._timeTriggeredMovements[i];
                    }
                }
            }

            if (toProcessMovement != null)
            {
                toProcessMovement.TouchHandled(touchType);
                // Removal follows delivery, so a movement cannot be picked again by a later touch.
                _timeTriggeredMovements.Remove(toProcessMovement);
            }
        }

        private List<TimeTriggeredMovement> _timeTriggeredMovements;
        private bool _messageRegistered = false;
    }
}
