/*
 * Splash screen that records the level time on Awake and initializes AppStoreKit and FBMgr in
 * Start. From the first frame after _duration seconds, it calls RestartScene on every Update until
 * the scene changes.
 */
using UnityEngine;

using valdetix;
using valdetix.Sys;

namespace UI
{
    public class SplashCtrl : MonoBehaviourExtend
    {
        private float _startingTime = 0.0f;

        [SerializeField]
        private float _duration = 1.0f;

        private void Awake()
        {
            _startingTime = Time.timeSinceLevelLoad;
        }

        private void Start()
        {
            Singleton<Common.AppStoreKit>.Instance.Initialize();
            Singleton<valdetix.Social.FB.FBMgr>.Instance.Init();
        }

        private void Update()
        {
            if (Time.timeSinceLevelLoad > _startingTime + _duration)
                Singleton<Common.GameSingleton>.Instance.RestartScene();
        }
    }
} // namespace UI
