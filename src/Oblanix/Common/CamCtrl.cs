/*
 * Moves the camera in two alternating modes: it follows the player at a smoothed fixed offset, or
 * it moves along its own forward axis at a speed that adapts to where the player sits across the
 * screen. Global message listeners, added in Start and removed in OnDestroy, switch between the
 * modes. Reaching the movement-count threshold or ending a teleport switches to auto-advance, and
 * a teleport start switches back to following. Rotation requests turn the camera around a cube
 * over several frames, and no position movement happens while that runs. Nothing moves until a
 * first touch clears the stopped flag, and a player death or a pause halts updates again.
 */
using System.Collections;
using Common;
using valdetix;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;
using UnityEngine;

namespace Oblanix.Common
{
    public class CamCtrl : MonoBehaviourExtend
    {
        /// <summary>
        /// Optional; when left unassigned, the PlayerCharacter property fetches the player from the
        /// game singleton on first use.
        /// </summary>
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
        /// Movement count at which following ends and auto-advance begins; both teleport handlers
        /// ignore events below it.
        /// </summary>
        [SerializeField]
        private int _cameraMovementFromJump = 100;
        /// <summary>
        /// Starts true, so LateUpdate does nothing until the first touch; a player death sets it
        /// again.
        /// </summary>
        private bool _stopped = true;
        /// <summary>
        /// Holds a value only while a rotation runs; LateUpdate uses it to hold position, and the
        /// teleport-start handler uses it to defer following.
        /// </summary>
        private IEnumerator _rotationCoroutine;
        private bool _paused;
        private bool _follow;
        /// <summary>
        /// Set when a teleport starts during a rotation, so that following begins once the rotation
        /// finishes.
        /// </summary>
        private bool _delayedFollow;
        private float _actualSpeed;
        private int _expectedAngle;
        private int _movementsCount;
        /// <summary>
        /// Camera position minus player position, captured at Start; only its y part is used, as
        /// the vertical target offset in both modes.
        /// </summary>
        private Vector3 _offsetFromCharacter;
        private Vector3 _camOriginLocalPosition;
        private Vector3 _followOffset;

        protected PlayerCharacter PlayerCharacter
        {
            get
            {
                // Caches the lookup; while no player is found, each get repeats it.
                if (_playerCharacter == null)
                    _playerCharacter = Singleton<GameSingleton>.Instance.PlayerCharacter();
                return _playerCharacter;
            }
        }

        private void Start()
        {
            _actualSpeed = _speedCenter;
            _offsetFromCharacter = transform.position - PlayerCharacter.transform.position;
            // Each listener added here has a matching removal in OnDestroy, so a destroyed camera
            // stops receiving these messages.
            MessengerGlobal<TouchHandler.TouchType>.AddListener("FIRST_TOUCH_PERFORMED", FirstTouchPerformed);
            MessengerGlobal<int, Cube, float>.AddListener("CAMERA_ROTATE", ProcessRotate);
            MessengerGlobal<Character>.AddListener("CHARACTER_DEATH_EVENT_START", CharacterDeathEventStart);
            MessengerGlobal<bool>.AddListener("PAUSE_EVENT", PauseEventPerformed);
            MessengerGlobal<int>.AddListener("MOVEMENTS_COUNT_CHANGED", MovementsCountChanged);
            MessengerGlobal<int, float>.AddListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", OnTeleportActionStart);
            MessengerGlobal<Character, int>.AddListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", OnTeleportActionEnd);
            // The camera begins in follow mode with its current framing as the offset, so Start
            // needs a player and a main camera to exist.
            StartFollow();
        }

        private void OnDestroy()
        {
            MessengerGlobal<TouchHandler.TouchType>.RemoveListener("FIRST_TOUCH_PERFORMED", FirstTouchPerformed);
            MessengerGlobal<int, Cube, float>.RemoveListener("CAMERA_ROTATE", ProcessRotate);
            MessengerGlobal<Character>.RemoveListener("CHARACTER_DEATH_EVENT_START", CharacterDeathEventStart);
            MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", PauseEventPerformed);
            MessengerGlobal<int>.RemoveListener("MOVEMENTS_COUNT_CHANGED", MovementsCountChanged);
            MessengerGlobal<int, float>.RemoveListener("Oblanix.Entities.Characters.Character.MSG_TELEPORT_ACTION_STARTED", OnTeleportActionStart);
            MessengerGlobal<Character, int>.RemoveListener("Oblanix.Entities.Characters.Character.TELEPORT_ACTION_ENDED", OnTeleportActionEnd);
        }

        private void LateUpdate()
        {
            if (_stopped || _paused)
                return;
            if (!_follow)
            {
                // Auto-advance mode: speed is adjusted first, then applied to this frame's
                // movement.
                UpdateSpeedIncrement();
                if (_rotationCoroutine == null)
                {
                    // Forward motion is skipped during a rotation so that it does not disturb the
                    // orbit around the cube.
                    transform.position += transform.forward * (_actualSpeed * Time.deltaTime);
                }
                UpdateFollowingInY();
            }
            else
            {
                if (PlayerCharacter == null || PlayerCharacter.ZombieWakeUpInProgress)
                    return;
                Vector2 viewportPoint = Camera.main.WorldToViewportPoint(PlayerCharacter.transform.position);
                // The pull toward the player applies only when no rotation runs and the player is
                // not left of the screen (viewport x below 0).
                if (_rotationCoroutine == null && viewportPoint.x >= 0f)
                {
                    // A factor of 3 times deltaTime closes a share of the gap each frame; at 60
                    // fps that is 0.05, about 5% per frame.
                    transform.position = Vector3.Lerp(transform.position, PlayerCharacter.transform.position + _followOffset, 3f * Time.deltaTime);
                }
                UpdateFollowingInY();
            }
        }

        private void UpdateSpeedIncrement()
        {
            if (PlayerCharacter == null)
                return;
            float viewportX = PlayerCharacter.ViewportPoint().x;
            // Three bands: left of 0.4 eases toward the minimum, right of 0.6 toward the maximum,
            // otherwise toward the centre speed. E.g. defaults, viewport x 0.7, deltaTime 0.02:
            // Lerp(2, 5, 0.01) gives 2.03.
            if (viewportX < 0.4f)
                _actualSpeed = Mathf.Lerp(_actualSpeed, _speedMin, _speedAccelerationDown * Time.deltaTime);
            else if (viewportX > 0.6f)
                _actualSpeed = Mathf.Lerp(_actualSpeed, _speedMax, _speedAccelerationUp * Time.deltaTime);
            else
                _actualSpeed = Mathf.Lerp(_actualSpeed, _speedCenter, _speedAccelerationMiddle * Time.deltaTime);
        }

        private void UpdateFollowingInY()
        {
            if (!_followingInY || PlayerCharacter == null)
                return;
            // Only y is eased, so this combines with either mode's horizontal movement.
            float y = Mathf.Lerp(transform.position.y, PlayerCharacter.transform.position.y + _offsetFromCharacter.y, _followingInYLerpFactor * Time.deltaTime);
            transform.position = new Vector3(transform.position.x, y, transform.position.z);
        }

        private void MovementsCountChanged(int value)
        {
            _movementsCount = value;
            // Counts below the threshold are ignored, as are counts that arrive when auto-advance
            // is already on; switching starts at the minimum speed so the camera speeds up
            // gradually.
            if (_movementsCount < _cameraMovementFromJump || !_follow)
                return;
            _follow = false;
            _actualSpeed = _speedMin;
        }

        private void FirstTouchPerformed(TouchHandler.TouchType touchType)
        {
            // Only the first touch after a stop matters; later touches change nothing.
            if (!_stopped)
                return;
            _stopped = false;
        }

        private void ProcessRotate(int angle, Cube cube, float speed)
        {
            _expectedAngle = angle;
            // The enumerator is stored before it starts, so the rotation counts as running from
            // this call onward.
            _rotationCoroutine = RotateCoroutine(_expectedAngle, cube, speed);
            StartForkCoroutine(_rotationCoroutine);
        }

        private void PauseEventPerformed(bool isPaused) => _paused = isPaused;

        private void OnTeleportActionStart(int value, float minDistanceFromDestination)
        {
            if (_movementsCount < _cameraMovementFromJump)
                return;
            // Following begins at once unless a rotation is running, in which case RotateCoroutine
            // starts it when it finishes.
            if (_rotationCoroutine != null)
                _delayedFollow = true;
            else
                StartFollow();
        }

        private void StartFollow()
        {
            // The follow offset is captured at the moment following begins and stays fixed until
            // the next call.
            _follow = true;
            // Near the left edge (viewport x under 0.15), the follow target is shifted 5 units
            // back along CharacterObj's forward vector instead of keeping the current framing.
            if (Camera.main.WorldToViewportPoint(PlayerCharacter.transform.position).x < 0.15f)
                _followOffset = transform.position - (PlayerCharacter.transform.position + PlayerCharacter.CharacterObj.transform.forward * 5f);
            else
                _followOffset = transform.position - PlayerCharacter.transform.position;
        }

        private void OnTeleportActionEnd(Character character, int teleportType)
        {
            if (_movementsCount < _cameraMovementFromJump)
                return;
            // Like reaching the movement threshold, this returns to auto-advance from the slowest
            // speed.
            _follow = false;
            _actualSpeed = _speedMin;
        }

        private IEnumerator RotateCoroutine(float angle, Cube cube, float speed)
        {
            // The angle's magnitude is consumed in steps of speed degrees, one step per frame,
            // turning in the angle's sign around the world up axis through the cube.
            float actualAngle = Mathf.Abs(angle);
            float step = speed;
            while (actualAngle > 0f)
            {
                gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1f, 0.0f), step * (angle > 0f ? 1f : -1f));
                actualAngle -= step;
                if (actualAngle <= 0f)
                {
                    // e.g. angle 90, speed 4: 23 steps turn 92°, leaving -2, so a -2° turn lands
                    // on 90°; for a negative angle the turn back is positive.
                    float delta = actualAngle % 90f * (angle > 0f ? 1f : -1f);
                    gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1f, 0.0f), delta);
                }
                yield return null;
            }
            // A yaw within 5 degrees of 180 or 90 is snapped exactly; the snap also sets x and z
            // rotation to zero.
            if (gameObject.transform.eulerAngles.y > 175f && gameObject.transform.eulerAngles.y < 185f)
                gameObject.transform.eulerAngles = new Vector3(0.0f, 180f, 0.0f);
            else if (gameObject.transform.eulerAngles.y > 85f && gameObject.transform.eulerAngles.y < 95f)
                gameObject.transform.eulerAngles = new Vector3(0.0f, 90f, 0.0f);
            // Cleared before any deferred follow so that LateUpdate resumes movement on the next
            // frame.
            _rotationCoroutine = null;
            if (!_delayedFollow)
                yield break;
            _delayedFollow = false;
            StartFollow();
        }

        private void CharacterDeathEventStart(Character character)
        {
            // Deaths of characters other than the player leave the camera running.
            if (!character.IsPlayer)
                return;
            _stopped = true;
        }
    }
}
