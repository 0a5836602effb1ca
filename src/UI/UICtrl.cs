/*
 * Routes panel show and hide messages to the panels listed in _panels, matched by PanelType.
 * Listeners are added in Awake and removed in OnDestroy, so Start's broadcasts, which force-hide
 * the overlay panels at scene start, already reach them. It tracks the pause state from
 * PAUSE_EVENT to decide whether an OS pause needs an ON_APPLICATION_PAUSED broadcast. It also
 * hands received store product lists to each Record under the collection panel.
 */
using UnityEngine;
using System.Collections.Generic;

using valdetix;
using valdetix.Sys;
using UI.Collection;

namespace UI
{
    public class UICtrl : MonoBehaviourExtend
    {
        [SerializeField]
        private List<UIPanel> _panels = null;

        private bool _isPaused = false;

        private void Awake()
        {
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.AddListener("UI_SHOW_PANEL", ShowPanel);
            MessengerGlobal<UIPanel.PanelType, bool>.AddListener("UI_HIDE_PANEL", HidePanel);
            MessengerGlobal<List<Common.StoreKitProduct>>.AddListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_LIST_RECIEVED", InAppProductListRecieved);
            MessengerGlobal<bool>.AddListener("PAUSE_EVENT", PauseEventMessage);
        }

        private void Start()
        {
            if (Singleton<Common.GameSingleton>.Instance.FirstRun)
            {
                Singleton<Common.GameSingleton>.Instance.ConfirmFirstRun();
            }

            // Forced hides go through even on fresh panels, whose _state starts at SHOWED, the
            // enum's first value; each ends with the panel's object deactivated.
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.PAUSE, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.RESULT, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.COLLECTION, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.COLORS, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.MESSAGE, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.UNPAUSE_COUNTER, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.CONNECTING, true);
            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.SETTINGS, true);
        }

        private void OnDestroy()
        {
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.RemoveListener("UI_SHOW_PANEL", ShowPanel);
            MessengerGlobal<UIPanel.PanelType, bool>.RemoveListener("UI_HIDE_PANEL", HidePanel);
            MessengerGlobal<List<Common.StoreKitProduct>>.RemoveListener("Common.AppStoreKit.APPSTOREKIT_MSG_PRODUCT_LIST_RECIEVED", InAppProductListRecieved);
            MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", PauseEventMessage);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Sent only when the OS pauses the app while no panel has already paused the game.
            if (pauseStatus && !_isPaused)
                MessengerGlobal<bool>.Broadcast("ON_APPLICATION_PAUSED", true);
        }

        private void PauseEventMessage(bool isPaused)
        {
            _isPaused = isPaused;
        }

        private void ShowPanel(UIPanel.PanelType type, bool forced, UIPanel.PanelType ownerPanelType)
        {
            // The first match wins and null entries are skipped. If no panel has the type, nothing
            // happens.
            UIPanel subPanel = _panels.Find((x) =>
            {
                return x != null && x.Type == type;
            });

            if (subPanel != null)
            {
                // mainPanel stays null when no panel has ownerPanelType, for example UNDEFINED.
                UIPanel mainPanel = _panels.Find((x) =>
                {
                    return x != null && x.Type == ownerPanelType;
                });

                subPanel.ShowPanel(type, forced, mainPanel);
            }
        } // ShowPanel()

        private void HidePanel(UIPanel.PanelType type, bool forced)
        {
            UIPanel panel = _panels.Find((x) =>
            {
                return x != null && x.Type == type;
            });

            if (panel != null)
            {
                panel.HidePanel(type, forced);
            }
        } // HidePanel()

        private void InAppProductListRecieved(List<Common.StoreKitProduct> products)
        {
            // Requires the COLLECTION panel to be a CollectionUI; the cast fails otherwise, and a
            // missing panel leaves collectionUI null.
            CollectionUI collectionUI = (CollectionUI)_panels.Find((x) =>
            {
                return x != null && x.Type == UIPanel.PanelType.COLLECTION;
            });

            // Without includeInactive, only Records on active objects are returned.
            Record[] records = collectionUI.GetComponentsInChildren<Record>();
            for (int i = 0; i < records.Length; ++i)
                records[i].InitializeInAppProduct(products);
        } // InAppProductListRecieved()
    } // class UICtrl
} // namespace UI
