/*
 * Plays a background music loop kept across scene loads, choosing a normal or zombie clip when a
 * character starts. Update eases the source volume toward a target that SetVolume and the clip
 * fade both write. A clip change fades out, swaps the clip through Play, then fades back to the
 * volume held before it began. A scene load cancels that fade and falls back to the normal clip.
 */
using System.Collections;
using valdetix.Sys;
using Oblanix.Entities.Characters;
using UnityEngine;

namespace Audio {

    public class MusicCtrl : Singleton<MusicCtrl>
    {
        #region Fields

        [SerializeField] 
        private AudioClip _soundClipNormal;

        [SerializeField] 
        private AudioClip _soundClipZombie;
        
        [SerializeField] 
        private AudioSource _audioSource;

        /// <summary>
        /// Target volume that Update moves the source toward each frame.
        /// </summary>
        private float _expectedVolume = 1f;
        /// <summary>
        /// Speed of that easing; it scales Time.deltaTime to give the Lerp step.
        /// </summary>
        private float _fadeFactor = 5f;
        
        private IEnumerator _volumeCoroutine;
        /// <summary>
        /// Running clip fade, null when none; tells CharacterStart and OnLevelWasLoaded whether a
        /// fade is under way.
        /// </summary>
        private IEnumerator _clipFadeCoroutine;
        private AudioClip _actualClip;
        private float _volumeBeforeFade;
        private float _fadeFactorBeforeFade;
        #endregion
        
        #region Public Methods

        public void Play()
        {
            if (_audioSource == null)
                return;

            _audioSource.clip = _actualClip;
            _audioSource.Play();
        }

        public void Stop()
        {
            if (_audioSource == null) 
                return;
            
            _audioSource.Stop();
        }

        public bool IsPlaying()
        {
            if (_audioSource == null)
                return false;

            return _audioSource.isPlaying;
        }

        /// <summary>
        /// Without forced, only the target and speed change, and Update reaches the volume over the
        /// following frames.
        /// </summary>
        public void SetVolume(float volume, bool forced, float fadeFactor)
        {
            if (_audioSource == null)
                return;

            _expectedVolume = volume;
            _fadeFactor = fadeFactor;
            
            if (forced)
                _audioSource.volume = _expectedVolume;
        }
        #endregion
        
        #region MonoBehaviour Methods

        void Update()
        {
            if (_audioSource == null)
                return;
            
            if (_expectedVolume != _audioSource.volume)
            {
                // Lerp clamps its step to 0..1, so each frame closes a share of the remaining gap:
                // volume 1, target 0, factor 5 and a 0.02 s frame give 0.9 next.
                _audioSource.volume = Mathf.Lerp(_audioSource.volume, _expectedVolume, _fadeFactor * Time.deltaTime);
             
                // The easing never lands exactly on the target, so the volume is snapped once
                // within 0.05; the fade coroutine's wait for the volume to reach its target
                // depends on this.
                if (Mathf.Abs(_audioSource.volume - _expectedVolume) < 0.05f)
                    _audioSource.volume = _expectedVolume;
            }
        }

        void Awake()
        {
            _actualClip = _soundClipNormal;
            DontDestroyOnLoad(gameObject);
            MessengerGlobal<Character>.AddListener("CHARACTER_START", CharacterStart);
        }

        private void CharacterStart(Character character)
        {
            
            if (character && character.IsZombie)
                _actualClip = _soundClipZombie;
            else
                _actualClip = _soundClipNormal;
            
            if (_audioSource && _audioSource.clip != _actualClip)
            {
                // A fade still running is replaced, and the volume and speed held before it stay
                // the ones to return to.
                if (_clipFadeCoroutine != null)
                    StopCoroutine(_clipFadeCoroutine);
                else
                {
                    _volumeBeforeFade = _audioSource.volume;
                    _fadeFactorBeforeFade = _fadeFactor;
                }
                _clipFadeCoroutine = FadeToActualClipCoroutine();
                StartForkCoroutine(_clipFadeCoroutine);
            }
        }

        void OnLevelWasLoaded(int level)
        {
            // A pending fade is dropped on scene load so it cannot swap the clip after the reset
            // below; the volume and speed held before it come back.
            if (_clipFadeCoroutine != null)
            {
                StopCoroutine(_clipFadeCoroutine);
                _clipFadeCoroutine = null;
                _expectedVolume = _volumeBeforeFade;
                _fadeFactor = _fadeFactorBeforeFade;
            }
            
            if (_audioSource == null)
                return;
            
            // Only a zombie clip or no clip is replaced; any other clip keeps playing untouched.
            if (_audioSource.clip == _soundClipZombie || _audioSource.clip == null)
            {
                _audioSource.clip = _soundClipNormal;
                _audioSource.Play();
                return;
            }
        }
        
        private IEnumerator FadeToActualClipCoroutine()
        {
            float actualVolume = _volumeBeforeFade;
            float fadeFactor = _fadeFactorBeforeFade;
            _expectedVolume = 0f;
            // Fades out at a fixed speed of 3, whatever speed was set before.
            _fadeFactor = 3f;
            
            while (_audioSource.volume > 0.05f)
                yield return null;
            
            // The clip is swapped through Play only once the volume is at or below 0.05.
            Play();
            
            _expectedVolume = actualVolume;
            // Ends when Update snaps the volume to the restored target.
            while (_audioSource.volume < _expectedVolume)
                yield return null;            
            
            _fadeFactor = fadeFactor;

            _clipFadeCoroutine = null;

        }
        #endregion
    }
}
