/*
 * Shows a button on a schedule kept across launches, and opens a fixed web page when it is
 * pressed. Start disables the button. ShowIfAvailable bumps a counter stored in PlayerPrefs and,
 * when the schedule hits, starts a coroutine chain. The chain enables the button with a Show
 * trigger, then fires an ExtendedAnimation trigger at random intervals for as long as it runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using valdetix;

namespace UI
{
    public class SC3DBtnCtrl : MonoBehaviourExtend
    {
        private const string PLAYER_PREFS_COUNTER_ID = "UI.SC3DBtnCtrl.SHOWED_COUNT";

        [SerializeField]
        private Button _button = null;
        [SerializeField]
        private Animator _animator = null;

        [SerializeField]
        private int _cooldownIncrement = 0;
        [SerializeField]
        private int _cooldown = 7;

        [SerializeField]
        private bool _showInFirstCycle = true;

        public void ProcessViewButton()
        {
            Application.OpenURL("http://www.studio.example/Projects/Oblanix/WebRedirect/CollectionDiggerAndroid.html");
        }

        public void ShowIfAvailable(float showDelay)
        {
            int showed = 0;

            if (!PlayerPrefs.HasKey(PLAYER_PREFS_COUNTER_ID))
            {
                showed = 1;
                PlayerPrefs.SetInt(PLAYER_PREFS_COUNTER_ID, showed);
            }
            else
            {
                showed = PlayerPrefs.GetInt(PLAYER_PREFS_COUNTER_ID);
                ++showed;
                PlayerPrefs.SetInt(PLAYER_PREFS_COUNTER_ID, showed);
            }

            // && binds tighter than ||, so the button shows when the count is a multiple of
            // _cooldown, or on count 1 if _showInFirstCycle is set. With _cooldown 7 and no
            // increment, it shows at counts 1, 7, 14 and 21. _cooldown must be nonzero, since % by
            // zero throws.
            if (showed % _cooldown == 0 || showed == 1 && _showInFirstCycle)
            {
                // The increment changes only this instance's field and not PlayerPrefs, so the
                // spacing grows within a session and returns to the serialized value on the next
                // load.
                _cooldown += _cooldownIncrement;
                StartForkCoroutine(DelayedShowCoroutine(showDelay));
            }
        }

        private IEnumerator DelayedShowCoroutine(float delay)
        {
            if (delay > 0.0f)
                yield return new WaitForSeconds(delay);

            EnableButton(true);

            yield return new WaitForSeconds(1.5f);

            StartForkCoroutine(StartExtendedAnimationCoroutine());
        }

        private IEnumerator StartExtendedAnimationCoroutine()
        {
            _animator.SetTrigger("ExtendedAnimation");

            // The int overload of Random.Range excludes its maximum, so the wait is 2, 3 or 4
            // seconds; the coroutine then starts a fresh copy of itself rather than looping.
            yield return new WaitForSeconds(Random.Range(2, 5));

            StartForkCoroutine(StartExtendedAnimationCoroutine());
        }

        private void Awake()
        {
        }

        // Use this for initialization
        private void Start()
        {
            DisableButton(false);
        }

        private void EnableButton(bool withAnimation)
        {
            _button.enabled = true;
            _button.interactable = true;

            if (withAnimation)
                _animator.SetTrigger("Show");
        }

        private void DisableButton(bool withAnimation)
        {
            _button.enabled = false;
            _button.interactable = false;
        }
    }
} // namespace UI
