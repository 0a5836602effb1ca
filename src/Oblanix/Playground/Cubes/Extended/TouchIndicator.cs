/*
 * Shows the timing window of a TimeTriggeredMovement. Start sizes the red and transparent pieces
 * from the countdown's duration and the green piece from the allowed time delta, then hides the
 * container. Update shows the container once the countdown starts and shrinks the transparent
 * piece as time runs out. It freezes that piece when the movement reports a touch through its
 * event.
 */
using Oblanix.Entities.ExplicitActions.Movements;
using UnityEngine;

namespace Oblanix.Playground.Cubes.Extended
{
    public class TouchIndicator : valdetix.MonoBehaviourExtend
    {
        // =======================================
        // Serialize Fields
        // =======================================

        [SerializeField]
        private TriggeredCountdown _countDown;

        [SerializeField]
        private TimeTriggeredMovement _timeTriggeredMovement;

        [SerializeField]
        private GameObject _container;

        [SerializeField]
        private GameObject _green;

        [SerializeField]
        private GameObject _redOutside;

        [SerializeField]
        private GameObject _transparent;

        [SerializeField]
        private float _sizeFactor = 5;
        // =======================================
        // One Second Props
        // =======================================
        private bool _inProgress = false;
        /// <summary>
        /// Set by the movement's touch event; stops further changes to the transparent piece.
        /// </summary>
        private bool _stopped = false;

        private void Start()
        {
            _timeTriggeredMovement.SetOnTouchHandledEvent(OnTouchHandled);
            this._stopped = false;

            // Each piece grows from its current Y and Z scale by seconds times _sizeFactor, while
            // X is flattened to 0.1. For example, a 1 s countdown with factor 5 adds 5. The red
            // piece is optional; the others must be assigned.
            if (this._redOutside != null)
                this._redOutside.transform.localScale = new Vector3(0.1f,
                                                                    this._redOutside.transform.localScale.y + this._countDown.Duration * _sizeFactor,
                                                                    this._redOutside.transform.localScale.z + this._countDown.Duration * _sizeFactor);

            this._transparent.transform.localScale = new Vector3(0.1f,
                                                                this._transparent.transform.localScale.y + this._countDown.Duration * _sizeFactor,
                                                                this._transparent.transform.localScale.z + this._countDown.Duration * _sizeFactor);

            this._green.transform.localScale = new Vector3(0.1f,
                                                            this._green.transform.localScale.y + this._timeTriggeredMovement.AllowedTimeDelta * _sizeFactor,
                                                            this._green.transform.localScale.z + this._timeTriggeredMovement.AllowedTimeDelta * _sizeFactor);
            
            this._container.SetActive(false);
        }

        private void OnTouchHandled()
        {
            this._stopped = true;
        }

        private void Update()
        {
            // _inProgress latches, so the container stays visible after the countdown ends and
            // Update keeps following the time.
            if (this._countDown.InProgress)
                if (!_inProgress)
                {
                    _inProgress = true;
                    _container.SetActive(true);
                }

            if (_inProgress && !_stopped)
            {
                // ActualCount keeps falling after the deadline. With factor 5, 0.3 s left gives
                // 2.5 and 0 gives 1; from -0.2 on, the clamp holds the scale at 0.
                float percentual = 1 + this._countDown.ActualCount * _sizeFactor;

                if (percentual < 0)
                    percentual = 0;

                this._transparent.transform.localScale = new Vector3(0.1f,
                                                                    percentual,
                                                                    percentual);
            }
        }
    }
}
