/*
 * Base for cubes the player picks up. Create gives it a trigger box collider and a ColliderData
 * flagged collectable. Start turns it to a random yaw and spin direction, and Update spins it each
 * frame. Collect runs once: it broadcasts COLLECTABLE_COLLECT, hides the Renderer and destroys the
 * object three seconds later.
 */
using System;
using System.Collections;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using UnityEngine;

namespace Oblanix.Playground.Cubes
{
    public abstract class Collectable : Cube
    {
        private bool _collected;
        
        private int _rotationDirection = 1;

        #region Constructor
        protected Collectable()
        {
        }
        #endregion

        #region Properties

        protected bool AlreadyCollected
        {
            get
            {
                return this._collected;
            }
        }

        #endregion

        #region Public Methods

        public override void Create(GameObject segmentObj)
        {
            // =======================================
            // Common Creation Routine
            // =======================================
            this.SegmentObj = segmentObj;
            this.SegmentScript = segmentObj.GetComponentInChildren<Segments.Segment>();

            this.CubeCollider = this.gameObject.AddComponent<BoxCollider>();
            this.CubeCollider.isTrigger = true;

            // Declare a ColliderData Script for Handling Collideable Data purposes
            ColliderData colliderData = this.gameObject.AddComponent<ColliderData>();
            colliderData.Cube = this;
            colliderData.Collectable = true;
            
            this.ColliderData = colliderData;
        }

        public virtual void Collect(Character playerCharacter)
        {
            if (this._collected) return;

            MessengerGlobal<Collectable>
                .Broadcast("COLLECTABLE_COLLECT", this);

            this._collected = true;

            // Needs a Renderer on this same object; renderers on children stay visible.
            Renderer rd = this.GetComponent<Renderer>();
            rd.enabled = false;

            StartForkCoroutine(DelayedDestroy());
        }
        
        #endregion

        #region Derivations
        protected override void Start()
        {
            base.Start();

            this.transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y + UnityEngine.Random.Range(0, 360), transform.eulerAngles.z);
            // Range(0, 100) > 50 is true for 51 to 99, so the direction is 1 in 49 cases of 100
            // and -1 otherwise.
            _rotationDirection = UnityEngine.Random.Range(0, 100) > 50 ? 1:-1;
        }
            protected virtual void Update()
        {
            // Turns 2.5 degrees per frame, so the spin speed follows the frame rate.
            this.transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y + 2.5f * _rotationDirection, transform.eulerAngles.z);
        }
        #endregion

        #region Private methods
        private IEnumerator DelayedDestroy()
        {
            yield return new WaitForSeconds(3.0f);

            Destroy(gameObject);
        }
        #endregion
    }
}
