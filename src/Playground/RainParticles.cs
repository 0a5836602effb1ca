/*
 * Destroys its game object once more than two seconds of level time have passed since Start,
 * checked every frame.
 */
using valdetix;
using UnityEngine;

namespace Playground
{
    public class RainParticles : MonoBehaviourExtend
    {
        private float _startingTime;

        private void Start() => _startingTime = Time.timeSinceLevelLoad;

        private void Update()
        {
            if (Time.timeSinceLevelLoad - _startingTime <= 2f)
                return;
            Destroy(gameObject);
        }
    }
}
