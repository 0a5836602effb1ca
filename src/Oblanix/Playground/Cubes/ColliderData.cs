/*
 * Ties a collider's GameObject back to its Cube and flags whether touching it means collecting.
 * The Create methods of Collectable, Coin and LiftCube add and fill it.
 */
using UnityEngine;
using valdetix.Sys;

namespace Oblanix.Playground.Cubes
{
    public class ColliderData : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private Cube _cube;

        /// <summary>
        /// Stays false for LiftCube, which sets only Cube.
        /// </summary>
        [SerializeField]
        private bool _collectable;

        // ===========================================================
        // Public Properties
        // ===========================================================
        public bool Collectable
        {
            get
            {
                return _collectable;
            }

            set
            {
                _collectable = value;
            }
        }

        public Cube Cube
        {
            get
            {
                return this._cube;
            }

            set
            {
                this._cube = value;
            }
        }
    }
}
