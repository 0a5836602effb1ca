/*
 * Background segment that asks for its successor and removes itself as the camera passes it. About
 * once a second Update checks the camera viewport. While the next segment is still due, the
 * trigger object coming into view broadcasts BG_GENERATE_NEXT_SEGMENT once. After that, the
 * segment destroys itself when its end object is well past the left edge.
 */
using UnityEngine;
using valdetix.Sys;

namespace Oblanix.Playground
{
    public class BgSegment : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private GameObject _triggerObj;
        [SerializeField]
        private GameObject _startObj;
        [SerializeField]
        private GameObject _endObj;

        private float _cooldownTime;
        private bool _generateNext = true;

        public GameObject StartObj { get { return _startObj; } }
        public GameObject EndObj { get { return _endObj; } }

        void Start()
        {
            _cooldownTime = Time.timeSinceLevelLoad;
        }

        private void Update()
        {
            // The checks run only after more than one second has passed since the last one.
            if (Time.timeSinceLevelLoad - _cooldownTime > 1.0f)
            {
                if (_generateNext)
                {
                    if (TriggerForGenerateOnScreen())
                    {
                        MessengerGlobal<BgSegment>.Broadcast("BG_GENERATE_NEXT_SEGMENT", this);
                        _generateNext = false;
                    }
                }
                else
                {
                    if (EndPointOutOfScreen())
                    {
                        Destroy(gameObject);
                    }
                }
                _cooldownTime = Time.timeSinceLevelLoad;
            }
        }

        private bool EndPointOutOfScreen()
        {
            float viewportXPercentage = Camera.main.WorldToViewportPoint(_endObj.transform.position).x;
            // Viewport x is 0 at the left edge and 1 at the right, so -0.3 is 30% of a screen
            // width past the left edge.
            return viewportXPercentage < -0.3f;
        }

        private bool TriggerForGenerateOnScreen()
        {
            float trViewportXPercentage = Camera.main.WorldToViewportPoint(_triggerObj.transform.position).x;
            if (trViewportXPercentage > 0.0f && trViewportXPercentage < 1.0f)
            {
                return true;
            }
            return false;
        }
    }
}
