/*
 * Countdown started by a PLAYER_DOCK_ACTIVATED message that names the trigger cube. It records the
 * start time, and a per-frame coroutine clears InProgress once the duration has passed. With
 * _computeDuration set, that automatic stop is off and the countdown ends only when the message
 * names the Cube on this object.
 */
using System.Collections;
using valdetix.Sys;
using UnityEngine;

namespace Oblanix.Playground.Cubes.Extended
{
    public class TriggeredCountdown : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private Cube _triggerCube;

        [SerializeField]
        private bool _computeDuration;
        /// <summary>
        /// Guards OnDestroy, so a component destroyed before Start does not remove a listener it
        /// never added.
        /// </summary>
        private bool _startCalled = false;

        [SerializeField]
        private float _duration = 1;
        private Cube _ownerCube;

        // ===========================================================
        // Public Properties
        // ===========================================================
        public bool InProgress { get; private set; }
        public float ActualCount
        {
            get
            {
                // Seconds left: 0.3 when started at 10.0 with duration 1 and read at 10.7. It goes
                // negative after the deadline and does not freeze when the countdown stops.
                return this.StartTime + _duration - Time.timeSinceLevelLoad;
            }
        }
        public float StartTime { get; private set; }
        public float StopTime { get; private set; }

        public float Duration
        {
            get
            {
                return this._duration;
            }
        }

        // ===========================================================
        // Private Methods
        // ===========================================================

        private void Start()
        {
            this.InProgress = false;
            this.StartTime = 0.0f;
            this.StopTime = 0.0f;

            if (this._computeDuration)
                this._ownerCube = GetComponent<Cube>();

            MessengerGlobal<Cube>
                .AddListener("PLAYER_DOCK_ACTIVATED", TriggerActivation);

            this._startCalled = true;
        }

        private void OnDestroy()
        {
            if (this._startCalled)
                MessengerGlobal<Cube>
                    .RemoveListener("PLAYER_DOCK_ACTIVATED", TriggerActivation);
        }

        private void TriggerActivation(Cube cube)
        {
            if (cube == _triggerCube)
            {
                this.InProgress = true;

                this.StartTime = Time.timeSinceLevelLoad;
                // Another trigger while running resets StartTime and starts a second coroutine;
                // both run until InProgress clears.
                StartForkCoroutine(this.CountingCoroutine());
            }

            // When the owner cube is also the trigger cube, this clears InProgress right after the
            // start above.
            if (_computeDuration)
                if (cube == this._ownerCube)
                    this.InProgress = false;
        }

        private IEnumerator CountingCoroutine()
        {
            while (this.InProgress)
            {
                if (this.StartTime + _duration < Time.timeSinceLevelLoad)
                    if (!this._computeDuration)
                    {
                        this.InProgress = false;
                        // StopTime is set only on this automatic stop.
                        this.StopTime = Time.timeSinceLevelLoad;
                    }

                yield return null;
            }
        }
    }
}
