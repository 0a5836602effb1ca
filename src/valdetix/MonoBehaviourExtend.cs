using System.Collections;
using UnityEngine;

namespace valdetix
{
    /// <summary>
    /// Base of the studio's scripts: coroutine helpers and object naming.
    /// </summary>
    public class MonoBehaviourExtend : MonoBehaviour
    {
        /// <summary>
        /// Starts a routine that goes on beside the caller.
        /// </summary>
        public Coroutine StartForkCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        /// <summary>
        /// Starts a routine for the caller to yield on, so the caller goes on only after it ends.
        /// </summary>
        public Coroutine StartChildCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        /// <summary>
        /// Drops the "(Clone)" that Instantiate adds to the name.
        /// </summary>
        public static void RemoveCloneFromName(GameObject obj)
        {
            obj.name = obj.name.Replace("(Clone)", string.Empty);
        }
    }
}
