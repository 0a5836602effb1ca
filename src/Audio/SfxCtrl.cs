/*
 * Plays sound effects by clip name on a pool of AudioSources found under its GameObject at Awake.
 * The static Play skips playing when the SFX_ENABLED preference exists and is 0, so a missing key
 * means enabled. Each request takes the first source not playing and gives it the first listed
 * clip with that name; with every source busy or no such clip, nothing plays.
 */
using System.Collections.Generic;
using valdetix;
using UnityEngine;

namespace Audio {

    public class SfxCtrl : MonoBehaviourExtend
    {
        #region Fields

        [SerializeField] 
        private List<AudioClip> _clips;
        
        private List<AudioSource> _audioSources;


        #endregion

        #region MonoBehaviour Methods

        void Awake()
        {
            _audioSources = new List<AudioSource>();
            AudioSource[] audioSources = GetComponentsInChildren<AudioSource>();
            for (int i = 0; i < audioSources.Length; i++)
                _audioSources.Add(audioSources[i]);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Set in Start, so the static calls reach the last SfxCtrl whose Start ran.
        /// </summary>
        private static SfxCtrl _instance = null;

        public static void Play(string clipName)
        {
            if (PlayerPrefs.HasKey("SFX_ENABLED") && PlayerPrefs.GetInt("SFX_ENABLED") == 0) 
                return;

            _instance.PlaySfx(clipName);
        }

        public static AudioClip GetClip(string name)
        {
            return _instance.Clip(name);
        }

        public AudioClip Clip(string name)
        {
            // Null entries are skipped; with duplicate names the first listed wins, and no match
            // returns null.
            return _clips.Find(x => x != null && x.name == name);
        }
        #endregion

        #region Private Methods

        void Start()
        {
            _instance = this;
        }
        
        private void PlaySfx(string clipName)
        {
            //get audiosource
            AudioSource freeSource = GetFreeAudioSource();
            if (freeSource == null) 
                return;

            //play correct clip
            AudioClip clip = _clips.Find(x => x != null && x.name == clipName);
            if (clip != null)
            {
                freeSource.clip = clip;
                freeSource.Play();
                return;
            }
        }

        private AudioSource GetFreeAudioSource()
        {
            return _audioSources.Find(x => !x.isPlaying);
        }
        #endregion
    }
}
