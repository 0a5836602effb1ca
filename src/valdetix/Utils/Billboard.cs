/*
 * After each frame's updates, turns this object so its forward and up axes match the main
 * camera's, so it faces the view flat.
 */
using UnityEngine;

namespace valdetix.Utils
{
    public class Billboard : MonoBehaviourExtend
    {
        //rotate to look at the camera
        void LateUpdate()
        {
            Vector3 targetPosition = transform.position + Camera.main.transform.rotation * Vector3.forward;
            Vector3 targetOrientation = Camera.main.transform.rotation * Vector3.up;
            transform.LookAt(targetPosition, targetOrientation);
        }
    }
}
