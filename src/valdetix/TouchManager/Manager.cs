/*
 * Polls Input.touches every frame and keeps one TTouch per fingerId. It feeds each TTouch its
 * phase, and the TTouch calls back into the ProcessTouch methods here. Those forward first to the
 * HandledObjectsManager and then to the subclass's abstract OnTouch hooks. Touches that reached
 * Ended are dropped at the end of the frame. Start creates the dictionary, so it must run before
 * Update or Clear.
 */
using UnityEngine;
using System.Collections.Generic;

namespace valdetix.TouchManager
{
    public abstract class Manager : MonoBehaviourExtend
    {
        private Dictionary<int, TTouch> _touches = null;

        [SerializeField]
        private HandledObjectsManager _handledObjectsManager = null;

        protected virtual void Start()
        {
            _touches = new Dictionary<int, TTouch>();
        }

        public void Clear()
        {
            // Registered touches are forgotten without any end or cancel callbacks.
            _touches.Clear();
        }

        public abstract void OnTouchBegan(TTouch ttouch);
        public abstract void OnTouchEnded(TTouch ttouch);
        public abstract void OnTouchMoved(TTouch ttouch);
        public abstract void OnTouchCanceled(TTouch ttouch);

        /// <summary>
        /// Handled objects see each phase before the subclass hook does.
        /// </summary>
        protected virtual void ProcessTouchBegan(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchBegan(ttouch);
            OnTouchBegan(ttouch);
        }


        protected virtual void ProcessTouchMoved(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchMoved(ttouch);
            OnTouchMoved(ttouch);
        }

        protected virtual void ProcessTouchEnded(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchEnded(ttouch);
            OnTouchEnded(ttouch);
        }

        protected virtual void ProcessTouchCanceled(TTouch ttouch)
        {
            _handledObjectsManager.OnTouchCanceled(ttouch);
            OnTouchCanceled(ttouch);
        }

        protected virtual void Update()
        {
            for (int i = 0; i < Input.touches.Length; i++)
            {
                Touch touch = Input.touches[i];

                // A finger is registered only when it is seen in its Began phase. If its Began
                // frame is missed, it is never added.
                if (!_touches.ContainsKey(touch.fingerId) && touch.phase == TouchPhase.Began)
                {
                    TTouch ttouch = new TTouch(touch.fingerId);
                    // Registration happens before the second pass, so a finger's Began is
                    // delivered in the same frame it is registered.
                    ttouch.SetOnTouchBeganHandler(this.ProcessTouchBegan);
                    ttouch.SetOnTouchMovedHandler(this.ProcessTouchMoved);
                    ttouch.SetOnTouchEndedHandler(this.ProcessTouchEnded);
                    ttouch.SetOnTouchCanceledHandler(this.ProcessTouchCanceled);
                    AddTouch(ttouch);
                }
            }

            for (int i = 0; i < Input.touches.Length; i++)
            {
                // A finger still down when Clear ran is not registered and is skipped until it
                // lifts. Stationary touches are not forwarded.
                if (!_touches.ContainsKey(Input.touches[i].fingerId)) continue;
                TTouch ttouch = _touches[Input.touches[i].fingerId];
                Touch touch = Input.touches[i];

                if (touch.phase == TouchPhase.Began)
                {
                    ttouch.ProcessTouchBegan(touch.position);
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    ttouch.ProcessTouchMoved(touch.position);
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    ttouch.ProcessTouchEnd(touch.position);
                }
                else if (touch.phase == TouchPhase.Canceled)
                {
                    ttouch.ProcessTouchCanceled(touch.position);
                }
            }

            // Removes each Ended touch one at a time, restarting the enumeration after every
            // Remove because changing a Dictionary during foreach throws. Canceled entries are not
            // removed. A later Began with the same fingerId then reuses that TTouch, and
            // ProcessTouchBegan resets it.
            while (true)
            {
                bool elementRemoved = false;
                foreach (KeyValuePair<int, TTouch> touch in _touches)
                {
                    TTouch ttouch = touch.Value;

                    if (ttouch.Phase == TouchPhase.Ended)
                    {
                        _touches.Remove(touch.Key);
                        elementRemoved = true;
                        break;
                    }
                }

                if (!elementRemoved)
                {
                    break;
                }
            }
        }

        private void AddTouch(TTouch touch)
        {
            // Add throws on a duplicate ID, which the ContainsKey check in Update prevents.
            _touches.Add(touch.ID, touch);
        }
    }
}
