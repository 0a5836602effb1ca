/*
 * Holds one finger's phase and positions as fed by Manager through the ProcessTouch methods. Each
 * method updates state and then raises its event. Began resets all three positions, and Moved
 * shifts the actual position into the previous one. End and Cancel only set the phase and ignore
 * the position passed in, so ActualPosition keeps the last moved value.
 */
using UnityEngine;

namespace valdetix.TouchManager
{
    public class TTouch
    {
        public delegate void OnTouchBeganHandler(TTouch touch);
        public delegate void OnTouchCanceledHandler(TTouch touch);
        public delegate void OnTouchEndedHandler(TTouch touch);
        public delegate void OnTouchMovedHandler(TTouch touch);

        private int _id = 0;
        private Vector2 _startingPos;
        private Vector2 _actualPos;
        private Vector2 _previousPos;

        public TouchPhase Phase { get; private set; }

        public int ID { get { return _id; } }

        public Vector2 StartPosition { get { return _startingPos; } }
        public Vector2 ActualPosition { get { return _actualPos; } }
        public Vector2 PreviousPosition { get { return _previousPos; } }
        /// <summary>
        /// This is the straight-line distance from the start, not the length of the path travelled.
        /// </summary>
        public float StartEndDelta { get { return Vector2.Distance(_startingPos, _actualPos); } }

        /// <summary>
        /// For example, moving from (0,0) to (6,8) is exactly 10, which does not count as dragged;
        /// (6,9) does.
        /// </summary>
        public bool Dragged { get { return StartEndDelta > 10; } }

        private event OnTouchBeganHandler OnTouchBegan;

        private event OnTouchMovedHandler OnTouchMoved;

        private event OnTouchEndedHandler OnTouchEnded;

        private event OnTouchCanceledHandler OnTouchCanceled;

        public TTouch(int id)
        {
            _id = id;
        }


        /// <summary>
        /// Handlers are added with +=, so registering the same one twice makes it run twice per
        /// event.
        /// </summary>
        public void SetOnTouchBeganHandler(OnTouchBeganHandler handler)
        {
            OnTouchBegan += handler;
        }

        public void SetOnTouchMovedHandler(OnTouchMovedHandler handler)
        {
            OnTouchMoved += handler;
        }

        public void SetOnTouchEndedHandler(OnTouchEndedHandler handler)
        {
            OnTouchEnded += handler;
        }

        public void SetOnTouchCanceledHandler(OnTouchCanceledHandler handler)
        {
            OnTouchCanceled += handler;
        }

        public float Angle
        {
            get 
            {
                // Gives the direction from the start to the current position in degrees, from -180
                // to 180, with 0 along +x. Straight up in y gives 90.
                return Mathf.Atan2(_actualPos.y - _startingPos.y, 
                    _actualPos.x - _startingPos.x) * Mathf.Rad2Deg;
            }
        }

        public void ProcessTouchBegan(Vector2 position)
        {
            Phase = TouchPhase.Began;

            _actualPos = position;
            // Resetting the start makes Dragged, StartEndDelta and Angle measure from this press.
            _startingPos = position;
            _previousPos = position;

            if (OnTouchBegan != null) OnTouchBegan(this);
        }

        public void ProcessTouchMoved(Vector2 position)
        {
            Phase = TouchPhase.Moved;

            _previousPos = _actualPos;
            _actualPos = position;

            if (OnTouchMoved != null) OnTouchMoved(this);
        }

        public void ProcessTouchEnd(Vector2 position)
        {
            // The position argument is not stored, so ActualPosition stays at the last Moved
            // value.
            Phase = TouchPhase.Ended;

            if (OnTouchEnded != null) OnTouchEnded(this);
        }

        public void ProcessTouchCanceled(Vector2 position)
        {
            Phase = TouchPhase.Canceled;

            if (OnTouchCanceled != null) OnTouchCanceled(this);
        }
    }
}
