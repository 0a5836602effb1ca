/*
 * Wraps Physics.OverlapSphere; the one-argument overload uses a 0.0001 radius, so it returns
 * colliders at almost exactly that point.
 */
using UnityEngine;
using valdetix;

namespace Oblanix.Common
{
	public class Utils : MonoBehaviourExtend
	{
        public static Collider[] Intersections(Vector3 position, float radius)
        {
            return Physics.OverlapSphere(position, radius);
        }
        
        public static Collider[] Intersections(Vector3 position)
        {
            float sphereSize = 0.0001f;
            return Intersections(position, sphereSize);
        }
	}
}
