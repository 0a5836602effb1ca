/*
 * Touch-to-start panel: a button press broadcasts TOUCH_BEGAN at Vector3.zero, and release
 * broadcasts SIMULATED_TOUCH_MESSAGE with -1. Once hidden, it destroys its own object.
 */
using UnityEngine;

using valdetix;

namespace UI
{
    public class TouchToStartUI : UIPanel
    {
        public void ProcessStartButtonBegan()
        {
            MessengerGlobal<Vector3>.Broadcast("TOUCH_BEGAN", Vector3.zero);
        }

        public void ProcessStartButtonEnded()
        {
            MessengerGlobal<int>.Broadcast("SIMULATED_TOUCH_MESSAGE", -1);
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();
            Destroy(gameObject);
        }
    }
} // namespace UI
