/*
 * Abstract base for the blocks of a playground segment. The two-argument Create sets CubeType from
 * the runtime class, runs the subclass Create, then applies a shared material looked up by class
 * name. From Start on, each cube listens for PAUSE_EVENT to pause or resume its iTween animations
 * and measure the pause. On destruction it asks its Segment to drop it and unsubscribes.
 * Subclasses overriding Start or OnDestroy must call the base method.
 */
using System;
using Common;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Segments;
using UnityEngine;
using Camera = UnityEngine.Camera;

namespace Oblanix.Playground.Cubes
{
    public abstract class Cube : valdetix.MonoBehaviourExtend
    {
        /// <summary>
        /// ReinitCubeType never assigns ZOMBIE_TOKEN, so that value comes only from the serialized
        /// field.
        /// </summary>
        public enum Type
        {
            COIN,
            LIFT,
            MOVABLE,
            RAIN,
            STATIC,
            VOLATILE,
            ZOMBIE_TOKEN,
            UNDEFINED
        }

        // ===========================================================
        // Fields
        // ===========================================================
        [SerializeField]
        [HideInInspector]
        private GameObject _segmentObj;

        /// <summary>
        /// Filled by subclass Create from the segment object's children, and used in OnDestroy.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Segment _segmentScript;

        [SerializeField]
        [HideInInspector]
        private Collider _collider;

        [SerializeField]
        [HideInInspector]
        private ColliderData _colliderData;

        [SerializeField]
        private Renderer _cubeRenderer;

        [SerializeField]
        private Type _cubeType;

        private bool _isPaused;
        /// <summary>
        /// While paused, holds the time the pause began; after resume, holds how long the pause
        /// lasted.
        /// </summary>
        private float _pauseTime;

        // ===========================================================
        // Public Methods
        // ===========================================================
        public abstract void Copy(Cube oldCube);
        public abstract void Create(GameObject segmentObj);

        // ===========================================================
        // Public Properties
        // ===========================================================
        public GameObject SegmentObj
        {
            get
            {
                return this._segmentObj;
            }

            set
            {
                this._segmentObj = value;
            }
        }

        public Segment SegmentScript
        {
            get
            {
                return this._segmentScript;
            }

            set
            {
                this._segmentScript = value;
            }
        }

        public Collider CubeCollider
        {
            get
            {
                return this._collider;
            }

            protected set
            {
                this._collider = value;
            }
        }

        public ColliderData ColliderData
        {
            get
            {
                return this._colliderData;
            }

            protected set
            {
                this._colliderData = value;
            }
        }

        public bool IsPaused
        {
            get
            {
                return this._isPaused;
            }

            protected set
            {
                this._isPaused = value;
            }
        }

        protected float PauseTime
        {
            get
            {
                return this._pauseTime;
            }
            
            private set
            {
                this._pauseTime = value;
            }
        }

        public Type CubeType
        {
            get
            {
                return _cubeType;
            }
        }

        public Renderer CubeRenderer
        {
            get
            {
                return _cubeRenderer;
            }
        }

        public virtual void ActivateDock()
        {
        }

        public virtual void DeactivateDock()
        {
        }

        // ===========================================================
        // Derivable Methods
        // ===========================================================

        public virtual void OnCollisionEnter(Collision collision)
        {
        }

        /// <summary>
        /// Empty by default. CubeCollisionListener forwards a child collider's events here, and
        /// Unity also calls these for a collider on this object.
        /// </summary>
        public virtual void OnTriggerEnter(Collider other)
        {
        }

        protected virtual void Start()
        {
            MessengerGlobal<bool>
                .AddListener("PAUSE_EVENT", PauseEventPerformed);
        }

        protected virtual void PauseEventPerformed(bool isPaused)
        {            
            if (isPaused)
            {
                iTween.Pause(gameObject);
                // Pausing at 12.0 and resuming at 15.0 leaves PauseTime at 3.0.
                this.PauseTime = Time.timeSinceLevelLoad;
            }
            else
            {
                iTween.Resume(gameObject);
                this.PauseTime = Time.timeSinceLevelLoad - this.PauseTime;
            }

            this.IsPaused = isPaused;
        }

        protected virtual void OnDestroy()
        {
            // Cubes that were never given a segment skip this step.
            if (this.SegmentScript != null)
                this.SegmentScript.RemoveCube(this);

			MessengerGlobal<bool>
				.RemoveListener("PAUSE_EVENT", PauseEventPerformed);
        }

        // ===========================================================
        // Private Methods
        // ===========================================================
        private void AssignMaterial(Material material)
        {
            // Coins take the material on their own Renderer only; every other type sets it on all
            // renderers of the object and its children, without per-renderer copies.
            switch (_cubeType)
            {
                case Type.COIN:
                    {
                        Renderer rend = GetComponent<Renderer>();
                        rend.sharedMaterial = material;
                    } break;
                default:
                    {
                        Renderer[] rends = GetComponentsInChildren<Renderer>();
                        foreach (Renderer rend in rends)
                            rend.sharedMaterial = material;
                    }
                    break;
            }
        }

        private Material CubeMaterial(GameObject materialsContainer)
        {
            // With no container given, the materials prefab is loaded and instantiated for this
            // one lookup.
            if (materialsContainer == null)
                materialsContainer = Instantiate(Resources.Load("Prefabs/SharedMaterials/CubesMaterials")) as GameObject;
         
            // Reduces the full type name to its last dotted part, so Oblanix.Playground.Cubes.Coin
            // becomes Coin, the child name looked up in the container.
            string toSearch = GetType().ToString();
            while (toSearch.IndexOf(".") != -1)
                toSearch = toSearch.Substring(toSearch.IndexOf(".") + 1);
            // Find returns null when no child has the class name, and the .gameObject access then
            // throws.
            GameObject materialObj = materialsContainer.transform.Find(toSearch).gameObject;

            Material mat = materialObj.renderer.sharedMaterial;
            // The container is destroyed even when the caller supplied it, so one container serves
            // a single cube.
            DestroyImmediate(materialsContainer);
            return mat;
        }
        // ===========================================================
        // Public methods
        // ===========================================================
        public void Create(GameObject segmentObj, GameObject materialsContainer)
        {
            // CubeType is set first because AssignMaterial switches on it.
            ReinitCubeType();
            Create(segmentObj);
            AssignMaterial(CubeMaterial(materialsContainer));
        }

        public void ReinitCubeType()
        {
            // LiftCube derives from MovableCube, so testing MovableCube first would label lifts
            // MOVABLE. Each as-cast relies on Unity's conversion of Object to bool, which is true
            // for a live, non-null result.
            if (this as Coin) _cubeType = Type.COIN;
            else if (this as LiftCube) _cubeType = Type.LIFT;
            else if (this as RainCube) _cubeType = Type.RAIN;
            else if (this as MovableCube) _cubeType = Type.MOVABLE;
            else if (this as StaticCube) _cubeType = Type.STATIC;
            else if (this as VolatileCube) _cubeType = Type.VOLATILE;
            else _cubeType = Type.UNDEFINED;
        }
    }
}
