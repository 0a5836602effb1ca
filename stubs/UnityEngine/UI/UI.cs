// Stand-in for the Unity engine: Canvas and UnityEngine.UI (headless; the host reads the texts and
// presses the buttons).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour { }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic { }

    public class Button : UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A finger's press and release on the button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any click invokes onClick here; Unity's Button also requires the left pointer
            // button.
            if (IsActive() && interactable) onClick.Invoke();
        }

        public bool IsActive() { return isActiveAndEnabled; }
    }

    // A drag moves the content; released, it coasts on with a velocity that dies away.
    public class ScrollRect : UIBehaviour
    {
        public Transform content;
        public bool horizontal = true;
        public bool vertical;
        public float decelerationRate = 0.135f;
        public Vector2 velocity { get; set; }

        bool _dragging;
        Vector2 _lastDelta;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
            velocity = Vector2.zero;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 delta = new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f);
            // Content moves by the raw pointer delta with no limit; Unity's ScrollRect keeps it
            // within the viewport with elastic or clamped movement.
            content.position += (Vector3)delta;
            _lastDelta = delta;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
            velocity = Time.unscaledDeltaTime > 0f ? _lastDelta / Time.unscaledDeltaTime : Vector2.zero;
            _lastDelta = Vector2.zero;
        }

        void LateUpdate()
        {
            if (_dragging || content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (velocity.sqrMagnitude < 1f) { velocity = Vector2.zero; return; }
            content.position += (Vector3)(velocity * dt);
            velocity *= (float)Math.Pow(decelerationRate, dt);
        }
    }
}
