/*
 * MovableCube variant that sets WaitingTime to 0.3 after the base creation and calls
 * GoToNextPosition right after base Start.
 */
using UnityEngine;

namespace Oblanix.Playground.Cubes
{
    public class LiftCube : MovableCube
    {
        #region Overrided from MovableCube
        public override void Create(GameObject segmentObj)
        {
            base.Create(segmentObj);
            this.WaitingTime = 0.3f;
        }
        
        protected override void Start()
        {
            base.Start();
            GoToNextPosition();
            _firstStart = false;
        }

        /// <summary>
        /// Sets only the Cube link, leaving Collectable false.
        /// </summary>
        protected override void CreateColliderData(GameObject scriptOwner)
        {
            ColliderData colliderData = scriptOwner.AddComponent<ColliderData>();
            colliderData.Cube = this;
            this.ColliderData = colliderData;
        }
        #endregion
    }
}
