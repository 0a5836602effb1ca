/*
 * Names the click, double-click, touch and touch-over input events as string constants, so senders
 * and listeners share one spelling.
 */
using UnityEngine;

namespace valdetix.Ctrl
{
    public class EventsCtrl
    {
        public const string Click = "Click";
        public const string DoubleClick = "DoubleClick";
        public const string TouchStart = "TouchStart";
        public const string TouchEnd = "TouchEnd";
        public const string TouchOverStart = "TouchOverStart";
        public const string TouchOverEnd = "TouchOverEnd";
    }
}
