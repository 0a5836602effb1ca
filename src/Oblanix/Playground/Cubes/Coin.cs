/*
 * Collectable coin that may remove itself at start and plays effects when picked up. Create gives
 * it a spherical trigger collider, a ColliderData marked collectable and a child particle object
 * loaded from resources. Start keeps the coin only on a random roll. Collect plays a sound and the
 * particles, broadcasts COIN_COLLECTED, then hands over to Collectable.Collect, which hides the
 * coin and destroys it later.
 */
using System;
using Audio;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using UnityEngine;

namespace Oblanix.Playground.Cubes
{
    public class Coin : Collectable
    {
        [SerializeField]
        private ParticleSystem _collectParticles;

        [SerializeField]
        private float _existencePercentage = 50.0f;

        #region Public Methods
        public override void Create(GameObject segmentObj)
        {
            // =======================================
            // Common Creation Routine
            // =======================================
            this.SegmentObj = segmentObj;
            // Repeats Collectable's creation steps instead of calling base.Create, so a sphere of
            // radius 0.5 takes the place of the box collider.
            this.SegmentScript = segmentObj.GetComponentInChildren<Segments.Segment>();
            // =======================================
            // Spheric Collider To Build
            // =======================================
            this.CubeCollider = this.gameObject.AddComponent<SphereCollider>();
            (this.CubeCollider as SphereCollider).radius = 0.5f;
            this.CubeCollider.isTrigger = true;
            // =======================================
            // Declare a ColliderData Script for Handling Collideable Data purposes
            // =======================================
            ColliderData colliderData = this.gameObject.AddComponent<ColliderData>();
            colliderData.Cube = this;
            colliderData.Collectable = true;

            this.ColliderData = colliderData;
            // =======================================
            // Add CollectParticles
            // =======================================
            CreateCollectParticles();
        }

        public override void Copy(Cube oldCube)
        {
        }

        public override void Collect(Character playerCharacter)
        {
            if (AlreadyCollected) return;

            // A collection during a teleport is skipped and not recorded, so the coin stays
            // collectable afterwards.
            if (playerCharacter.TeleportInProgress)
                return;
            
            Audio.SfxCtrl.Play("CoinCollect");

            this._collectParticles.Play();

            MessengerGlobal<Coin>
                .Broadcast("COIN_COLLECTED", this);

            base.Collect(playerCharacter);
        }

        #endregion

        #region Derivations

        protected override void Start()
        {
            base.Start();

            // Range(0, 100) yields integers 0 to 99; with 50, the values 51 to 99 destroy the
            // coin, so it survives 51 times in 100.
            if (UnityEngine.Random.Range(0, 100) > _existencePercentage)
                Destroy(gameObject);
        }

        #endregion

        #region Private Methods
        private void CreateCollectParticles()
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Particles/CoinsParticles")) as GameObject;
            RemoveCloneFromName(go);
            // Parented to the coin, so the particles go away when Collectable destroys the coin 3
            // seconds after pickup.
            go.transform.parent = this.gameObject.transform;
            go.transform.localPosition = Vector3.zero;

            this._collectParticles = go.GetComponentInChildren<ParticleSystem>();
        }
        #endregion
    }
}
