/*
 * Shows a new-record panel: it hides itself at Start, and when a new record is announced it
 * reappears and fires the animator's Show trigger, unless the stored best score is zero or less.
 */
using valdetix;
using UnityEngine;

namespace Playground
{
    public class NewRecord : MonoBehaviourExtend
    {
        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private Animator _animator;

        private void Start()
        {
            // The listener is added before the object deactivates itself, so the hidden object
            // still receives the announcement.
            MessengerGlobal<int>.AddListener("NEW_RECORD_ACHIEVED", this.NewRecordAchieved);
            this.gameObject.SetActive(false);
        }

        private void OnDestroy() => MessengerGlobal<int>.RemoveListener("NEW_RECORD_ACHIEVED", this.NewRecordAchieved);

        private void NewRecordAchieved(int oldRecord)
        {
            if (PlayerPrefs.GetInt("BEST_SCORE") <= 0)
                return;
            this.gameObject.SetActive(true);
            this._animator.SetTrigger("Show");
        }
    }
}
