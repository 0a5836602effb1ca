using UnityEngine;

namespace valdetix.Sys
{
    /// <summary>
    /// Instance is the one in the level, else a new object made for it; either way it is kept
    /// across level loads.
    /// </summary>
    public class Singleton<T> : MonoBehaviourExtend where T : MonoBehaviourExtend
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));
                    if (_instance == null)
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }
    }
}
