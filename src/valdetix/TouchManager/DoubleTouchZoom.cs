/*
 * Tracks a two-finger pinch from the touch dictionary passed to AnalyzeTouches each frame. Exactly
 * two touches start it and record their screen distance. While both fingers have dragged, each
 * call stores the distance change since the last sample in Delta and calls the listener. Any other
 * touch count ends the pinch, zeroes Delta and reports ZoomingFinished.
 */
using UnityEngine;
using System.Collections.Generic;


namespace valdetix.TouchManager
{
    public class DoubleTouchZoom : MonoBehaviourExtend
    {

        private bool _active = false;

        private ZoomingListener _listener = null;

        [SerializeField]
        private float _speed = 0.1f;

        private float _previousDistance = 0.0f;
        private float _actualDistance = 0.0f;
        private float _delta = 0.0f;
        private bool _inProgress = false;

        public bool InProgress
        {
            get { return _inProgress; }
        }

        public bool Active
        {
            get { return _active; }
        }

        public float Delta
        {
            get { return _delta; }
        }

        public float Speed
        {
            get { return _speed; }
        }

        public void AnalyzeTouches(Dictionary<int, TTouch> touches)
        {
            if (!_active && touches.Count == 2)
            {
                // If processing runs in this same call, it measures against the distance just
                // sampled, giving a zero delta.
                StartZooming(touches);
            }
            else if (_active && touches.Count != 2)
            {
                EndZooming(touches);
            }

            if (_active && touches.Count == 2)
            {
                ProcessZooming(touches);
            }
        }

        public void SetListener(ZoomingListener listener)
        {
            _listener = listener;
        }

        private void StartZooming(Dictionary<int, TTouch> touches)
        {
            _active = true;
            _delta = 0.0f;

            _previousDistance = Distance(touches);
            _actualDistance = _previousDistance;

            if (_listener != null)
            {
                _listener.ZoomingActivated();
            }
        }

        private void ProcessZooming(Dictionary<int, TTouch> touches)
        {
            TTouch t1 = null;
            TTouch t2 = null;

            Touches(touches, ref t1, ref t2);

            // No sample is taken until both fingers are more than 10 units from where they began.
            // The first delta then includes all of the spread or pinch up to that point.
            if (!t1.Dragged || !t2.Dragged) return;

            _actualDistance = Distance(touches);
            // A positive value means the fingers spread apart. For example, 100 apart then 130
            // apart gives 30, and a later 120 gives -10.
            _delta = _actualDistance - _previousDistance;
            _previousDistance = _actualDistance;

            // The flag makes ZoomingProgressStarted fire once per gesture, ahead of the first
            // ZoomingInProgress.
            if (!_inProgress)
            {
                _inProgress = true;
                if (_listener != null)
                {
                    _listener.ZoomingProgressStarted();
                }
            }

            if (_listener != null) _listener.ZoomingInProgress();
        }

        private void EndZooming(Dictionary<int, TTouch> touches)
        {
            _delta = 0;
            _active = false;
            _inProgress = false;

            if (_listener != null)
            {
                _listener.ZoomingFinished();
            }
        }

        /// <summary>
        /// The first two entries in enumeration order are taken; t1 and t2 must come in null, and
        /// both are set only when there are at least two entries.
        /// </summary>
        private void Touches(Dictionary<int, TTouch> touches, ref TTouch t1, ref TTouch t2)
        {
            foreach (KeyValuePair<int, TTouch> touch in touches)
            {
                if (t1 == null)
                {
                    t1 = touch.Value;
                    continue;
                }

                if (t2 == null)
                {
                    t2 = touch.Value;
                    continue;
                }

                // Discard other touches
            }
        }

        private float Distance(Dictionary<int, TTouch> touches)
        {
            TTouch t1 = null;
            TTouch t2 = null;

            Touches(touches, ref t1, ref t2);

            // This is a straight-line distance in the same units as TTouch positions.
            return Vector2.Distance(t1.ActualPosition, t2.ActualPosition);
        }
    }
}
