// Stand-in for the Unity engine: Camera with a perspective projection (headless; nothing is drawn).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] internal float m_FieldOfView = 60f;
        [SerializeField] internal float m_NearClipPlane = 0.3f;
        [SerializeField] internal Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        /// <summary>
        /// aspect has no setter in this stub and always follows the screen, whereas Unity lets a
        /// script set it.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        static Camera _main;

        // The enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                if (_main != null && _main.isActiveAndEnabled && _main.CompareTag("MainCamera")) return _main;
                return _main = World.SceneObjects().Where(go => go.tag == "MainCamera" && go.activeInHierarchy)
                    .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        float TanHalf { get { return (float)Math.Tan(m_FieldOfView * 0.5 * Math.PI / 180.0); } }

        // x and y from 0 to 1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z, t = TanHalf;
            return new Vector3(local.x / (z * t * aspect) * 0.5f + 0.5f, local.y / (z * t) * 0.5f + 0.5f, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float t = TanHalf, z = position.z;
            var local = new Vector3((position.x - 0.5f) * 2f * t * aspect * z, (position.y - 0.5f) * 2f * t * z, z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, m_NearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
