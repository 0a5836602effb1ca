/*
 * Turns pointer press, drag and release events into global messages. A press records the start
 * point and broadcasts TOUCH_BEGAN, and drags move the current point. A release classifies the
 * stroke by length and bearing as a tap or one of four swipes and broadcasts TOUCH_HANDLED, plus
 * FIRST_TOUCH_PERFORMED on the first release only. All of these share one TouchInfo, so a
 * simulated touch or the test loop classifies whatever stroke was stored last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

using System.Collections;
using System;
using valdetix;

namespace Oblanix.Common
{
	public class TouchHandler : MonoBehaviourExtend
	{
		/// <summary>
		/// Other code broadcasts this name with an int to fake a release; the int is ignored and
		/// the stored stroke is classified again.
		/// </summary>
		public const string SIMULATED_TOUCH_MESSAGE	= "SIMULATED_TOUCH_MESSAGE";
		public bool FirstTouchPerformed {get; private set;}
        
        [SerializeField]
        private bool _testingCrazyTouch;
        
        private TouchInfo _touchInfo;
		private bool _doCrazyTouch = false;

        /// <summary>
        /// Minimum stroke length in pixels for a swipe: 7% of screen height, truncated, so a height
        /// of 1080 gives 75, and anything shorter is a tap.
        /// </summary>
        private int _maxTouchDistance;
        
        public enum TouchType
        {
            TOUCH,
            SWIPE_LEFT,
            SWIPE_RIGHT,
            SWIPE_UP,
            SWIPE_DOWN,
            UNDEFINED
        }

        [SerializeField]
        private bool _swipeLeftEnabled = true;

        [SerializeField]
        private bool _swipeRightEnabled = true;

        [SerializeField]
        private bool _swipeDownEnabled = true;

        [SerializeField]
        private bool _swipeUpEnabled = true;
        
        /// <summary>
        /// Holds one stroke's screen points: Reset sets them on press, and Update moves the current
        /// point on drag and release.
        /// </summary>
        private class TouchInfo
        {
            public Vector2 ObjectPosition;
            public Vector2 PointerStartPosition;
            public Vector2 PointerActualPosition;
            
            public TouchInfo(){}
            
            public float Angle()
            {
                Vector2 startOffset = PointerStartPosition - ObjectPosition;
                Vector2 endOffset = PointerActualPosition - ObjectPosition;
                
                // Both vectors are taken from ObjectPosition, which Reset sets to the press point,
                // so startOffset is zero and its Atan2 term is 0; the result is the bearing of the
                // end point from the press point, clockwise from screen up.
                float angle = Mathf.Atan2(endOffset.x, endOffset.y) - Mathf.Atan2(startOffset.x, startOffset.y);

                // Atan2 returns values in (-π, π], so wrapping negatives gives 0 to 360 degrees,
                // with 0 up and 90 right. An offset of (-10, 0) gives -π/2, which wraps to 270,
                // meaning left.
                if(angle < 0)
                    angle += 2 * Mathf.PI;
                
                angle *= Mathf.Rad2Deg;
                
                return angle;
            }
            
            public void Update(PointerEventData data)
            {
                PointerActualPosition = data.position;
            }
            
            public void Reset(PointerEventData data, GameObject hexArrow)
            {
                ObjectPosition = data.position;
                PointerStartPosition = data.position;
                PointerActualPosition = data.position;
            }
        }
        
        private void Awake()
        {
            _maxTouchDistance = (int)(Screen.height * 0.07f);
            FirstTouchPerformed = false;
        }
        
		void Start () 
		{
		    _touchInfo = new TouchInfo();

            if(_testingCrazyTouch)
            {
                StartForkCoroutine(CrazyTouchCoroutine());
            }
			
			// Removed in OnDestroy, so the listener does not outlive this component.
			MessengerGlobal<int>.AddListener(SIMULATED_TOUCH_MESSAGE, SimulateTouch);
		}

		void OnDestroy()
		{
			MessengerGlobal<int>.RemoveListener(SIMULATED_TOUCH_MESSAGE, SimulateTouch);
		}

		void SimulateTouch(int value)
		{
			SendPointerUpMessages();
		}
		
		void Update()
		{
    		// The coroutine sets this flag after its short wait, and restarting it from here keeps
    		// the test loop running frame after frame.
    		if(_doCrazyTouch)
    		{
    		    StartForkCoroutine(CrazyTouchCoroutine());
                _doCrazyTouch = false;
    		}
		}

		public void PointerDown(BaseEventData data)
		{
		    var pointerData = data as PointerEventData;
		    _touchInfo.Reset(pointerData, this.gameObject);

		    SendPointerDownMessages();
		}

		public void PointerUp(BaseEventData data)
		{
		    var pointerData = data as PointerEventData;
		    _touchInfo.Update(pointerData);
            
		    SendPointerUpMessages();
		}
		
		public void Drag(BaseEventData data)
		{
		    var pointerData = data as PointerEventData;
		    _touchInfo.Update(pointerData);
		}
		
		/// <summary>
		/// Distance is checked first, so short strokes are taps whatever their angle. Otherwise
		/// 90-degree sectors centred on each axis pick the swipe, with exactly 45 counting as up
		/// and 135 as right. A disabled direction yields TOUCH, and UNDEFINED comes back only for
		/// an angle that fits no sector, such as NaN.
		/// </summary>
		private TouchType IdentifyTouchType(float angle)
		{
            var distance = Vector2.Distance(_touchInfo.PointerStartPosition, _touchInfo.PointerActualPosition);

            if(distance < _maxTouchDistance)
                return TouchType.TOUCH;
            else if((angle > 315f && angle <= 360f) || (angle >= 0f && angle <= 45f))
            {
                return (_swipeUpEnabled) ? TouchType.SWIPE_UP : TouchType.TOUCH;
            }
            else if(angle > 45f && angle <= 135f)
            {
                return (_swipeRightEnabled) ? TouchType.SWIPE_RIGHT : TouchType.TOUCH;
            }
            else if(angle > 135 && angle <= 225f)
            {
                return (_swipeDownEnabled) ? TouchType.SWIPE_DOWN : TouchType.TOUCH;
            }
            else if(angle > 225f && angle <= 315)
            {
                return (_swipeLeftEnabled) ? TouchType.SWIPE_LEFT : TouchType.TOUCH;
            }

		    return TouchType.UNDEFINED;
		}
		
		private void SendPointerUpMessages()
		{
            MessengerGlobal<TouchType>.Broadcast("TOUCH_HANDLED", IdentifyTouchType(_touchInfo.Angle()));
		    
            if(!FirstTouchPerformed)
            {
                MessengerGlobal<TouchType>.Broadcast("FIRST_TOUCH_PERFORMED", IdentifyTouchType(_touchInfo.Angle()));
                // Set after the broadcast, so FIRST_TOUCH_PERFORMED listeners still read false
                // here.
                FirstTouchPerformed = true;
            }
		}
		
		private void SendPointerDownMessages()
		{
		    // The Vector2 start point becomes a Vector3 with z = 0.
		    MessengerGlobal<Vector3>.Broadcast("TOUCH_BEGAN", _touchInfo.PointerStartPosition);
		}
		
		private IEnumerator CrazyTouchCoroutine()
		{
		    SendPointerUpMessages();

		    // Waits 0 to 0.01 seconds before handing off to Update, which starts the next round.
		    yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 0.01f));
            _doCrazyTouch = true;
        }
	}
}
