using UnityEngine;

namespace Oblanix.Playground.Cubes.Extend
{
    /// <summary>
    /// Component to add collision handling capacility. Supports collisions between specific cube components
    /// </summary>
    public class CubeCollisionListener : valdetix.MonoBehaviourExtend
    {
        /// <summary>
        /// Must be assigned in the inspector; a missing cube throws on the first contact.
        /// </summary>
        [SerializeField]
        private Cube _cube;

        private void OnCollisionEnter(Collision collision)
        {
            _cube.OnCollisionEnter(collision);
        }

        private void OnTriggerEnter(Collider other)
        {
            _cube.OnTriggerEnter(other);
        }
    }
}
