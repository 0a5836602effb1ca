// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (headless, for running the game's scripts).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }

        public Transform transform { get { return _gameObject.transform; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        /// <summary>
        /// The strings are only compared, so a tag that is not defined just gives false here; Unity
        /// reports an error for a tag not defined in the tag manager.
        /// </summary>
        public bool CompareTag(string value) { return _gameObject.tag == value; }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                World.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && _gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle bookkeeping kept by the engine.
        internal bool _awoken, _onEnabled, _started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine); }

        public void StopCoroutine(IEnumerator routine) { Scheduler.Stop(this, routine); }
    }
}
