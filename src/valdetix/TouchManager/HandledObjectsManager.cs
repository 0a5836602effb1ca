/*
 * Routes touch phases to the Selectable under the finger. Each handler casts a ray from the camera
 * through the touch position, and the subclass reorders the hits. The first hit's transform is the
 * handled object. The _selectable field carries the touched object across calls: it is set on
 * begin, may change on move, and is released on end or cancel. The fields hold one selection
 * shared by all fingers rather than one per touch. Every handler returns the prioritized hit list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace valdetix.TouchManager
{
    public abstract class HandledObjectsManager : MonoBehaviourExtend
    {
        [SerializeField]
        private Camera _camera = null;

        protected Selectable _selectable = null;
        protected Transform _handledTransform = null;

        public virtual List<RaycastHit> OnTouchBegan(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();

            // RayCast replaces allHits through ref, so the empty list created above is only a
            // placeholder.
            _handledTransform = RayCast(ttouch.ActualPosition, ref allHits);
            if (_handledTransform != null)
            {
                // Only a Selectable on the hit transform itself is found, not one on a parent.
                _selectable = _handledTransform.GetComponent<Selectable>();
                if (_selectable != null && !_selectable.TouchManagerIgnored)
                {
                    _selectable.TouchBegan(ttouch, _handledTransform);
                }
            }
            return allHits;
        }

        public virtual List<RaycastHit> OnTouchMoved(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();

            _handledTransform = RayCast(ttouch.ActualPosition, ref allHits);

            // The Selectable held from earlier gets the move even when the ray now hits something
            // else, so it can update its highlight. It is then released, and a later move may pick
            // up a different Selectable.
            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchMoved(ttouch, _handledTransform);
                if (_handledTransform != _selectable.transform) _selectable = null;
            }
            else if (_handledTransform != null)
            {
                _selectable = _handledTransform.GetComponent<Selectable>();
                if (_selectable != null && !_selectable.TouchManagerIgnored)
                {
                    if (_handledTransform == _selectable.transform) _selectable.TouchMoved(ttouch, _handledTransform);
                }
            }
            
            return allHits;
        }

        public virtual List<RaycastHit> OnTouchEnded(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();

            // The ray here only fills the returned list. The release goes to the Selectable held
            // from earlier, whatever is under the finger now.
            RayCast(ttouch.ActualPosition, ref allHits);

            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchEnded(ttouch);
                _selectable = null;
            }

            return allHits;
        }

        public virtual List<RaycastHit> OnTouchCanceled(TTouch ttouch)
        {
            List<RaycastHit> allHits = new List<RaycastHit>();

            RayCast(ttouch.ActualPosition, ref allHits);

            if (_selectable != null && !_selectable.TouchManagerIgnored)
            {
                _selectable.TouchCanceled(ttouch);
                _selectable = null;
            }
            return allHits;
        }

        /// <summary>
        /// Implementations reorder or filter the hits in place; the first entry left with a
        /// transform becomes the handled object.
        /// </summary>
        protected abstract void ApplyRaycastPriorities(ref List<RaycastHit> allHits);

        protected virtual Transform RayCast(Vector2 touchPos, ref List<RaycastHit> allHits)
        {
            // This requires _camera to be assigned.
            Ray ray = _camera.ScreenPointToRay(touchPos);
            allHits = new List<RaycastHit>(Physics.RaycastAll(ray));

            ApplyRaycastPriorities(ref allHits);

            foreach (RaycastHit hit in allHits)
            {
                if (hit.transform != null)
                {
                    return hit.transform;
                }
            }
            return null;
        }
    }
}
