/*
 * Removes its own game object two seconds after Start, using a coroutine that waits and then
 * destroys it.
 */
using System.Collections;
using valdetix;
using UnityEngine;

namespace Playground.Cubes
{
    public class VolatileParticles : MonoBehaviourExtend
    {
        private void Start() => StartForkCoroutine(DestroyCoroutine());

        private IEnumerator DestroyCoroutine()
        {
            yield return new WaitForSeconds(2f);
            Destroy(gameObject);
        }
    }
}
