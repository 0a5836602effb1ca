/*
 * Controls a game character that moves over segments built of cubes, and reacts to global messages
 * for touches, segment creation and removal, pause, time scale, kills, teleports and model
 * changes. A movement touch sets an animator trigger and undocks the character. Each frame, Update
 * checks whether the animator has returned to its Idle state. When it has, OnIdleBegan raycasts
 * for a floor cube: on a hit the character docks to that cube and may turn to the cube's segment;
 * on a miss death begins. Death either spends a zombie token, then teleports ahead and swaps in a
 * "Zombie" prefab, or runs the subclass's DeathCoroutine. Subclasses supply the abstract hooks for
 * awake, start, death, death end and touch-to-trigger mapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Oblanix.Common;
using Oblanix.Playground.Segments;
using Oblanix.Playground.Cubes;
using Common;
using valdetix;

namespace Oblanix.Entities.Characters
{
    /// <summary>
    /// _characterObj is the object that gets moved, reparented under moving cubes and destroyed on
    /// replacement, while _characterModelObj is the one whose scale, facing and local position the
    /// jump, fall and zombie effects change.
    /// </summary>
    public abstract class Character: Entity
    {
        /// <summary>
        /// Received here with a teleport type and a minimum distance from the current position;
        /// StartTeleportAction handles it.
        /// </summary>
        public const string MSG_START_TELEPORT = "Oblanix.Entities.Characters.Character.MSG_START_TELEPORT";
        /// <summary>
        /// Broadcast with a TeleportAction value and the requested minimum distance when a teleport
        /// begins.
        /// </summary>
        public const string MSG_TELEPORT_ACTION_STARTED = "Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED";
        /// <summary>
        /// Broadcast with this character and the int teleport type when a teleport ends or a zombie
        /// finishes waking up.
        /// </summary>
        public const string MSG_TELEPORT_ACTION_ENDED = "Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED";

        /// <summary>
        /// Only the out-of-screen death in Update checks this flag; floor-missing and killer deaths
        /// ignore it.
        /// </summary>
        [SerializeField]
        private bool _immortality;
        /// <summary>
        /// When false, ProcessMovementTouch drops every handled touch; ProcessFirstTouch still lets
        /// the first touch through by turning the flag on for one call.
        /// </summary>
        [SerializeField]
        private bool _movementTouchEnabled = true;
        /// <summary>
        /// Margin in viewport units: with 0.05 the character counts as off screen only below -0.05
        /// or above 1.05 on either axis.
        /// </summary>
        [SerializeField] private float _outOfScreenDelta = 0.05f;
        [SerializeField] private GameObject _characterObj;
        [SerializeField] private GameObject _characterModelObj;
        [SerializeField] private string _movementStartSfxName;
        [SerializeField] private Color _deathParticlesColor;
        [SerializeField] private AudioListener _audioListener;
        [SerializeField] private ParticleSystem _jumpParticles;
        [SerializeField] private  valdetix.Effects.TrailsCtrl _trailsCtrl;
        [SerializeField] private GameObject _floorTestPoint;
        /// <summary>
        /// Rebuilt from the model's child renderers by ReinitVisualRenderers; teleport and death
        /// hide and show the character by toggling these.
        /// </summary>
        [SerializeField] List<Renderer> _visualRenderers;
        /// <summary>
        /// The first entry must be a SphereCollider, because Start casts it with "as" into
        /// BodyCollider.
        /// </summary>
        [SerializeField] List<Collider> _bodyColliders;
        [SerializeField] private ParticleSystem _teleportMovementParticles;
        [SerializeField] private Renderer _teleportMovementParticlesRenderer;
        [SerializeField] private ParticleSystem _teleportStartParticles;
        [SerializeField] private Renderer _teleportStartParticlesRenderer;
        [SerializeField] private ParticleSystem _teleportEndParticles;
        [SerializeField] private Renderer _teleportEndParticlesRenderer;
        /// <summary>
        /// Looked up by Name through GetFeller.
        /// </summary>
        [SerializeField] private List<Feller> _fellers;

        /// <summary>
        /// Assigned in Start: the squash pose (1.4, 0.75, 1.2) held while a touch is down, and the
        /// unit scale restored when the jump fires.
        /// </summary>
        private Vector3 _scaleForJump,_scaleFromJump;
        /// <summary>
        /// Target for Time.timeScale, set by TIME_SCALE messages and approached by
        /// TimeScaleCoroutine.
        /// </summary>
        private float _expectedTimeScale = 1.0f;
        private float _timeScaleLerpFactor = 5.0f;
        /// <summary>
        /// Deadline in level time after which TimeScaleCoroutine stops.
        /// </summary>
        private float _timeScaleDurationTime;
        /// <summary>
        /// Bounds in seconds for the random wait before the movement start sound may play again.
        /// </summary>
        private float _movementStartSfxDelayMin = 5.0f;
        private float _movementStartSfxDelayMax = 20.0f;
        /// <summary>
        /// Level time of the last out-of-screen check; checks run at most every 0.5 seconds.
        /// </summary>
        private float _outOfScreenTestTime = 0.0f;
        private float _scaleForJumpLerpFactor = 9.0f;
        /// <summary>
        /// -1 means no wait has been scheduled yet, so the sound stays unavailable until the first
        /// touch schedules one.
        /// </summary>
        private float _nextMovementStartSfxTime = -1.0f;
        /// <summary>
        /// Full-path hashes compared against the animator's current state on layer 0 to detect when
        /// a move has started and finished.
        /// </summary>
        private int _anmIdleState = Animator.StringToHash("Base Layer.Idle");
        private int _anmStartState = Animator.StringToHash("Base Layer.Start"); 
        private Vector3 _forwardBeforeRotateToCam;
        /// <summary>
        /// True while the animator rests in Idle; cleared by SetAnimationTrigger and set again by
        /// IdleTest.
        /// </summary>
        private bool _isInIdle = true;
        private bool _isDead;
        private bool _isZombie;
        private bool _messagesRegistered;
        private bool _movementStartSfxAvailable;
        /// <summary>
        /// Set to 1 by each trigger so IdleTest waits until the animator has actually left Idle and
        /// Start before watching for the return to Idle.
        /// </summary>
        private int _skipIdleTestCounter;
        /// <summary>
        /// Holds at most one touch that arrived mid-move; OnIdleBegan replays it after a successful
        /// landing.
        /// </summary>
        private bool _unhandledTouch;
        private bool _timeScaleCoroutineInProgress;
        /// <summary>
        /// Set on a replacement created by a model change so its Start keeps the inherited position
        /// and dock instead of placing itself on the checkpoint.
        /// </summary>
        private bool _changedFromGame;
        /// <summary>
        /// True while the model faces the camera; RotateToCam and RotateToSide use it so the saved
        /// forward is stored and restored only once per turn.
        /// </summary>
        private bool _rotatedToCam;
        private Animator _animator;
        private GameObject _actualSegmentObj;
        private Segment _actualSegmentScript;
        private GameObject _characterObjParent;
        private GameObject _zombieTokenUIMovable;
        /// <summary>
        /// _dock is the cube currently stood on; _previousDock remembers the last cube docked so
        /// landing on it again is ignored unless it is a lift or a JumpUp trigger cleared it.
        /// </summary>
        private Cube _dock, _previousDock;
        /// <summary>
        /// Segments in creation order, filled by MSG_SEGMENT_CREATED and shrunk by
        /// MSG_SEGMENT_DESTROYED; GetNearestStartCube depends on this order.
        /// </summary>
        private List<Segment> _liveSegments;
        private TouchHandler.TouchType _unhandledTouchType;
        private System.Collections.IEnumerator _scaleForJumpCoroutine, _zombieWakingUpCoroutine;

        /// <summary>
        /// While non-null, touches, touch-downs and further deaths are ignored.
        /// </summary>
        protected System.Collections.IEnumerator _fallDownCoroutine;

        #region Properties
        public bool IsDead {
            get { return _isDead; }
            protected set { _isDead = value; }
        }

        public bool IsZombie {
            get { return _isZombie; }
            protected set { _isZombie = value;}
        }

        public bool IsPlayer { get; private set;}
        public bool IsPaused { get; private set;}
        public Vector3 StartingPosition { get; set;}

        private GameObject CharacterObjParent {
            get { return _characterObjParent; }
        }

        public Segment ActualSegmentScript {
            get {
                return _actualSegmentScript;
            }
        }

        public GameObject ActualSegmentObj {
            get {
                return _actualSegmentObj;
            }
        }

        public bool ChangedFromGame {
            get { return _changedFromGame; }
            set { _changedFromGame = value;}
        }

        public Cube Dock {
            get { return _dock;}
        }

        public bool IsImmortal {
            get { return _immortality; }
        }

        public bool TeleportInProgress { get; private set; }

        /// <summary>
        /// True from the start of ZombieWakingUpCoroutine until that coroutine clears its field at
        /// the end.
        /// </summary>
        public bool ZombieWakeUpInProgress {
            get { return _zombieWakingUpCoroutine != null;}
        }

        /// <summary>
        /// Set in Start from the first body collider; PlayDeathParticles aims the particles from
        /// the killer toward its position.
        /// </summary>
        public SphereCollider BodyCollider {
            get;
            private set;
        }

        /// <summary>
        /// Shared by reference with replacements through Copy.
        /// </summary>
        protected List<Segment> LiveSegments {
            get { return _liveSegments; }
        }

        public GameObject CharacterObj {
            get { return _characterObj; }
        }

        public GameObject CharacterModelObj {
            get { return _characterModelObj; }
        }

        public Color DeathParticlesColor {
            get { return _deathParticlesColor; }
        }
        #endregion

        /// <summary>
        /// Viewport coordinates run from 0 to 1 across the visible screen; the depth component is
        /// dropped by the Vector2 conversion.
        /// </summary>
        public Vector2 ViewportPoint() {
            return Camera.main.WorldToViewportPoint(transform.position);
        }

        /// <summary>
        /// Reuses the existing list when there is one, so other holders of the reference see the
        /// new contents; every Renderer under the model, at any depth, is collected.
        /// </summary>
        public void ReinitVisualRenderers() 
        {
            if(_visualRenderers == null) {
                _visualRenderers = new List<Renderer>();
            }
            else {
                _visualRenderers.Clear();
            }

            Renderer[] renderers = _characterModelObj.GetComponentsInChildren<Renderer>();
            for(int i = 0; i < renderers.Length; i++) {
                _visualRenderers.Add(renderers[i]);
            }
        }

        /// <summary>
        /// Called on a newly created replacement so it keeps the pause state, character parent and
        /// current segment of the character it replaces.
        /// </summary>
        protected void Copy(Character character) {
            IsPaused = character.IsPaused;
            _characterObjParent = character.CharacterObjParent;
            _actualSegmentObj = character.ActualSegmentObj;

            if(_liveSegments != null) {
                _liveSegments.Clear();
            }

            // The copy shares the original's segment list and keeps receiving the same updates.
            _liveSegments = character.LiveSegments;
        }

        /// <summary>
        /// Sets _messagesRegistered so Awake skips a second registration and OnDestroy knows to
        /// unregister.
        /// </summary>
        protected virtual void AddMessages() {
            MessengerGlobal<TouchHandler.TouchType>.AddListener("TOUCH_HANDLED", TouchHandled);
            MessengerGlobal<Vector3>.AddListener("TOUCH_BEGAN", TouchBegan);
            MessengerGlobal<TouchHandler.TouchType>.AddListener("FIRST_TOUCH_PERFORMED", FirstTouchHandled);
            MessengerGlobal<VolatileCube>.AddListener("VOLATILE_DISAPPEAR", VolatileDisappear);
            MessengerGlobal<Character, string, bool>.AddListener("CHARACTER_ANIMATION_TRIGGER_FIRED", AnimationTriggerFired);
            MessengerGlobal<float, float, float>.AddListener("TIME_SCALE", SetExpectedTimeScale);
            MessengerGlobal<string>.AddListener("CHANGE_CHARACTER_MODEL", ChangeCharacterModel);
            MessengerGlobal<bool>.AddListener("PAUSE_EVENT", PauseEventPerformed);
            MessengerGlobal<ColliderData,Vector3>.AddListener("CHARACTER_KILLER_BY_KILLER_OBJECT", KilledByKillerObject);
            MessengerGlobal<Segment>.AddListener("Oblanix.Playground.Segments.MSG_SEGMENT_CREATED", NewSegmentCreated);
            MessengerGlobal<Segment>.AddListener("Oblanix.Playground.Segments.MSG_SEGMENT_DESTROYED", OldSegmentDestroyed);
            MessengerGlobal<int,float>.AddListener(MSG_START_TELEPORT, StartTeleportAction);
            MessengerGlobal<Vector3>.AddListener("UI.IngameUI.MSG_ZOMBIE_TOKEN_UI_POSITION", CreateZombieTokenUIMovable);
            _messagesRegistered = true;
        }

        /// <summary>
        /// Must mirror AddMessages with the same delegates, otherwise a destroyed character would
        /// keep receiving global messages.
        /// </summary>
        protected virtual void RemoveMessages() {
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("TOUCH_HANDLED", TouchHandled);
            MessengerGlobal<Vector3>.RemoveListener("TOUCH_BEGAN", TouchBegan);
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("FIRST_TOUCH_PERFORMED", FirstTouchHandled);
            MessengerGlobal<VolatileCube>.RemoveListener("VOLATILE_DISAPPEAR", VolatileDisappear);
            MessengerGlobal<Character, string, bool>.RemoveListener("CHARACTER_ANIMATION_TRIGGER_FIRED", AnimationTriggerFired);
            MessengerGlobal<float, float, float>.RemoveListener("TIME_SCALE", SetExpectedTimeScale);
            MessengerGlobal<string>.RemoveListener("CHANGE_CHARACTER_MODEL", ChangeCharacterModel);
            MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", PauseEventPerformed);
            MessengerGlobal<ColliderData,Vector3>.RemoveListener("CHARACTER_KILLER_BY_KILLER_OBJECT", KilledByKillerObject);
            MessengerGlobal<Segment>.RemoveListener("Oblanix.Playground.Segments.MSG_SEGMENT_CREATED", NewSegmentCreated);
            MessengerGlobal<Segment>.RemoveListener("Oblanix.Playground.Segments.MSG_SEGMENT_DESTROYED", OldSegmentDestroyed);
            MessengerGlobal<int,float>.RemoveListener(MSG_START_TELEPORT, StartTeleportAction);
            MessengerGlobal<Vector3>.RemoveListener("UI.IngameUI.MSG_ZOMBIE_TOKEN_UI_POSITION", CreateZombieTokenUIMovable);
        }

        /// <summary>
        /// A touch that arrives mid-move is stored once; later touches during the same move are
        /// dropped. While a stored touch waits, new touches are also dropped even in idle, until
        /// OnIdleBegan replays it after landing. Otherwise the subclass maps the touch to a
        /// trigger, the start sound plays if its random wait is over, and any squash is cancelled.
        /// </summary>
        protected virtual void ProcessMovementTouch (TouchHandler.TouchType touchType) {
            if(!_movementTouchEnabled) {
                return;
            }

            if(_isDead || IsPaused || TeleportInProgress || ZombieWakeUpInProgress || _fallDownCoroutine != null) {
                return;
            }

            if(!_isInIdle) {
                if(!_unhandledTouch) { 
                    _unhandledTouch = true;
                    _unhandledTouchType = touchType;
                }
                return;
            }
            else if(_unhandledTouch) {
                return;
            }

            SetAnimationTrigger(IdentityAnimation(touchType));
            // Plays at most once per random window: after playing, the next chance comes 5 to 20
            // seconds of level time later, checked by UpdateMovementStartSfxAvailability.
            if(_movementStartSfxAvailable && _movementStartSfxName != String.Empty) {
                Audio.SfxCtrl.Play(_movementStartSfxName);
                _movementStartSfxAvailable = false;
                _nextMovementStartSfxTime = Time.timeSinceLevelLoad + UnityEngine.Random.Range(_movementStartSfxDelayMin, _movementStartSfxDelayMax);
            }
            if(_jumpParticles != null) {
                _jumpParticles.Play();
            }

            // The squash from ProcessTouchBegan is stopped and the scale reset at once, so the
            // jump starts from the normal shape.
            if(_scaleForJumpCoroutine != null) {
                StopCoroutine(_scaleForJumpCoroutine);
                _scaleForJumpCoroutine = null;
            }
            _characterModelObj.transform.localScale = _scaleFromJump;
        }

        /// <summary>
        /// Touch-down handling: turns the model back to its side facing and, if idle and no squash
        /// is running, starts squashing toward _scaleForJump.
        /// </summary>
        protected virtual void ProcessTouchBegan(Vector3 pointerPosition) {
            if(IsPaused || TeleportInProgress || ZombieWakeUpInProgress || _fallDownCoroutine != null) {
                return;
            }

            RotateToSide();

            if(_isInIdle && _scaleForJumpCoroutine == null) {
                _scaleForJumpCoroutine = ScaleForJumpCoroutine();
                StartForkCoroutine(_scaleForJumpCoroutine);
            }
        }

        /// <summary>
        /// The first touch moves the character even when movement touches are disabled, by enabling
        /// them for this one call and restoring the flag. It also schedules the first movement
        /// start sound window.
        /// </summary>
        protected virtual void ProcessFirstTouch(TouchHandler.TouchType touchType) {
            if(!_movementTouchEnabled) {
                _movementTouchEnabled = true;
                ProcessMovementTouch(touchType);
                _movementTouchEnabled = false;
            }
            _nextMovementStartSfxTime = Time.timeSinceLevelLoad + UnityEngine.Random.Range(_movementStartSfxDelayMin, _movementStartSfxDelayMax);
        }

        /// <summary>
        /// Only STATIC, LIFT and VOLATILE cubes count as floor; every other cube type is treated as
        /// no floor.
        /// </summary>
        protected bool IsFloorObject(ColliderData data) {
            if(data.Cube.CubeType == Cube.Type.STATIC || 
               data.Cube.CubeType == Cube.Type.LIFT || 
               data.Cube.CubeType == Cube.Type.VOLATILE) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true on the first collider at the feller's position whose ColliderData is a
        /// floor cube, and false when none is.
        /// </summary>
        protected bool FellerFloorTest(GameObject fellerObj) {
            Collider[] cols = Utils.Intersections(fellerObj.transform.position);
            ColliderData data = null;
            for(int i = 0; i < cols.Length; i++) {
                data = cols[i].gameObject.GetComponent<ColliderData>();
                if(data != null) {
                    if(IsFloorObject(data)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the current forward for RotateToSide, then faces the model along the right axis of
        /// the segment's first child. With maxRadiansDelta 360 the turn completes in one call, and
        /// the y component is zeroed to keep the model upright.
        /// </summary>
        protected void RotateToCam() {
            if(_rotatedToCam) {
                return;
            }
            _forwardBeforeRotateToCam = _characterModelObj.transform.forward;
            Vector3 rotateDirection = Vector3.RotateTowards(_characterModelObj.transform.forward, _actualSegmentObj.transform.GetChild(0).transform.right, 360.0f, 0.0f);
            rotateDirection = new Vector3(rotateDirection.x, 0.0f, rotateDirection.z);
            _characterModelObj.transform.forward = rotateDirection;
            _rotatedToCam = true;
        }

        /// <summary>
        /// Returns null when no feller has that name.
        /// </summary>
        protected Feller GetFeller(string name) {
            return _fellers.Find(x => x.Name == name);
        }

        /// <summary>
        /// Runs once each time IdleTest sees the animator return to Idle. A floor under the test
        /// point docks the character, may turn it to the new segment, and then replays any stored
        /// touch. No floor starts a floor-missing death at the model's position.
        /// </summary>
        protected virtual void OnIdleBegan() {
            if(_isDead) {
                return;
            }

            if(_jumpParticles != null) {
                _jumpParticles.Stop();
            }

            MessengerGlobal<Character>.Broadcast("CHARACTER_IDLE_BEGAN", this);          

            ColliderData floorData = FloorTest(gameObject);

            if(floorData != null) {
                ProcessFloorCollision(floorData);
                if(_unhandledTouch) {
                    _unhandledTouch = false; 
                    ProcessMovementTouch(_unhandledTouchType);
                }
            }
            else {    
                StartForkCoroutine(ProcessDeathCoroutine(DeathType.FLOOR_MISSING,null,CharacterModelObj.transform.position));
            }
        }

        /// <summary>
        /// Fall sequence for a missing floor: a short pause and voice, a 90 degree spin, another
        /// pause, then the endless fall is started alongside and this routine waits 0.5 seconds
        /// more.
        /// </summary>
        protected System.Collections.IEnumerator ProcessFullSequenceFallDownCoroutine() {
            yield return new WaitForSeconds(0.15f);
            Audio.SfxCtrl.Play("CharacterVoice_Oou");

            yield return StartChildCoroutine(RotateForMissingFloorCoroutine());
            yield return new WaitForSeconds(0.3f);
                
            Audio.SfxCtrl.Play("Death_0");
            // Reassigning the field means that when ProcessDeathCoroutine later calls
            // StopCoroutine on it, it targets this endless fall instead of the finished sequence.
            _fallDownCoroutine = FallDownCoroutine();

            StartForkCoroutine(_fallDownCoroutine);
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Never ends on its own and relies on being stopped. Speed grows by 0.2 per frame, so the
        /// model drops 0.2, 0.4, 0.6 and so on, 0.1 × n × (n + 1) units after n frames, while
        /// stretching 0.15 taller each frame.
        /// </summary>
        protected System.Collections.IEnumerator FallDownCoroutine() {
            float speed = 0.0f;
            float speedIncrement = 0.2f;
            Vector3 originPosition = CharacterModelObj.transform.position;

            while(true) {
                speed += speedIncrement;
                CharacterModelObj.transform.position = new Vector3(originPosition.x,CharacterModelObj.transform.position.y - speed, originPosition.z);
                CharacterModelObj.transform.localScale = new Vector3(CharacterModelObj.transform.localScale.x, CharacterModelObj.transform.localScale.y + 0.15f, CharacterModelObj.transform.localScale.z); 
                yield return null;
            }
        }

        /// <summary>
        /// Turns the model 90 degrees about the vertical axis through the root's position, one step
        /// per frame: 25, 25, 25, then the remaining 15.
        /// </summary>
        protected System.Collections.IEnumerator RotateForMissingFloorCoroutine() {
            float angle = 90 , step= 25 , actualStep = 0;
            while(angle > 0){
                if(angle < step){
                    actualStep = angle;
                    angle = 0;
                }
                else{
                    angle -= step;
                    actualStep = step;
                }
                CharacterModelObj.transform.RotateAround(transform.position,new Vector3(0,1,0),actualStep);
                yield return null;
            }

        }

        /// <summary>
        /// Spawns death particles at the character, colours them with DeathParticlesColor, hides
        /// the character and aims the particles along the line from the killer toward the body
        /// collider. Setting sharedMaterial changes the colour on every renderer using that
        /// material.
        /// </summary>
        protected void PlayDeathParticles(Vector3 killerPosition, Vector3 characterPosition) {     

            GameObject deathParticles = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/DeathParticles")); 
            deathParticles.transform.position = characterPosition;
            ParticleSystem particles = deathParticles.GetComponentInChildren<ParticleSystem>();
            Renderer particlesRenderer = particles.GetComponent<Renderer>();
            particlesRenderer.sharedMaterial.color = DeathParticlesColor;
            Audio.SfxCtrl.Play("Death_1");
            DisableVisualRenderers();
            particles.Play();

            Vector3 rotateDirection = Vector3.RotateTowards(particles.transform.forward, BodyCollider.transform.position - killerPosition, 360.0f, 0.0f);
            particles.transform.forward = rotateDirection;
        }

        /// <summary>
        /// Subclass setup runs before any message can arrive; registration is skipped if it already
        /// happened.
        /// </summary>
        private void Awake() {
            OnAwake();
            if(!_messagesRegistered) {
                AddMessages();
            }
        }

        /// <summary>
        /// Setup order matters here. A stored model name that differs from this model makes this
        /// object replace itself and return early, so nothing below runs for it; zombies keep their
        /// own model. A zombie is placed at StartingPosition, flattened to zero height and grown
        /// back. Other characters, unless created by a model change, start on their segment's start
        /// cube and dock to it.
        /// </summary>
        private void Start() {
            IsPaused = false;
            TeleportInProgress = false;
            _scaleForJump = new Vector3(1.4f , 0.75f , 1.2f);
            _scaleFromJump = new Vector3(1.0f,1.0f,1.0f);
            BodyCollider = _bodyColliders[0] as SphereCollider;

            if(PlayerPrefs.HasKey("CHARACTER_MODEL_NAME")) {
                if(!IsZombie) {
                    string name = PlayerPrefs.GetString("CHARACTER_MODEL_NAME");
                    if(name != _characterObj.name) {
                        ChangeCharacterModelOnStart(name);
                        return;
                    }
                }
            }

            IsPlayer = (this as PlayerCharacter) != null;

            // Without an assigned segment the first child of "Playground/Segments" becomes the
            // current one.
            if(_actualSegmentObj == null) {
                GameObject segmentsObj =  GameObject.Find("Playground/Segments");
                    if(segmentsObj.transform.childCount > 0) {
                        _actualSegmentObj = GameObject.Find("Playground/Segments").transform.GetChild(0).gameObject;
                    }
            }
            _actualSegmentScript = _actualSegmentObj.GetComponentInChildren<Segment>();
            _animator = _characterObj.GetComponent<Animator>();

            _characterObjParent = GameObject.Find("GObjects/Characters");

            if(IsZombie) {
                _characterObj.transform.position = StartingPosition;
                _characterModelObj.transform.localScale = new Vector3(_characterModelObj.transform.localScale.x, 0.0f, _characterModelObj.transform.localScale.z);
                _zombieWakingUpCoroutine = ZombieWakingUpCoroutine();
                StartForkCoroutine(_zombieWakingUpCoroutine);
                MessengerGlobal<int>.Broadcast("COLORS_MANAGER_MSG_SET_ZOMBIE_THEME_IN", -1);
            }
            else {
                if(!ChangedFromGame) {
                    //Posicionar o personagem de acordo com o checkpoint
                    _characterObj.transform.position = new Vector3(
                        _actualSegmentScript.StartConnectionCube.gameObject.transform.position.x,
                        _actualSegmentScript.StartConnectionCube.gameObject.transform.position.y  + 0.5f,
                        _actualSegmentScript.StartConnectionCube.gameObject.transform.position.z);

                    if(_dock == null) {
                        ActivateDock(_actualSegmentScript.StartConnectionCube);
                    }

                    
                }
            }

            OnStart();
            MessengerGlobal<Character>.Broadcast("CHARACTER_START", this);

            RotateToCam();
        }

        /// <summary>
        /// Grows the model's scale toward one by a factor of 4 × deltaTime per frame and snaps to
        /// exactly one once the height passes 0.9, which ends the loop. It then reports the end of
        /// the zombie teleport and clears the field that ZombieWakeUpInProgress reads.
        /// </summary>
        private System.Collections.IEnumerator ZombieWakingUpCoroutine() {
            Audio.SfxCtrl.Play("Lift");
            while(_characterModelObj.transform.localScale.y < 1.0f) {
                _characterModelObj.transform.localScale = Vector3.Lerp(_characterModelObj.transform.localScale, Vector3.one, 4 * Time.deltaTime);
                    if(_characterModelObj.transform.localScale.y > 0.9f) {
                        _characterModelObj.transform.localScale = Vector3.one;
                    }
                yield return null;
            }
            MessengerGlobal<Character, int>.Broadcast(MSG_TELEPORT_ACTION_ENDED, this, (int)TeleportType.ZOMBIE);
            _zombieWakingUpCoroutine = null;
        }

        /// <summary>
        /// A second request during a teleport is ignored. The started message always carries
        /// TELEPORT_TO_NEXT_START_CUBE whatever the teleport type.
        /// </summary>
        private void StartTeleportAction(int teleportType, float minDistanceFromDestinationCube) {
            if(TeleportInProgress) {
                return;
            }

            //Fixar personagem no checkpoint, desabilitar toque e animações
            MessengerGlobal<int, float>.Broadcast(MSG_TELEPORT_ACTION_STARTED, (int)TeleportAction.TELEPORT_TO_NEXT_START_CUBE, minDistanceFromDestinationCube);

            TeleportToNextStartCube(teleportType, minDistanceFromDestinationCube);
        }

        private void TeleportToNextStartCube(int teleportType, float minDistanceFromDestinationCube) {
            StartForkCoroutine(TeleportToNextStartCubeCoroutine(teleportType, minDistanceFromDestinationCube));
        }

        /// <summary>
        /// Shows every renderer collected in _visualRenderers.
        /// </summary>
        private void EnableVisualRenderers() {
            for(int i = 0; i < _visualRenderers.Count; i++) {
                _visualRenderers[i].enabled = true;
            }
        }

        /// <summary>
        /// Hides every renderer collected in _visualRenderers.
        /// </summary>
        private void DisableVisualRenderers() {
            for(int i = 0; i < _visualRenderers.Count; i++) {
                _visualRenderers[i].enabled = false;
            }
        }

        /// <summary>
        /// Only one token exists at a time: an earlier one is destroyed before a new one is placed
        /// at the given position.
        /// </summary>
        private void CreateZombieTokenUIMovable(Vector3 pos) {
            if(_zombieTokenUIMovable) {
                Destroy(_zombieTokenUIMovable);
            }
            _zombieTokenUIMovable = (GameObject)Instantiate(Resources.Load("Prefabs/Entities/ZombieTokenUIMovable"));
            _zombieTokenUIMovable.transform.position = pos;
        }

        /// <summary>
        /// Hides and undocks the character, then after 0.1 seconds picks a start cube further along
        /// and glides there. A normal teleport shows tinted particles and reappears at the end. A
        /// zombie teleport sends the token to the destination, waits, and replaces this object with
        /// a "Zombie" character. The distance reported to the UI is measured from where the
        /// teleport began.
        /// </summary>
        private System.Collections.IEnumerator TeleportToNextStartCubeCoroutine(int teleportType, float minDistanceFromDestinationCube) {
            TeleportInProgress = true;

            GameObject zombieCreateParticlesObj = null;
            ParticleSystem zombieCreateParticles = null;

            DisableVisualRenderers();
            DeactivateDock();
            RotateToSide();

            if(teleportType == (int)TeleportType.NORMAL) {
                Audio.SfxCtrl.Play("Teleport");
                _teleportMovementParticlesRenderer.sharedMaterial.color = DeathParticlesColor;
                _teleportStartParticlesRenderer.sharedMaterial.color = DeathParticlesColor;
                _teleportEndParticlesRenderer.sharedMaterial.color = DeathParticlesColor;
                _teleportStartParticles.Play();
                _teleportMovementParticles.Play();
            }

            yield return new WaitForSeconds(0.1f);

            Cube destinationCube = GetNearestStartCube(minDistanceFromDestinationCube);
            float distance = Vector3.Distance(transform.position, destinationCube.transform.position);
            Vector3 destinationPos = new Vector3(destinationCube.transform.position.x, destinationCube.transform.position.y + 0.5f, destinationCube.transform.position.z);
         
            if(teleportType == (int)TeleportType.ZOMBIE) {
                Audio.SfxCtrl.Play("Magic_1");
                ZombieTokenMovable tokenMovable = _zombieTokenUIMovable.GetComponent<ZombieTokenMovable>();

                // The token targets 0.15 above the landing point.
                tokenMovable.StartMovement(new Vector3(destinationPos.x, destinationPos.y + 0.15f, destinationPos.z), 3.0f, 0.5f);

                //Instanciar particula que surgirá no checkpoint do zumbí tal como existiu na entrada, mas não ativar
                zombieCreateParticlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/ZombieOutParticles"));
                zombieCreateParticlesObj.transform.position = destinationPos;

                zombieCreateParticles = zombieCreateParticlesObj.GetComponentInChildren<ParticleSystem>();
                StartForkCoroutine(PlayZombieWakeUpParticlesCoroutine(zombieCreateParticles, tokenMovable));
            }   

            float movementLerpFactor = 3.0f;

            // Each frame closes 3 × deltaTime of the remaining gap; at 60 frames per second that
            // is 5% per frame. The loop stops within 0.5 units and then snaps exactly.
            while(Vector3.Distance(_characterObj.transform.position, destinationPos) > 0.5f) {
                _characterObj.transform.position = Vector3.Lerp(_characterObj.transform.position, destinationPos , movementLerpFactor * Time.deltaTime);
                yield return null;
            }
            _characterObj.transform.position = destinationPos;
            MessengerGlobal<int, bool, bool>.Broadcast("UI_INCREMENT_DISTANCE_VALUE", (int)distance, false, false);

            bool createZombieCharacter = false;

            if(teleportType == (int)TeleportType.NORMAL) {
                EnableVisualRenderers();
                _teleportMovementParticles.Stop();
                _teleportEndParticles.Play();
                Audio.SfxCtrl.Play("Teleport");
            }
            else if(teleportType == (int)TeleportType.ZOMBIE) {
                // Gives the token time to land and the prepared particles time to play before the
                // zombie appears.
                yield return new WaitForSeconds(1.5f);
                zombieCreateParticles.Stop();
                StartForkCoroutine(DelayedDestroy(2.0f, zombieCreateParticlesObj));
                _characterModelObj.transform.forward = _characterObj.transform.forward;
                _characterModelObj.transform.localPosition = Vector3.zero;
                _characterModelObj.transform.localScale = Vector3.one;
                createZombieCharacter = true;
            }
            // Updates the current segment and turns the character if the destination lies on a
            // segment facing a different way.
            ForwardVectorTest(destinationCube);
            TeleportInProgress = false;

            // The replacement's StartingPosition and IsZombie are set right after it is created,
            // before its Start runs, so its Start takes the zombie path.
            if(createZombieCharacter) {
                yield return new WaitForEndOfFrame();
                Character zombieChar = CreateCharacterReplacement("Zombie");
                zombieChar.StartingPosition = destinationPos;
                zombieChar.IsZombie = true;
                Destroy(_characterObj);
            }
            else {
                MessengerGlobal<Character, int>.Broadcast(MSG_TELEPORT_ACTION_ENDED, this, teleportType);
            }
        }

        /// <summary>
        /// Waits until the token stops moving, spawns end particles 0.3 below it, removes the token
        /// and then plays the particles prepared at the destination.
        /// </summary>
        private System.Collections.IEnumerator PlayZombieWakeUpParticlesCoroutine(ParticleSystem particles, ZombieTokenMovable tokenMovable) {
            while(tokenMovable.InProgress) {
                yield return null;
            }
            GameObject particlesObj = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/ZombieTokenEnd"));
            particlesObj.transform.position = new Vector3(_zombieTokenUIMovable.transform.position.x, _zombieTokenUIMovable.transform.position.y - 0.3f, _zombieTokenUIMovable.transform.position.z);
            Destroy(tokenMovable.gameObject);
            _zombieTokenUIMovable = null;
            Audio.SfxCtrl.Play("Impact_0");
            particles.Play();
        }

        /// <summary>
        /// With a delay of zero or less the object is destroyed without waiting.
        /// </summary>
        private System.Collections.IEnumerator DelayedDestroy(float delay, GameObject obj) {
            if(delay > 0) {
                yield return new WaitForSeconds(delay);
            }
            Destroy(obj);
        }

        /// <summary>
        /// Walks the live segments in creation order, skipping all up to and including the current
        /// one. It returns the first later start cube that is farther than minDistance from the
        /// character or whose segment faces a different way. For example, with minDistance 3, a
        /// start cube 2 units ahead on a segment with the same facing is skipped. Returns null if
        /// the current segment is not listed or nothing qualifies.
        /// </summary>
        private Cube GetNearestStartCube( float minDistance) {
            bool start = false;
            for(int i = 0; i < _liveSegments.Count; i++) {
                if( _liveSegments[i] == _actualSegmentScript) {
                    start = true;
                    continue;
                }
                else if(start) {
                    if( Vector3.Distance(transform.position, _liveSegments[i].StartConnectionCube.transform.position) > minDistance || _actualSegmentObj.transform.forward != _liveSegments[i].StartConnectionCube.SegmentObj.transform.forward) {
                        return _liveSegments[i].StartConnectionCube;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The list is created on first use, so a character that has seen no creation message has
        /// none.
        /// </summary>
        private void NewSegmentCreated(Segment segment) {
            if(_liveSegments == null) {
                _liveSegments = new List<Segment>();
            }
            _liveSegments.Add(segment);
        }

        private void OldSegmentDestroyed(Segment segment) {
            _liveSegments.Remove(segment);
        }

        /// <summary>
        /// The message names no character, so every registered character that is neither paused nor
        /// dead starts a killer death.
        /// </summary>
        private void KilledByKillerObject(ColliderData colliderData, Vector3 characterPosition) {
            if (!IsPaused && !IsDead) {
                StartForkCoroutine(ProcessDeathCoroutine(DeathType.KILLER, colliderData, characterPosition));
            }
        }

        private void PauseEventPerformed(bool isPaused) {
            IsPaused = isPaused;
        }

        /// <summary>
        /// Restores the facing saved by RotateToCam; does nothing if the model is not turned to the
        /// camera.
        /// </summary>
        private void RotateToSide() {
            if(!_rotatedToCam) {
                return;
            }
            _characterModelObj.transform.forward = _forwardBeforeRotateToCam;
            _rotatedToCam = false;
        }

        /// <summary>
        /// Unregisters only when AddMessages has run.
        /// </summary>
        private void OnDestroy() {
            if(_messagesRegistered) { 
               RemoveMessages();
            }
        }

        private void TouchHandled(TouchHandler.TouchType touchType) {
            ProcessMovementTouch(touchType);
        }

        private void TouchBegan(Vector3 position) {
            ProcessTouchBegan(position);
        }

        private void FirstTouchHandled(TouchHandler.TouchType touchType) {
            ProcessFirstTouch(touchType);
        }

        /// <summary>
        /// Spawns a replacement with the stored model and destroys this character's root object.
        /// </summary>
        private void ChangeCharacterModelOnStart(string modelName) {
            if(modelName != _characterObj.name) {
                CreateCharacterReplacement(modelName);
                Destroy(_characterObj);
            }
        }

        /// <summary>
        /// Squashes the model toward _scaleForJump by 9 × deltaTime per frame and snaps once the
        /// height is within 0.05 of 0.75. It clears its own field so a later touch-down can start
        /// it again.
        /// </summary>
        private System.Collections.IEnumerator ScaleForJumpCoroutine() {
            if(IsDead) {
                _scaleForJumpCoroutine = null;
                yield break;
            }

            while(true) {
                 _characterModelObj.transform.localScale =  Vector3.Lerp(_characterModelObj.transform.localScale, _scaleForJump , _scaleForJumpLerpFactor * Time.deltaTime);

                 float delta = Mathf.Abs(_characterModelObj.transform.localScale.y - _scaleForJump.y);
                 if(delta < 0.05f) {
                 	_characterModelObj.transform.localScale = _scaleForJump;
                    _scaleForJumpCoroutine = null;
                 	yield break;
                 }
            	yield return null;
            }
        }

        /// <summary>
        /// A dead character asks the game to restart the scene and still goes on to the swap. The
        /// new object must contain a PlayerCharacter, which is marked ChangedFromGame so its Start
        /// keeps the inherited position.
        /// </summary>
        private void ChangeCharacterModel(string modelName) {
            if(IsDead) {
                valdetix.Sys.Singleton<GameSingleton>.Instance.RestartScene();
            }

            if(modelName != _characterObj.name) {
                Character newChar = CreateCharacterReplacement(modelName);
                PlayerCharacter playerCharacter = newChar.CharacterObj.GetComponentInChildren<PlayerCharacter>();
                playerCharacter.ChangedFromGame = true;
                Destroy(_characterObj);
            }
        }

        /// <summary>
        /// Removes this character's AudioListener so only the replacement's listener stays active.
        /// It builds the prefab from "Prefabs/Entities/Characters/" plus the model name, gives it
        /// the same pose, copies shared state and hands over the dock. The caller destroys the old
        /// object.
        /// </summary>
        private Character CreateCharacterReplacement(string modelName) {
            UnityEngine.Object.Destroy(_audioListener);
            string objPath = "Prefabs/Entities/Characters/" + modelName;

            GameObject newCharObj = (GameObject)Instantiate(Resources.Load(objPath));
            newCharObj.transform.parent = GameObject.Find("GObjects/Characters").transform;
            newCharObj.transform.position = _characterObj.transform.position;
            newCharObj.transform.forward = _characterObj.transform.forward;

            MonoBehaviourExtend.RemoveCloneFromName(newCharObj);
            Character newChar = newCharObj.GetComponentInChildren<Character>();
            newChar.Copy(this);
            AudioListener newCharAL = newChar.gameObject.GetComponent<AudioListener>();
            newCharAL.enabled = true;

            // Undocking first releases the cube and restores the old root's parent, so the new
            // character can dock to the same cube; its Start then skips docking because _dock is
            // already set.
            if(Dock != null) {
                Cube tmp = Dock;
                DeactivateDock();
                newChar.ActivateDock(tmp);
            }

            return newChar;
        }

        /// <summary>
        /// Only the character standing on the vanished volatile cube reacts, by undocking and
        /// starting a floor-missing death.
        /// </summary>
        private void VolatileDisappear(VolatileCube vol) {
            if(_dock == vol) {
                DeactivateDock();
                StartForkCoroutine(ProcessDeathCoroutine(DeathType.FLOOR_MISSING,null,CharacterModelObj.transform.position));
            }
        }

        /// <summary>
        /// The message is global, so each character ignores triggers meant for another. With
        /// automatic identification the trigger comes from IdentityAnimation as if for a plain
        /// TOUCH.
        /// </summary>
        private void AnimationTriggerFired(Character character, string triggerName, bool identifyMovementAutomatically) {
            if(character != this) {
                return;
            }
            if(identifyMovementAutomatically) {
                SetAnimationTrigger(IdentityAnimation(TouchHandler.TouchType.TOUCH)); 
            }
            else {
                SetAnimationTrigger(triggerName);
            }
        }

        /// <summary>
        /// An empty trigger does nothing, which lets IdentityAnimation return String.Empty to
        /// refuse a move.
        /// </summary>
        private void SetAnimationTrigger(string trigger) {
            if(trigger == String.Empty) {
                return;
            }

            //Correção de posição quando em cima de um Volátil, pois o mesmo está em movimento e com isso observam-se 
            //pequenas diferenças de posições entre o Volátil e o Personagem que sempre deixa de ser filho
            VolatileCube vol = _dock as VolatileCube;
            if(vol != null) {
                transform.position = new Vector3(
                    vol.gameObject.transform.position.x,
                    vol.gameObject.transform.position.y + (vol.CubeCollider.bounds.size.y * 0.5f),
                    vol.gameObject.transform.position.z);
            }

            // Any trigger containing "JumpUp" clears the remembered dock, so landing back on the
            // same cube docks again.
            if(trigger.IndexOf("JumpUp") != -1) {
                _previousDock = null;
            }
            // Leaving idle here and setting the skip counter is what makes IdleTest later detect
            // the landing and call OnIdleBegan, which then docks again.
            _animator.SetTrigger(trigger);
            _skipIdleTestCounter = 1;
            _isInIdle = false;

            DeactivateDock();
        }

        /// <summary>
        /// Only a live player reacts. The deadline is in scaled level time: a timeScale of 0.5 with
        /// duration 2 sets it 1 scaled second ahead, about 2 real seconds once the scale is
        /// reached. A running coroutine just picks up the new values, and when it ends
        /// Time.timeScale stays where it got.
        /// </summary>
        private void SetExpectedTimeScale(float timeScale, float lerpFactor, float duration) {
            if(_isDead || !IsPlayer) {
                return;
            }
            _expectedTimeScale = timeScale;
            _timeScaleLerpFactor = lerpFactor;
            _timeScaleDurationTime = Time.timeSinceLevelLoad + duration * _expectedTimeScale;

            if(!_timeScaleCoroutineInProgress) {
                StartForkCoroutine(TimeScaleCoroutine()); 
            }
        }

        /// <summary>
        /// The off-screen result is passed to IdleTest first so a landing off screen skips its step
        /// sound before death begins.
        /// </summary>
        private void Update() {
            UpdateMovementStartSfxAvailability();

            if(!IsPaused && !IsDead) {
                bool outOfScreen = OutOfScreen() && !IsImmortal;
                IdleTest(outOfScreen);
                if(outOfScreen) {

                    StartForkCoroutine(ProcessDeathCoroutine(DeathType.OUT_OF_SCREEN,null,CharacterModelObj.transform.position));
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the sound window once the scheduled time has passed; -1 means nothing is
        /// scheduled.
        /// </summary>
        private void UpdateMovementStartSfxAvailability() {
            if(!_movementStartSfxAvailable && _nextMovementStartSfxTime != -1.0f && _nextMovementStartSfxTime < Time.timeSinceLevelLoad) {
                _movementStartSfxAvailable = true;
            }
        }

        /// <summary>
        /// Two phases: while the skip counter is positive, it drops only on a frame where the
        /// animator is in neither Idle nor Start, meaning the move has started. After that, the
        /// first frame back in Idle marks idle and calls OnIdleBegan.
        /// </summary>
        private void IdleTest(bool outOfScreen){
            if(_skipIdleTestCounter > 0) {
                if(_animator.GetCurrentAnimatorStateInfo(0).nameHash != _anmIdleState) {
                    if(_animator.GetCurrentAnimatorStateInfo(0).nameHash != _anmStartState) {
                    _skipIdleTestCounter--;
                    }
                }
                return;
            }

            if(!_isInIdle) {
                if(_animator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdleState) {
                    if(_animator.GetCurrentAnimatorStateInfo(0).nameHash != _anmStartState) {
                        _isInIdle = true;
                        OnIdleBegan();
                        if(!outOfScreen) {
                            Audio.SfxCtrl.Play("CharacterMoveStep");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag keeps SetExpectedTimeScale from starting a second copy while this one runs.
        /// </summary>
        private System.Collections.IEnumerator TimeScaleCoroutine() {
            _timeScaleCoroutineInProgress = true;

            while(_timeScaleDurationTime > Time.timeSinceLevelLoad) {
                if(Time.timeScale != _expectedTimeScale) {
                    Time.timeScale = Mathf.Lerp(Time.timeScale, _expectedTimeScale , _timeScaleLerpFactor * Time.deltaTime);
                }
                yield return null;
            }
            _timeScaleCoroutineInProgress = false;
        }

        /// <summary>
        /// Ignored when already dead, teleporting, waking as a zombie or falling. With a zombie
        /// token available, the floor-missing fall or killer particles play, the token use is
        /// announced and a zombie teleport starts instead of dying. Without one, the subclass's
        /// DeathCoroutine runs between the start and end broadcasts, followed by OnDeathEnd.
        /// </summary>
        private System.Collections.IEnumerator ProcessDeathCoroutine(int deathType, ColliderData colliderData, Vector3 characterPosition) {
            if(_isDead || TeleportInProgress || _zombieWakingUpCoroutine != null || _fallDownCoroutine != null) {
                yield break;
            }
            _isDead = true;

            if(valdetix.Sys.Singleton<GameSingleton>.Instance.UseZombieToken()) {
                if(deathType == DeathType.FLOOR_MISSING) {

                    _fallDownCoroutine = ProcessFullSequenceFallDownCoroutine();
                    yield return StartChildCoroutine(_fallDownCoroutine);
                    yield return new WaitForSeconds(1f);
                    // Stops the endless fall that ProcessFullSequenceFallDownCoroutine stored in
                    // the field, about 1 second after the sequence finished.
                    StopCoroutine(_fallDownCoroutine);
                }
                else if(deathType == DeathType.KILLER) {
                    PlayDeathParticles(colliderData.Cube.transform.position, characterPosition);
                    yield return new WaitForSeconds(0.7f);
                }
                MessengerGlobal<int>.Broadcast("ZOMBIE_TOKEN_USED",-1);
                // Off-screen deaths require the destination to be more than 5 units away, others
                // more than 3.
                StartTeleportAction((int)TeleportType.ZOMBIE, (deathType == DeathType.OUT_OF_SCREEN) ? 5.0f : 3.0f);
                yield break;
            }
            else {
                MessengerGlobal<Character>.Broadcast("CHARACTER_DEATH_EVENT_START", this);
                yield return StartChildCoroutine(DeathCoroutine(deathType, colliderData, characterPosition));
                MessengerGlobal<Character>.Broadcast("CHARACTER_DEATH_EVENT_END", this);
                OnDeathEnd(); 
            }    
        }

        protected abstract void OnAwake();
        protected abstract void OnStart();
        /// <summary>
        /// Awaited inside ProcessDeathCoroutine, so CHARACTER_DEATH_EVENT_END and OnDeathEnd wait
        /// until it finishes.
        /// </summary>
        protected abstract System.Collections.IEnumerator DeathCoroutine(int deathType, ColliderData colliderData, Vector3 characterPosition);
        protected abstract void OnDeathEnd();
        /// <summary>
        /// Returns the animator trigger for a touch type; an empty string makes SetAnimationTrigger
        /// ignore it.
        /// </summary>
        protected abstract string IdentityAnimation(TouchHandler.TouchType touchType);

        /// <summary>
        /// Returns false for 0.5 seconds after each real check and always during a teleport;
        /// otherwise tests the viewport point against the 0 to 1 range widened by
        /// _outOfScreenDelta.
        /// </summary>
        private bool OutOfScreen() {
            if(Time.timeSinceLevelLoad - _outOfScreenTestTime < 0.5f) {
                return false;
            }
            _outOfScreenTestTime = Time.timeSinceLevelLoad;

            if(TeleportInProgress) {
                return false;
            }
            Vector2 viewportPoint = ViewportPoint();

            if(viewportPoint.x < -_outOfScreenDelta || viewportPoint.x > 1.0f + _outOfScreenDelta || viewportPoint.y < -_outOfScreenDelta || viewportPoint.y > 1.0f + _outOfScreenDelta) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Docks to the landed cube, then turns the character if that cube belongs to another
        /// segment.
        /// </summary>
        private void ProcessFloorCollision(ColliderData colliderData) {
            ActivateDock(colliderData.Cube);
            ForwardVectorTest(colliderData.Cube);
        }

        /// <summary>
        /// Acts only when the cube lies on a different segment. It takes the yaw of each forward
        /// with Atan2(x, z), truncates the difference to whole degrees, turns the root about its
        /// own position and asks the camera to follow. For example, a segment facing (1,0,0)
        /// against a character facing (0,0,1) gives 90 − 0 = 90 degrees.
        /// </summary>
        private void ForwardVectorTest(Cube cube) {
            if(_actualSegmentObj == cube.SegmentObj) {
                return;
            }
            _actualSegmentObj = cube.SegmentObj;
            _actualSegmentScript = _actualSegmentObj.GetComponentInChildren<Segment>();

            Vector3 actualCubeSegmentForward = cube.SegmentObj.transform.forward;
            Vector3 charForward = transform.forward;

            if(actualCubeSegmentForward != charForward) {
                float dif = Mathf.Atan2(actualCubeSegmentForward.x, actualCubeSegmentForward.z) - Mathf.Atan2(charForward.x, charForward.z);
                dif *= Mathf.Rad2Deg;
                dif = (int) dif;

                _characterObj.transform.RotateAround( gameObject.transform.position, new Vector3(0,1,0), dif);
                MessengerGlobal<int,Cube,float>.Broadcast("CAMERA_ROTATE",(int)dif,cube,5.0f);
            }
        }

        /// <summary>
        /// A character already docked stays on its cube; the cube it last docked is not docked
        /// again unless it is a lift. Lifts and volatile cubes become the root's parent so it rides
        /// with them. The character is then snapped onto the cube's top face.
        /// </summary>
        private void ActivateDock(Cube dock) {
            if(_dock != null) {
                return;
            }

            if(_previousDock == dock && dock.CubeType != Cube.Type.LIFT) {
              return;
            }

            _dock = dock;
            _previousDock = _dock;
            if( _dock.CubeType == Cube.Type.LIFT  || _dock.CubeType == Cube.Type.VOLATILE) {
                _characterObj.transform.parent = _dock.gameObject.transform;
            }

            _dock.ActivateDock();
            MessengerGlobal<Cube>.Broadcast("PLAYER_DOCK_ACTIVATED", _dock);

            SnapToCube(_dock);
        }

        /// <summary>
        /// Undoing ActivateDock: releases the cube, takes the root out from under a lift or
        /// volatile cube, announces the release and clears _dock.
        /// </summary>
        private void DeactivateDock() {
            if(_dock == null) {
                return;
            }
            _dock.DeactivateDock();
            if( _dock.CubeType == Cube.Type.LIFT || _dock.CubeType == Cube.Type.VOLATILE) {
                _characterObj.transform.parent = _characterObjParent.transform;
            }

            MessengerGlobal<Cube>.Broadcast("PLAYER_DOCK_DEACTIVATED", _dock);

            _dock = null;
        }

        private void SnapToCube(Cube cube) {
            _characterObj.transform.position = new Vector3(
                cube.gameObject.transform.position.x,
                cube.gameObject.transform.position.y + (cube.CubeCollider.bounds.size.y * 0.5f),
                cube.gameObject.transform.position.z);

            // The yaw is rounded to the nearest multiple of 10 degrees to remove drift from the
            // lerped turns, for example 93.4 and 89.9 become 90.
            float remnant = _characterObj.transform.eulerAngles.y % 10.0f;
            if(remnant > 5.0f) remnant -= 10.0f;
            _characterObj.transform.eulerAngles = new Vector3(_characterObj.transform.eulerAngles.x, _characterObj.transform.eulerAngles.y - remnant, _characterObj.transform.eulerAngles.z);
        }

        /// <summary>
        /// Collects the ColliderData of every collider at the feller's position, whatever its cube
        /// type.
        /// </summary>
        private List<ColliderData> FellerTest(GameObject fellerObj) {
            List<ColliderData> datalist = new List<ColliderData>();
            Collider[] cols = Utils.Intersections(fellerObj.transform.position);
            ColliderData data = null;
            for(int i = 0; i < cols.Length; i++) {
                data = cols[i].gameObject.GetComponent<ColliderData>();
                if(data != null) {
                    datalist.Add(data);
                }
            }
            return datalist;
        }

        /// <summary>
        /// Casts straight down from _floorTestPoint for up to 0.5 units and returns the hit's
        /// ColliderData only if it is a floor cube, otherwise null.
        /// </summary>
        private ColliderData FloorTest(GameObject obj) {
            RaycastHit hit;
            if(Physics.Raycast(_floorTestPoint.transform.position,-Vector3.up,out hit, 0.5f)) {
                ColliderData data = hit.collider.gameObject.GetComponent<ColliderData>();
                if(data != null) {
                    if(IsFloorObject(data)) {
                        return data;    
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Named marker object, looked up by name through GetFeller.
        /// </summary>
        [Serializable]
        protected class Feller
        {
            public string Name;
            public GameObject FellerObject;
        }

        /// <summary>
        /// Int codes passed as deathType to the death routines and DeathCoroutine.
        /// </summary>
        public class DeathType {
            public const int UNDEFINED = 0;
            public const int OUT_OF_SCREEN = 1;
            public const int FLOOR_MISSING = 2;
            public const int KILLER = 3;
        }

        /// <summary>
        /// Sent as an int in teleport messages; NORMAL shows teleport particles, ZOMBIE replaces
        /// the character on arrival.
        /// </summary>
        public enum TeleportType {
            NORMAL = 0,
            ZOMBIE = 1
        }

        public enum TeleportAction {
            TELEPORT_TO_NEXT_START_CUBE = 0
        }
    }
}
