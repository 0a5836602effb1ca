/*
 * Holds the selection and highlight state of one touchable object, driven by calls from
 * HandledObjectsManager. In TOUCH_BEGAN_REACTION mode, each touch down toggles selection. In
 * TOUCH_ENDED_REACTION mode, a press highlights, moves track whether the finger is still over the
 * object, and the release selects or deselects depending on _freshSelect. Every highlight change
 * goes through HighlightEnabled, which shows the highlight object and notifies the subclass and
 * the callback. Select and Deselect called from code skip the Selected and Deselected hooks and
 * the OnSelected event.
 */
using UnityEngine;

namespace valdetix.TouchManager
{
    public class Selectable : MonoBehaviourExtend
    {

        public enum SelectionMode
        {
            TOUCH_BEGAN_REACTION,
            TOUCH_ENDED_REACTION
        }

        public delegate void OnSelectedHandler(Selectable selectable);
        public delegate void OnDeselectedHandler(Selectable selectable);
        public delegate void OnDeselectedByCodeHandler(Selectable selectable);
        public delegate void OnHighlightEnabledEvent(Selectable selectable, bool enabled);

        private bool _highlightEnabled = false;

        private bool _disabled = false;

        [SerializeField]
        private GameObject _highlightObj;

        [SerializeField]
        private bool _ignoreTouchManager;

        [SerializeField]
        private SelectionMode _selectionMode = SelectionMode.TOUCH_ENDED_REACTION;

        /// <summary>
        /// When true, the next TOUCH_ENDED_REACTION release selects. When false, the release
        /// deselects if the object is currently selected.
        /// </summary>
        private bool _freshSelect = true;

        private event OnSelectedHandler OnSelected;

        private event OnDeselectedHandler OnDeselected;

        private event OnDeselectedByCodeHandler OnDeselectedByCode;

        private event OnHighlightEnabledEvent OnHighlightEnabledCallback;

        public bool TouchManagerIgnored
        {
            get { return _ignoreTouchManager; }
            set { _ignoreTouchManager = value; }
        }

        public void SetOnSelectedHandler(OnSelectedHandler handler)
        {
            OnSelected += handler;
        }

        public void SetOnDeselectedHandler(OnDeselectedHandler handler)
        {
            OnDeselected += handler;
        }

        public void SetOnDeselectedByCodeHandler(OnDeselectedByCodeHandler handler)
        {
            OnDeselectedByCode += handler;
        }

        public void SetOnHighlightEnabledHandler(OnHighlightEnabledEvent handler)
        {
            OnHighlightEnabledCallback += handler;
        }

        public bool IsSelected { get; private set; }

        public bool Disabled
        {
            get { return _disabled; }
            set 
            {
                _disabled = value;
                // Disabling clears selection and highlight without raising OnDeselected or calling
                // Deselected.
                if (_disabled && IsSelected)
                {
                    IsSelected = false;
                    HighlightEnabled(IsSelected);
                }
            }
        }

        public void Select()
        {
            if (IsSelected) return;

            HighlightEnabled(true);
            IsSelected = true;
            // Clearing _freshSelect means a later tap-release on this object deselects it.
            _freshSelect = false;
        }

        public void Deselect()
        {
            if (!IsSelected) return;

            HighlightEnabled(false);
            IsSelected = false;
            _freshSelect = false;

            if (OnDeselectedByCode != null) OnDeselectedByCode(this);
        }

        public virtual void TouchBegan(TTouch ttouch, Transform newObj)
        {
            if (Disabled) return;

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    // An object that is already highlighted keeps _freshSelect false, so releasing
                    // on it deselects it. An unhighlighted object is marked to be selected on
                    // release.
                    if (newObj == this.transform && !_highlightEnabled)
                    {
                        HighlightEnabled(true);
                        _freshSelect = true;
                    }
                    break;
                case SelectionMode.TOUCH_BEGAN_REACTION:
                    // Each press flips selection, and the matching event fires before the Selected
                    // or Deselected hook.
                    if (!IsSelected)
                    {
                        if (OnSelected != null) OnSelected(this);
                        Selected();
                        IsSelected = true;
                    }
                    else
                    {
                        if (OnDeselected != null) OnDeselected(this);
                        Deselected();
                        IsSelected = false;
                    }
                    HighlightEnabled(IsSelected);
                    break;
            }

            OnTouchBegan(ttouch);
        }

        public virtual void TouchMoved(TTouch ttouch, Transform newObj)
        {
            if (Disabled) return;

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    // During a press, IsSelected only reflects whether the finger is over this
                    // object; the real choice is made on release.
                    IsSelected = newObj == this.transform;
                    // Once moving away has turned the highlight off, the next move marks the press
                    // fresh. A release after that selects instead of deselecting.
                    if (!_highlightEnabled && !_freshSelect)
                    {
                        _freshSelect = true;
                    }
                    HighlightEnabled(IsSelected);
                    break;
            }

            OnTouchMoved(ttouch, newObj);
        }

        public virtual void TouchEnded(TTouch ttouch)
        {
            if (Disabled) return;

            switch (_selectionMode)
            {
                case SelectionMode.TOUCH_ENDED_REACTION:
                    if (_freshSelect)
                    {
                        if (OnSelected != null) OnSelected(this);
                        Selected();
                        IsSelected = true;
                        _freshSelect = false;
                    }
                    else
                    {
                        // Events fire only if the object was selected, and IsSelected may already
                        // be false from moves off the object.
                        if (IsSelected)
                        {
                            if (OnDeselected != null) OnDeselected(this);
                            Deselected();
                        }
                        IsSelected = false;
                    }
                    break;
            }
            // This runs in both modes. In TOUCH_BEGAN_REACTION it only reasserts the highlight
            // already set on touch down.
            HighlightEnabled(IsSelected);

            OnTouchEnded(ttouch);
        }

        public virtual void TouchCanceled(TTouch ttouch)
        {
            // Cancel ignores Disabled and raises no deselection event. It returns the object to an
            // unselected state that is fresh for the next press.
            IsSelected = false;
            _freshSelect = true;
            HighlightEnabled(false);
            OnTouchCanceled(ttouch);
        }

        protected virtual void OnTouchBegan(TTouch ttouch)
        {
        }

        protected virtual void OnTouchEnded(TTouch ttouch)
        {
        }

        protected virtual void OnTouchMoved(TTouch ttouch, Transform newObj)
        {
        }

        protected virtual void OnTouchCanceled(TTouch ttouch)
        {
        }

        protected virtual void Selected()
        {
        }

        protected virtual void Deselected()
        {
        }

        protected virtual void OnHighlightEnabled(bool enabled)
        {
        }

        protected virtual void Start()
        {
            IsSelected = false;
            if (_highlightObj != null && _highlightObj.activeInHierarchy)
            {
                // The highlight starts hidden, which matches _highlightEnabled starting false.
                _highlightObj.SetActive(false);
            }
        }

        private void HighlightEnabled(bool enabled)
        {
            // The order is: store the flag, toggle the highlight object if one is assigned, call
            // the subclass hook, then call external listeners.
            _highlightEnabled = enabled;
            if (_highlightObj != null) _highlightObj.SetActive(enabled);

            OnHighlightEnabled(enabled);

            if (OnHighlightEnabledCallback != null) OnHighlightEnabledCallback(this, enabled);
        }
    }
}
