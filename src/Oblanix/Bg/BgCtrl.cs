/*
 * Keeps a background object level with the player and swings it around a cube when the camera
 * turns. Start stores the starting offset to the player and subscribes to CAMERA_ROTATE. Each
 * message starts a coroutine that rotates this transform about the cube's position on the world Y
 * axis, a fixed step per frame, until the angle is used up. Update eases only the Y position
 * toward the player's Y plus the stored offset.
 */
using Common;
using Oblanix.Entities.Characters;
using Oblanix.Playground.Cubes;
using valdetix.Sys;
using UnityEngine;
using System.Collections;

namespace Oblanix.Bg
{
    public class BgCtrl : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private PlayerCharacter _playerCharacter;

        [SerializeField]
        private bool _followingInY = true;
        [SerializeField]
        private float _followingInYLerpFactor = 0.5f;

        private Vector3 _offsetFromCharacter;

        /// <summary>
        /// Falls back to the player character from GameSingleton when none is set in the Inspector,
        /// and caches it.
        /// </summary>
        protected PlayerCharacter PlayerCharacter
        {
            get
            {
                if (_playerCharacter == null)
                    _playerCharacter = Singleton<GameSingleton>.Instance.PlayerCharacter();
                return _playerCharacter;
            }
        }

        private void Start()
        {
            // The player character must resolve here; only the Y part of this offset is read
            // later.
            _offsetFromCharacter = transform.position - PlayerCharacter.transform.position;
            MessengerGlobal<int, Cube, float>.AddListener("CAMERA_ROTATE", ProcessRotate);
        }

        private void OnDestroy()
        {
            MessengerGlobal<int, Cube, float>.RemoveListener("CAMERA_ROTATE", ProcessRotate);
        }

        private void ProcessRotate(int angle, Cube cube, float speed)
        {
            // Each message starts its own coroutine, so rotations that overlap run together and
            // add up.
            StartForkCoroutine(RotateCoroutine(angle, cube, speed));
        }

        private IEnumerator RotateCoroutine(float angle, Cube cube, float speed)
        {
            float actualAngle = Mathf.Abs(angle);
            // Step is degrees per frame and is not scaled by deltaTime, so a turn lasts longer in
            // real time at lower frame rates.
            float step = speed;

            while (actualAngle > 0)
            {
                gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1.0f, 0.0f), step * ((angle > 0) ? 1.0f : -1.0f));
                actualAngle -= step;
                if (actualAngle <= 0)
                {
                    // The leftover is zero or negative; it is applied against the turn's direction
                    // to undo the overshoot, e.g. 90 at step 7 overshoots by 8 and then turns back
                    // by -8.
                    float delta = actualAngle % 90.0f * ((angle > 0) ? 1.0f : -1.0f);
                    gameObject.transform.RotateAround(cube.gameObject.transform.position, new Vector3(0.0f, 1.0f, 0.0f), delta);
                }

                yield return null;
            }
        }

        private void Update()
        {
            UpdateFollowingInY();
        }

        private void UpdateFollowingInY()
        {
            if (!_followingInY) return;
            if (PlayerCharacter == null) return;
            if (PlayerCharacter.IsDead) return;

            // Each frame closes factor times deltaTime of the gap; for example, 0.5 at 0.02 s
            // closes 1% of it.
            float toPosY = Mathf.Lerp(transform.position.y, PlayerCharacter.transform.position.y + _offsetFromCharacter.y, _followingInYLerpFactor * Time.deltaTime);
            transform.position = new Vector3(transform.position.x, toPosY, transform.position.z);
        }

    }
}
