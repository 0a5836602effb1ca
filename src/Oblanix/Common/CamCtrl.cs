using System.Collections;
using Common;
using valdetix;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;
using UnityEngine;

namespace Oblanix.Common
{
    /// <summary>
    /// Scrolls the camera forward, with speed tied to the player's screen position, or trails the
    /// player in follow mode; also turns around cubes.
    /// </summary>
    public class CamCtrl : MonoBehaviourExtend
    {
        [SerializeField]
        private PlayerCharacter _playerCharacter;
        [SerializeField]
        private float _speedCenter = 2f;
        [SerializeField]
        private float _speedMax = 5f;
        [SerializeField]
        private float _speedMin = 1f;
        [SerializeField]
        private float _speedAccelerationMiddle = 0.5f;
        [SerializeField]
        private float _speedAccelerationUp = 0.5f;
        [SerializeField]
        private float _speedAccelerationDown = 0.5f;
        [SerializeField]
        private bool _followingInY = true;
        [SerializeField]
        private float _followingInYLerpFactor = 0.5f;
        /// <summary>
        /// Movement count from which teleports switch between follow and scrolling.
        /// </summary>
        [SerializeField]
        private int _cameraMovementFromJump = 100;
        /// <summary>
        /// The camera holds still until the first touch and again after the player dies.
        /// </summary>
        private bool _stopped = true;
        /// <summary>
        /// Non-null while a cube rotation runs; LateUpdate skips forward and follow movement while
        /// it is set.
        /// </summary>
        private IEnumerator _rotationCoroutine;
        private bool _paused;
        private bool _follow;
        private bool _delayedFollow;
        private float _actualSpeed;
        private int _expectedAngle;
        private int _movementsCount;
        private Vector3 _offsetFromCharacter;
        private Vector3 _camOriginLocalPosition;
        private Vector3 _followOffset;

        /// <summary>
        /// Falls back to the game singleton when no player is assigned, and caches the result.
        /// </summary>
        protected PlayerCharacter PlayerCharacter
        {
            get
            {
                if ((Object) this._playerCharacter == (Object) null)
                    this._playerCharacter = Singleton<global::Common.GameSingleton>.Instance.PlayerCharacter();
                return _playerCharacter;
            }
        }

        private void Start()
        {
            this._actualSpeed = this._speedCenter;
            // Captured once; only its y is used, to keep the camera's height relative to the
            // player.
            this._offsetFromCharacter = this.transform.position - this.PlayerCharacter.transform.position;
            MessengerGlobal<TouchHandler.TouchType>.AddListener("FIRST_TOUCH_PERFORMED", new Callback<TouchHandler.TouchType>(this.FirstTouchPerformed));
            MessengerGlobal<int, Cube, float>.AddListener("CAMERA_ROTATE", new Callback<int, Cube, float>(this.ProcessRotate));
            MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_START", new Callback<Character>(this.CharacterDeathEventStart));
            MessengerGlobal<bool>.AddListener("PAUSE_EVENT", new Callback<bool>(this.PauseEventPerformed));
            MessengerGlobal<int>.AddListener("MOVEMENTS_COUNT_CHANGED", new Callback<int>(this.MovementsCountChanged));
            MessengerGlobal<int, float>.AddListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", new Callback<int, float>(this.OnTeleportActionStart));
            MessengerGlobal<Character, int>.AddListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", new Callback<Character, int>(this.OnTeleportActionEnd));
            // Starts in follow mode, which lasts until the movement count reaches
            // _cameraMovementFromJump.
            this.StartFollow();
        }

        private void OnDestroy()
        {
            // A delegate rebuilt from the same method and target compares equal, so each removal
            // matches its registration.
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("FIRST_TOUCH_PERFORMED", new Callback<TouchHandler.TouchType>(this.FirstTouchPerformed));
            MessengerGlobal<int, Cube, float>.RemoveListener("CAMERA_ROTATE", new Callback<int, Cube, float>(this.ProcessRotate));
            MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", new Callback<Character>(this.CharacterDeathEventStart));
            MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", new Callback<bool>(this.PauseEventPerformed));
            MessengerGlobal<int>.RemoveListener("MOVEMENTS_COUNT_CHANGED", new Callback<int>(this.MovementsCountChanged));
            MessengerGlobal<int, float>.RemoveListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", new Callback<int, float>(this.OnTeleportActionStart));
            MessengerGlobal<Character, int>.RemoveListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", new Callback<Character, int>(this.OnTeleportActionEnd));
        }

        private void LateUpdate()
        {
            if (this._stopped || this._paused)
                return;
            if (!this._follow)
            {
                this.UpdateSpeedIncrement();
                if (this._rotationCoroutine == null)
                {
                    // Speed × deltaTime along the camera's own forward axis, e.g. 2 units/s at 60
                    // fps gives about 0.033 per frame.
                    Vector3 vector3 = new Vector3(this.transform.forward.x * (this._actualSpeed * Time.deltaTime), this.transform.forward.y * (this._actualSpeed * Time.deltaTime), this.transform.forward.z * (this._actualSpeed * Time.deltaTime));
                    this.transform.position = new Vector3(this.transform.position.x + vector3.x, this.transform.position.y + vector3.y, this.transform.position.z + vector3.z);
                }
                this.UpdateFollowingInY();
            }
            else
            {
                if ((Object) this.PlayerCharacter == (Object) null || this.PlayerCharacter.ZombieWakeUpInProgress)
                    return;
                Vector2 viewportPoint = (Vector2) Camera.main.WorldToViewportPoint(this.PlayerCharacter.transform.position);
                // No catch-up while the player is left of the viewport (x below 0).
                if (this._rotationCoroutine == null && (double) viewportPoint.x >= 0.0)
                {
                    // Closes 3 × deltaTime of the gap each frame, about 5% at 60 fps.
                    Vector3 vector3 = Vector3.Lerp(this.transform.position, this.PlayerCharacter.transform.position + this._followOffset, 3f * Time.deltaTime);
                    this.transform.position = vector3;
                }
                this.UpdateFollowingInY();
            }
        }

        private void UpdateSpeedIncrement()
        {
            if ((Object) this.PlayerCharacter == (Object) null)
                return;
            float x = this.PlayerCharacter.ViewportPoint().x;
            // Player in the left 40% of the screen eases speed toward the minimum, the right 40%
            // toward the maximum, the middle band toward the centre speed.
            if ((double) x < 0.400000005960464)
                this._actualSpeed = Mathf.Lerp(this._actualSpeed, this._speedMin, this._speedAccelerationDown * Time.deltaTime);
            else if ((double) x > 0.600000023841858)
                this._actualSpeed = Mathf.Lerp(this._actualSpeed, this._speedMax, this._speedAccelerationUp * Time.deltaTime);
            else
                this._actualSpeed = Mathf.Lerp(this._actualSpeed, this._speedCenter, this._speedAccelerationMiddle * Time.deltaTime);
        }

        private void UpdateFollowingInY()
        {
            if (!this._followingInY || (Object) this.PlayerCharacter == (Object) null)
                return;
            // With the default factor 0.5 at 60 fps, each frame closes under 1% of the height gap.
            float y = Mathf.Lerp(this.transform.position.y, this.PlayerCharacter.transform.position.y + this._offsetFromCharacter.y, this._followingInYLerpFactor * Time.deltaTime);
            this.transform.position = new Vector3(this.transform.position.x, y, this.transform.position.z);
        }

        private void MovementsCountChanged(int value)
        {
            this._movementsCount = value;
            // Follow ends only after the threshold; speed restarts at the minimum.
            if (this._movementsCount < this._cameraMovementFromJump || !this._follow)
                return;
            this._follow = false;
            this._actualSpeed = this._speedMin;
        }

        private void FirstTouchPerformed(TouchHandler.TouchType touchType)
        {
            if (!this._stopped)
                return;
            this._stopped = false;
        }

        private void ProcessRotate(int angle, Cube cube, float speed)
        {
            this._expectedAngle = angle;
            this._rotationCoroutine = this.RotateCoroutine((float) this._expectedAngle, cube, speed);
            this.StartForkCoroutine(this._rotationCoroutine);
        }

        private void PauseEventPerformed(bool isPaused) => this._paused = isPaused;

        private void OnTeleportActionStart(int value, float minDistanceFromDestination)
        {
            if (this._movementsCount < this._cameraMovementFromJump)
                return;
            // During a rotation, following is deferred until RotateCoroutine finishes.
            if (this._rotationCoroutine != null)
                this._delayedFollow = true;
            else
                this.StartFollow();
        }

        private void StartFollow()
        {
            this._follow = true;
            // Near the left edge (viewport x under 0.15), the follow target is shifted 5 units
            // back along CharacterObj's forward vector instead of keeping the current framing.
            if ((double) ((Vector2) Camera.main.WorldToViewportPoint(this.PlayerCharacter.transform.position)).x < 0.150000005960464)
                this._followOffset = this.transform.position - (this.PlayerCharacter.transform.position + this.PlayerCharacter.CharacterObj.transform.forward * 5f);
            else
                this._followOffset = this.transform.position - this.PlayerCharacter.transform.position;
        }

        private void OnTeleportActionEnd(Character character, int teleportType)
        {
            if (this._movementsCount < this._cameraMovementFromJump)
                return;
            // Teleport end returns to scrolling from the slowest speed.
            this._follow = false;
            this._actualSpeed = this._speedMin;
        }

        private IEnumerator RotateCoroutine(float angle, Cube cube, float speed)
        {
            // Turns speed degrees per frame until the magnitude of angle is used up; the sign of
            // angle sets the direction.
            float actualAngle = Mathf.Abs(angle);
            float step = speed;
            while ((double) actualAngle > 0.0)
            {
                this.gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1f, 0.0f), (float) ((double) step * ((double) angle > 0.0 ? 1.0 : -1.0)));
                actualAngle -= step;
                if ((double) actualAngle <= 0.0)
                {
                    // e.g. angle 90, speed 4: 23 steps turn 92°, leaving -2, so a -2° turn lands
                    // on 90°; for a negative angle the turn back is positive.
                    float num = actualAngle % 90f * ((double) angle > 0.0 ? 1f : -1f);
                    this.gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1f, 0.0f), num);
                }
                yield return (object) null;
            }
            // Yaw within 5° of 180 or 90 is snapped exactly; x and z rotation are zeroed too.
            if ((double) this.gameObject.transform.eulerAngles.y > 175.0 && (double) this.gameObject.transform.eulerAngles.y < 185.0)
                this.gameObject.transform.eulerAngles = new Vector3(0.0f, 180f, 0.0f);
            else if ((double) this.gameObject.transform.eulerAngles.y > 85.0 && (double) this.gameObject.transform.eulerAngles.y < 95.0)
                this.gameObject.transform.eulerAngles = new Vector3(0.0f, 90f, 0.0f);
            // Clearing this resumes movement in LateUpdate before any deferred follow starts.
            this._rotationCoroutine = null;
            if (!this._delayedFollow)
                yield break;
            this._delayedFollow = false;
            this.StartFollow();
        }

        private void CharacterDeathEventStart(Character character)
        {
            // Only the player's death stops the camera; the next first-touch event restarts it.
            if (!character.IsPlayer)
                return;
            this._stopped = true;
        }
    }
}
