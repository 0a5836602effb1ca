/*
 * Tracks a two-finger twist from the touch dictionary passed to AnalyzeTouches each frame. When
 * exactly two touches appear, the gesture starts and records a baseline angle. While both fingers
 * have dragged, each call stores the signed change since the last sample in Delta and notifies the
 * listener. Any other touch count ends the gesture and zeroes Delta. Speed is only exposed here
 * and is not applied to Delta.
 */
using UnityEngine;
using System.Collections.Generic;


namespace valdetix.TouchManager
{
    public class DoubleTouchRotator : MonoBehaviourExtend
    {
        private bool _active = false;

        private RotatorListener _listener = null;

        [SerializeField]
        private float _speed = 10.0f;

        private float _previousAngle = 0.0f;
        private float _actualAngle = 0.0f;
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

        /// <summary>
        /// When two touches first appear, start and process run in the same call. Any processing
        /// then measures against the angle just sampled, so its delta is zero.
        /// </summary>
        public void AnalyzeTouches(Dictionary<int, TTouch> touches)
        {
            if (!_active && touches.Count == 2)
            {
                StartRotation(touches);
            }
            else if (_active && touches.Count != 2)
            {
                EndRotation(touches);
            }

            if (_active && touches.Count == 2)
            {
                ProcessRotation(touches);
            }
        }

        public void SetListener(RotatorListener listener)
        {
            _listener = listener;
        }

        private void StartRotation(Dictionary<int, TTouch> touches)
        {
            _active = true;
            _delta = 0.0f;

            // This is the baseline for the first processed frame; it stays fixed until both
            // fingers have dragged.
            _previousAngle = Angle(touches);
            _actualAngle = _previousAngle;

            if (_listener != null)
            {
                _listener.RotatorActivated();
            }
        }

        private void ProcessRotation(Dictionary<int, TTouch> touches)
        {
            TTouch t1 = null;
            TTouch t2 = null;

            Touches(touches, ref t1, ref t2);

            // Until both fingers are more than 10 units from their start points, nothing is
            // sampled. The first delta after that therefore covers all of the twist since
            // StartRotation.
            if (!t1.Dragged || !t2.Dragged) return;

            _actualAngle = Angle(touches);
            // The difference is wrapped into -180..180, so going from 359 to 1 degrees gives 2.
            _delta = _actualAngle - _previousAngle;
            if (_delta > 180.0f) _delta -= 360.0f; else if (_delta < -180.0f) _delta += 360.0f;
            // Each delta is relative to the previous sample, not to the gesture start, so Delta is
            // a per-frame change.
            _previousAngle = _actualAngle;

            // This runs once per gesture: RotatorProgressStarted fires before the first
            // RotationInProgress, and EndRotation clears the flag.
            if (!_inProgress)
            {
                _inProgress = true;
                if (_listener != null)
                {
                    _listener.RotatorProgressStarted();
                }
            }

            if (_listener != null) _listener.RotationInProgress();
        }

        private void EndRotation(Dictionary<int, TTouch> touches)
        {
            // Delta is zeroed so that a caller polling it after release sees no leftover turn.
            _delta = 0;
            _active = false;
            _inProgress = false;

            if (_listener != null)
            {
                _listener.RotationFinished();
            }
        }

        /// <summary>
        /// Takes the first two entries in dictionary enumeration order, and t1 and t2 must be null
        /// on entry. With fewer than two entries one stays null, so callers use it only when Count
        /// is 2.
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
            }
        }

        /// <summary>
        /// Places the finger-to-finger vector on the XZ plane, measures its unsigned angle from +X,
        /// signs it by the cross product's Y and maps negatives into 0..360. For example, a screen
        /// vector (0,10) gives 90, and (0,-10) gives -90, which becomes 270.
        /// </summary>
        private float Angle(Dictionary<int, TTouch> touches)
        {
            TTouch t1 = null;
            TTouch t2 = null;

            Touches(touches, ref t1, ref t2);

            Vector3 fv = new Vector3((t2.ActualPosition - t1.ActualPosition).x, 0, (t2.ActualPosition - t1.ActualPosition).y);
            Vector3 ref1 = new Vector3(1, 0, 0);
            
            float fAngle = Vector3.Angle(fv, ref1);

            fAngle *= Mathf.Sign(Vector3.Cross(fv, ref1).y);

            fAngle = (fAngle < 0) ? fAngle + 360 : fAngle;

            return fAngle;
        }
    }
}
