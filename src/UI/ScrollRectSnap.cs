/*
 * Snaps the content of the ScrollRect on this object so that the child of _content nearest this
 * object's position ends up on that position. Each Update, once no finger or mouse button is down
 * and horizontal velocity is small, it picks the nearest child or the page set by GoToPage. It
 * then lerps the content toward the matching offset and pins it once the rounded positions agree.
 * MovementTest watches the content between frames and calls DragEnd when it comes to rest, which
 * retargets and notifies OnDragEnd handlers. OnDrag clears both targets, so a new drag cancels any
 * pending snap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using valdetix;
using valdetix.Utils;

namespace UI
{
    public class ScrollRectSnap : MonoBehaviour
    {
        public enum Direction
        {
            LEFT,
            RIGHT,
            UP,
            DOWN,
        }

        public delegate void OnDragEnd(GameObject target);

        [SerializeField]
        private GameObject _content;

        [SerializeField]
        private float _elasticity = 1.0f;
        [SerializeField]
        private float _velocitySnappingFactor = 200.0f;

        // ---------------

        private GameObject _target = null;
        private GameObject _forcedTarget = null;

        private bool _isOnLastScreen = false; public bool IsOnLastScreen { get { return _isOnLastScreen; } }
        private bool _isOnFirstScreen = false; public bool IsOnFirstScreen { get { return _isOnFirstScreen; } }

        private Vector3 _targetPosition;
        private ScrollRect _scroll = null;

        private bool _movementDetected = false;
        private Vector3 _previousPosition;

        /// <summary>
        /// Held as a plain Delegate and cast back to Callback&lt;Direction, bool, bool&gt; before
        /// use; a null or differently typed delegate results in no call.
        /// </summary>
        private System.Delegate _onMovementEndDelegate = null;

        // --------

        private event OnDragEnd OnDragEndEvent;
        public void SetOnDragEndHandler(OnDragEnd handler)
        {
            // Handlers accumulate with +=, so registering the same handler twice makes it run
            // twice per drag end.
            OnDragEndEvent += handler;
        }

        public void SetOnMovementEndDelegate(Callback<Direction, bool, bool> callback)
        {
            _onMovementEndDelegate = callback;
        }

        public void GoToPage(int pageIndex)
        {
            // Only stored here; Update moves there once input is released and velocity is low.
            // pageIndex must be below PagesCount(), or GetChild fails.
            _forcedTarget = _content.transform.GetChild(pageIndex).gameObject;
        }

        public int ActualPageIndex(ref GameObject actualObject)
        {
            int index = -1;

            // Returns -1 and leaves actualObject untouched when _content has no children.
            FindNearest(null, ref index, ref actualObject);

            return index;
        }

        public int PageIndex(GameObject pageObj)
        {
            for (int i = 0; i < _content.transform.childCount; ++i)
                if (_content.transform.GetChild(i).gameObject == pageObj)
                    return i;

            return -1;
        }

        public void DragEnd()
        {
            _movementDetected = false;

            int index = -1;
            GameObject scrollRecordObj = null;

            // FindNearest returns null when _content has no children, so this needs at least one
            // page.
            _target = FindNearest(null, ref index, ref scrollRecordObj).gameObject;
            RecomputeTargetPosition(_target);

            if (OnDragEndEvent != null)
                OnDragEndEvent(_target);
        }

        public void DragEnd(BaseEventData baseEvent)
        {
            DragEnd();
        }

        public void OnDrag()
        {
            _target = null;
            _forcedTarget = null;
        }

        public void OnDrag(BaseEventData baseEvent)
        {
            OnDrag();
        }

        /// <summary>
        /// Gives 0 when this object sits on the nearest page, rising to 1 at the midpoint toward
        /// the second-nearest page. With pages 10 units apart, nodeDistance is 5, and standing 2
        /// units from the nearest page gives 2 / 5 = 0.4. Past the midpoint it returns 1 on the
        /// first or last page, and otherwise the mirrored remainder.
        /// </summary>
        public float HalfProgress()
        {
            if (_content.transform.childCount < 2)
                return 0;

            int currentIndex = -1;
            int nextIndex = -1;
            GameObject scrollRecordObj = null;

            Transform currentTransform = FindNearest(null, ref currentIndex, ref scrollRecordObj);
            Transform nextTransform = FindNearest(currentTransform, ref nextIndex, ref scrollRecordObj);

            float nodeDistance = Vector3.Distance(currentTransform.position, nextTransform.position) * 0.5f;
            float distance = Vector3.Distance(transform.position, currentTransform.position);

            if (distance > nodeDistance)
            {
                if (currentIndex == 0 || currentIndex == _content.transform.childCount - 1)
                    return 1;

                distance = nodeDistance - (distance % nodeDistance);
            }
            else
            {
                distance = distance % nodeDistance;
            }

            return distance / nodeDistance;
        }

        public int PagesCount()
        {
            return _content.transform.childCount;
        }

        /// <summary>
        /// Linear scan with a strict &lt;, so on equal distances the lowest index wins, and the
        /// exception child is skipped. index and scrollRecordObj are written only when a child is
        /// picked; otherwise the caller's values stay.
        /// </summary>
        public Transform FindNearest(Transform exception, ref int index, ref GameObject scrollRecordObj)
        {
            float minDistance = float.MaxValue;
            Transform nearest = null;

            Transform child = null;

            for (int i = 0; i < _content.transform.childCount; ++i)
            {
                child = _content.transform.GetChild(i);

                float distance = Vector3.Distance(child.position, transform.position);
                if (distance < minDistance && child != exception)
                {
                    minDistance = distance;
                    index = i;

                    nearest = _content.transform.GetChild(i);
                    scrollRecordObj = _content.transform.GetChild(i).gameObject;
                }
            }

            return nearest;
        }

        private void Start()
        {
            _scroll = gameObject.GetComponent<ScrollRect>();
        }

        private void Update()
        {
            HalfProgress();

            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                // Together the two ranges accept any x velocity strictly between
                // -_velocitySnappingFactor and +_velocitySnappingFactor. With 200, a fling at 250
                // keeps coasting until ScrollRect inertia slows it below 200.
                if (_scroll.velocity.x < _velocitySnappingFactor && _scroll.velocity.x >= 0 ||
                    _scroll.velocity.x > -_velocitySnappingFactor && _scroll.velocity.x <= 0)
                {
                    int index = -1;

                    GameObject scrollRecordObj = null;
                    GameObject target = FindNearest(null, ref index, ref scrollRecordObj).gameObject;

                    if (_forcedTarget != null)
                        target = _forcedTarget;

                    // The target position is recomputed only when the chosen child changes, so the
                    // snap heads for a fixed world position while the content moves.
                    if (target != _target)
                    {
                        _target = target;
                        RecomputeTargetPosition(_target);
                    }

                    // Each frame this covers the fraction _elasticity * deltaTime of the remaining
                    // gap; with 1 at 60 fps that is about 1.7%. A product of 1 or more makes Lerp
                    // clamp and jump straight to the target.
                    _content.transform.position =
                        Vector3.Lerp(_content.transform.position, _targetPosition, _elasticity * Time.deltaTime);

                    float x = Tools.Round(_content.transform.position.x, 2);
                    float y = Tools.Round(_content.transform.position.y, 2);
                    float z = Tools.Round(_content.transform.position.z, 2);

                    // Lerp only approaches its target, so arrival is tested after Tools.Round with
                    // 2 on each axis. On arrival the content is pinned and both targets are
                    // cleared, so free scrolling resumes.
                    if (Mathf.Approximately(x, Tools.Round(_targetPosition.x, 2)) &&
                        Mathf.Approximately(y, Tools.Round(_targetPosition.y, 2)) &&
                        Mathf.Approximately(z, Tools.Round(_targetPosition.z, 2)))
                    {
                        _content.transform.position = new Vector3(x, y, z);
                        _target = null;
                        _forcedTarget = null;
                    }
                }
            }         

            // Runs after the snap step, so the snap's own motion also counts as movement and its
            // end triggers DragEnd as well.
            MovementTest();
        }

        private void MovementTest()
        {
            // A drag ends on the first frame the content stops moving after it has moved. On
            // phones that also needs no touches, and elsewhere the mouse button must be up.
            if (!_movementDetected && _previousPosition != _content.transform.position)
            {
                _movementDetected = true;
            }
            else if (_movementDetected && _previousPosition == _content.transform.position)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                {
                    if (Input.touchCount == 0)
                        DragEnd();
                }
                else if (!Input.GetMouseButton(0))
                {
                    DragEnd();
                }
            }

            // Stored last, so the next frame compares against this frame's final position.
            _previousPosition = _content.transform.position;
        }

        private void OnMovementEnd(Direction dir, bool firstScreen, bool lastScreen)
        {
            Callback<Direction, bool, bool> callback = _onMovementEndDelegate as Callback<Direction, bool, bool>;
            if (callback != null)
                callback(dir, firstScreen, lastScreen);
        }

        private void RecomputeTargetPosition(GameObject target)
        {
            // Shifts the content by the target's offset from this object. With content at (0,0,0),
            // target at (3,0,0) and this object at (1,0,0), the offset is (2,0,0), so the content
            // aims for (-2,0,0), which puts the target at (1,0,0).
            _targetPosition = _content.transform.position - (target.transform.position - transform.position);
        }
    } // class ScrollRectSnap
} // namespace UI
