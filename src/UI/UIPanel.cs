/*
 * Base class for UI panels that show and hide through an Animator and a four-state cycle.
 * ShowPanel and HidePanel ignore requests for other types. A forced request fires the Forced
 * trigger and finishes at once. A normal one sets the in-progress state and waits for the
 * animation to call AnimationEventOnShowEnd or AnimationEventOnHideEnd. Finishing a hide clears
 * the owner and deactivates the object, and a show reactivates it first; subclasses must call base
 * in the On* and message overrides to keep state and the registration flag right.
 */
using UnityEngine;

using valdetix;

namespace UI
{
    public abstract class UIPanel : MonoBehaviourExtend
    {
        public enum PanelType
        {
            TOUCH_TO_START,
            PAUSE,
            INGAME,
            RESULT,
            COLLECTION,
            COINS,
            CONNECTING,
            MESSAGE,
            COLORS,
            UNPAUSE_COUNTER,
            GAME_OVER,
            SETTINGS,
            UNDEFINED
        }

        public enum State
        {
            SHOWED,
            SHOW_IN_PROGRESS,
            HIDDEN,
            HIDE_IN_PROGRESS
        }

        [SerializeField]
        private PanelType _panelType;

        [SerializeField]
        private GameObject _corePanelObj;

        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Defaults to SHOWED, the first enum value, so a new panel accepts a forced hide.
        /// </summary>
        private State _state;

        private UIPanel _ownerPanel;

        private bool _messagesRegistered = false;

        public PanelType Type 
        { 
            get
            {
                return _panelType;
            }
        }

        protected GameObject CorePanelObj
        {
            get
            {
                return _corePanelObj;
            }
        }

        public bool IsActive
        {
            get { return CorePanelObj.activeInHierarchy; }
        }

        protected UIPanel Owner
        {
            get 
            {
                return _ownerPanel; 
            }
        }

        protected Animator PanelAnimator
        {
            get
            {
                return _animator;
            }
        }

        public void ShowPanel(PanelType type, bool forced, UIPanel owner)
        {
            if (type != _panelType)
                return;

            _ownerPanel = owner;

            // Runs on every matching request, even when the panel is already shown, and the owner
            // is replaced each time; it reactivates the object before any trigger is set.
            OnShowStart();

            if (forced)
            {
                // A forced show on a panel that is mid-show still jumps to SHOWED; only a panel
                // already SHOWED gets no trigger.
                if (_state != State.SHOWED)
                {
                    _animator.SetTrigger("ShowForced");

                    OnShowEnd();
                }
            }
            else
            {
                // Repeated normal requests while showing or shown do nothing, so the Show trigger
                // fires once per cycle.
                if (_state != State.SHOW_IN_PROGRESS && _state != State.SHOWED)
                {
                    _animator.SetTrigger("Show");
                    _state = State.SHOW_IN_PROGRESS;
                }
            }
        } // ShowPanel()

        public void HidePanel(PanelType type, bool forced)
        {
            if (type != _panelType)
                return;

            OnHideStart();

            if (forced)
            {
                if (_state != State.HIDDEN)
                {
                    // The trigger is set only while the object is active in the hierarchy, but
                    // OnHideEnd runs either way, so the panel always ends HIDDEN.
                    if (gameObject.activeInHierarchy)
                        _animator.SetTrigger("HideForced");

                    OnHideEnd();
                }
            }
            else
            {
                if (_state != State.HIDE_IN_PROGRESS && _state != State.HIDDEN)
                {
                    _animator.SetTrigger("Hide");
                    _state = State.HIDE_IN_PROGRESS;
                }
            }
        } // HidePanel()

        public void OpenPanel(string panelType)
        {
            PanelType type = StringToPanelType(panelType);

            // Always a forced show with this panel as owner. Names that StringToPanelType does not
            // handle become UNDEFINED, which UICtrl finds only if some panel is typed UNDEFINED.
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", type, true, Type);
        }

        public void AnimationEventOnHideEnd()
        {
            OnHideEnd();
        }

        public void AnimationEventOnShowEnd()
        {
            OnShowEnd();
        }

        protected virtual void OnShowEnd()
        {
            _state = State.SHOWED;
        }

        protected virtual void OnHideEnd()
        {
            _ownerPanel = null;

            _state = State.HIDDEN;
            gameObject.SetActive(false);
        }

        protected virtual void OnShowStart()
        {
            gameObject.SetActive(true);
        }

        protected virtual void OnHideStart()
        {
        }

        protected virtual void Awake()
        {
            RegisterMessages();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Called from Awake; overrides must call base, or OnDestroy skips UnregisterMessages.
        /// </summary>
        protected virtual void RegisterMessages()
        {
            _messagesRegistered = true;            
        }

        protected virtual void UnregisterMessages()
        {
        }

        protected void PauseGame()
        {
            MessengerGlobal<bool>.Broadcast("PAUSE_EVENT", true);
        }

        protected void UnpauseGame()
        {
            MessengerGlobal<bool>.Broadcast("PAUSE_EVENT", false);
        }

        protected virtual void ProcessAndroidBackButton()
        {
        }

        /// <summary>
        /// Update runs only while the panel is active, so Escape, the Android back key, reaches
        /// only shown panels.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                ProcessAndroidBackButton();
        }

        private void OnDestroy()
        {
            if (_messagesRegistered)
                UnregisterMessages();
        }

        private PanelType StringToPanelType(string panelType)
        {
            // string.Empty + enum yields the member's name, so matching is exact and
            // case-sensitive: "PAUSE" maps to PAUSE, while "pause" or "SETTINGS" map to UNDEFINED.
            if (panelType == string.Empty + PanelType.TOUCH_TO_START)
            {
                return PanelType.TOUCH_TO_START;
            }
            else if (panelType == string.Empty + PanelType.COINS)
            {
                return PanelType.COINS;
            }
            else if (panelType == string.Empty + PanelType.COLLECTION)
            {
                return PanelType.COLLECTION;
            }
            else if (panelType == string.Empty + PanelType.INGAME)
            {
                return PanelType.INGAME;
            }
            else if (panelType == string.Empty + PanelType.PAUSE)
            {
                return PanelType.PAUSE;
            }
            else if(panelType == string.Empty + PanelType.RESULT)
            {
                return PanelType.RESULT;
            }
            else
            {
                return PanelType.UNDEFINED;
            }
        } // StringToPanelType

    } // class UIPanel
} // namespace UI
