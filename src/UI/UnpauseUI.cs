/*
 * Shows a 3-2-1 countdown each time the panel is enabled. It then calls UnpauseGame and sends
 * global messages to hide the unpause counter panel and show the in-game panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace UI
{
    public class UnpauseUI : UIPanel
    {
        [SerializeField] private GameObject _unpausePanel;
        [SerializeField] private Text _unpauseCounterText;
        /// <summary>
        /// This is how long, in seconds, each digit stays on screen. The countdown has three waits,
        /// so the default of 0.8 gives 2.4 seconds before the game unpauses.
        /// </summary>
        [SerializeField] private float _tickDelay = 0.8f;

        protected override void OnEnable()
        {
            base.OnEnable();

            // The countdown is started here and not in Start, so it begins again from 3 on every
            // enable.
            StartForkCoroutine(UnpauseCoroutine());
        }

        IEnumerator UnpauseCoroutine()
        {
            _unpauseCounterText.text = "3";

            yield return new WaitForSeconds(_tickDelay);
            _unpauseCounterText.text = "2";

            yield return new WaitForSeconds(_tickDelay);
            _unpauseCounterText.text = "1";

            yield return new WaitForSeconds(_tickDelay);

            UnpauseGame();

            MessengerGlobal<UIPanel.PanelType, bool>.Broadcast("UI_HIDE_PANEL", UIPanel.PanelType.UNPAUSE_COUNTER, true);
            MessengerGlobal<UIPanel.PanelType, bool, UIPanel.PanelType>.Broadcast("UI_SHOW_PANEL", UIPanel.PanelType.INGAME, true, UIPanel.PanelType.UNDEFINED);
        }
    }
}
