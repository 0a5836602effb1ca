/*
 * Colors the scene from named themes: camera background, ambient light and the colors of one
 * renderer's shared materials, matched to theme entries by material name. The chosen theme name is
 * kept in PlayerPrefs under ACTUAL_THEME_NAME and applied instantly at Start and on a set-theme
 * message. Zombie messages instead run a coroutine that eases all these colors toward the zombie
 * theme or back to the saved theme; each stops the other's running fade. The zombie fade never
 * writes the saved name, so fading out restores the last saved theme.
 */
using System.Collections;
using System.Collections.Generic;
using valdetix;
using UnityEngine;

namespace Colors
{
    public class ColorsManager : MonoBehaviourExtend
    {
        #region Public Types

        [System.Serializable]
        public class MaterialData
        {
            /// <summary>
            /// Matched exactly against a material's name; shared materials not listed keep their
            /// color.
            /// </summary>
            public string MaterialName;
            public Color MaterialColor;

        }

        [System.Serializable]
        public class Theme
        {
            /// <summary>
            /// Matched exactly by every theme lookup; with two themes of the same name, lookups
            /// return the first.
            /// </summary>
            public string Name;
            public Color BackgroundColor;
            public Color AmbientLightColor;
            public List<MaterialData> MaterialsData;

        }

        [System.Serializable]
        public class CharacterColors
        {
            public string CharacterName;
            public Color DeathParticlesColor;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Its sharedMaterials are recolored, which changes those material assets for every
        /// renderer using them.
        /// </summary>
        [SerializeField] private Renderer _renderer;
        [SerializeField] private Camera _camera;
        [SerializeField] private Theme _zombieTheme;
        [SerializeField] private List<Theme> _themes;
        [SerializeField] private List<CharacterColors> _characters;
 
        [SerializeField] private float _zombieFadeInSpeed = 1f;
        [SerializeField] private float _zombieFadeOutSpeed = 1f;

        /// <summary>
        /// Handles of the running fades, null when none runs; starting one fade stops the opposite
        /// one first.
        /// </summary>
        private IEnumerator _zombieThemeFadeInCoroutine;
        private IEnumerator _zombieThemeFadeOutCoroutine;
        private string _previousThemeName;
        /// <summary>
        /// Name of the theme now applied, "Zombie" while the zombie fade is in; SetNextTheme steps
        /// on from it.
        /// </summary>
        private string _actualThemeName;

        #endregion

        #region Public Constants
        /// <summary>
        /// Message names; the string message carries a theme name, and the int payload of the
        /// zombie messages is not read.
        /// </summary>
        public const string MSG_SET_COLOR_THEME = "COLORS_MANAGER_MSG_SET_COLOR_THEME";
        public const string MSG_SET_ZOMBIE_THEME_IN = "COLORS_MANAGER_MSG_SET_ZOMBIE_THEME_IN";
        public const string MSG_SET_ZOMBIE_THEME_OUT = "COLORS_MANAGER_MSG_SET_ZOMBIE_THEME_OUT";
        #endregion
        
        #region Public Methods

        public CharacterColors GetCharacterColors(string characterName)
        {
            // Returns the first entry with this exact name, or null.
            return _characters.Find(x => (x != null && x.CharacterName == characterName));
        }
        #endregion

        #region MonoBehaviour Methods

        void Start()
        {
            // On first run "Default" is stored and saved, so the name read below always exists.
            if (!PlayerPrefs.HasKey("ACTUAL_THEME_NAME"))
            {
                PlayerPrefs.SetString("ACTUAL_THEME_NAME", "Default");
                PlayerPrefs.Save();
            }

            _actualThemeName = PlayerPrefs.GetString("ACTUAL_THEME_NAME");
            // If no theme carries the stored name, only the name is set and stored again; colors
            // stay as they are.
            SetThemeMaterials(_actualThemeName);
        }

        void OnEnable()
        {
            MessengerGlobal<string>.AddListener(MSG_SET_COLOR_THEME, SetTheme);
            MessengerGlobal<int>.AddListener(MSG_SET_ZOMBIE_THEME_IN, ZombieThemeFadeIn);
            MessengerGlobal<int>.AddListener(MSG_SET_ZOMBIE_THEME_OUT, ZombieThemeFadeOut);
        }

        void OnDisable()
        {
            MessengerGlobal<string>.RemoveListener(MSG_SET_COLOR_THEME, SetTheme);
            MessengerGlobal<int>.RemoveListener(MSG_SET_ZOMBIE_THEME_IN, ZombieThemeFadeIn);
            MessengerGlobal<int>.RemoveListener(MSG_SET_ZOMBIE_THEME_OUT, ZombieThemeFadeOut);
        }
        #endregion

        #region Private Methods

        private void SetTheme(string themeName)
        {
            // Unknown names are ignored, leaving the stored theme unchanged.
            Theme foundTheme = _themes.Find(x => x.Name == themeName);
            if (foundTheme != null)
            {
                SetThemeMaterials(themeName);
                return;
            }
        }

        //ZOMBIE COLOR THEME
        private void ZombieThemeFadeIn(int value)
        {
            // The fade-out is stopped first so two coroutines do not move the same colors toward
            // different targets.
            if (_zombieThemeFadeOutCoroutine != null)
            {
                StopCoroutine(_zombieThemeFadeOutCoroutine);
                _zombieThemeFadeOutCoroutine = null;
            }
            _zombieThemeFadeInCoroutine = ZombieThemeFadeInCoroutine();
            StartForkCoroutine(_zombieThemeFadeInCoroutine);
        }

        private IEnumerator ZombieThemeFadeInCoroutine()
        {
            _actualThemeName = "Zombie";   
            List<MaterialData> materialsData = _zombieTheme.MaterialsData;
            
            var factor = 0f;
            var lerpFactor = _zombieFadeInSpeed;
            // factor only measures progress: it and every color take the same Lerp step of speed
            // times deltaTime toward their target each frame, so each closes the same share of its
            // gap. It reaches 0.95 after about ln 20 / speed seconds, near 3 s at speed 1; with
            // speed 0 it never grows and the loop does not end.
            while (factor < 0.95f)
            {
                factor = Mathf.Lerp(factor, 1f, lerpFactor * Time.deltaTime);
                
                _camera.backgroundColor = Vector4.Lerp(_camera.backgroundColor, _zombieTheme.BackgroundColor, lerpFactor * Time.deltaTime);
                RenderSettings.ambientLight = Vector4.Lerp(RenderSettings.ambientLight, _zombieTheme.AmbientLightColor, lerpFactor * Time.deltaTime);
                
                // Re-read each frame; entries are matched by name and unmatched materials keep
                // their color.
                var materials = _renderer.sharedMaterials;

                for (var i = 0; i < materials.Length; i++)
                {
                    var materialData = materialsData.Find(x => x.MaterialName == materials[i].name);
                    if (materialData != null)
                    {
                        materials[i].color = Vector4.Lerp(materials[i].color, materialData.MaterialColor, lerpFactor * Time.deltaTime);
                    }
                }
                
                
                yield return null;                
            }

            // Once 95% of the way there, colors are set exactly to the targets.
            _camera.backgroundColor = _zombieTheme.BackgroundColor;
            RenderSettings.ambientLight = _zombieTheme.AmbientLightColor;
                
            
            var materials2 = _renderer.sharedMaterials;
            
            for (var i = 0; i < materials2.Length; i++)
            {
                var materialData = materialsData.Find(x => x.MaterialName == materials2[i].name);
                if (materialData != null)
                {
                    materials2[i].color = materialData.MaterialColor;
                }
            }

            // Cleared so a later fade-out sees no fade-in to stop.
            _zombieThemeFadeInCoroutine = null;
        }
        
        private void ZombieThemeFadeOut(int value)
        {
            if (_zombieThemeFadeInCoroutine != null)
            {
                StopCoroutine(_zombieThemeFadeInCoroutine);
                _zombieThemeFadeInCoroutine = null;
            }
            _zombieThemeFadeOutCoroutine = ZombieThemeFadeOutCoroutine();
            StartForkCoroutine(_zombieThemeFadeOutCoroutine);
        }
        
        private IEnumerator ZombieThemeFadeOutCoroutine()
        {
            // The fade-in replaced _actualThemeName with "Zombie", so the saved name is the only
            // record of the normal theme.
            _actualThemeName = PlayerPrefs.GetString("ACTUAL_THEME_NAME");
            Theme theme = _themes.Find(x => x.Name == _actualThemeName);
            List<MaterialData> materialsData = theme.MaterialsData;
            
            var factor = 0f;
            var lerpFactor = _zombieFadeOutSpeed;
            // Same progress loop as the fade-in, with the fade-out speed.
            while (factor < 0.95f)
            {
                factor = Mathf.Lerp(factor, 1f, lerpFactor * Time.deltaTime);
                
                _camera.backgroundColor = Vector4.Lerp(_camera.backgroundColor, theme.BackgroundColor, lerpFactor * Time.deltaTime);
                RenderSettings.ambientLight = Vector4.Lerp(RenderSettings.ambientLight, theme.AmbientLightColor, lerpFactor * Time.deltaTime);
                
                var materials = _renderer.sharedMaterials;

                for (var i = 0; i < materials.Length; i++)
                {
                    var materialData = materialsData.Find(x => x.MaterialName == materials[i].name);
                    if (materialData != null)
                    {
                        materials[i].color = Vector4.Lerp(materials[i].color, materialData.MaterialColor, lerpFactor * Time.deltaTime);
                    }
                }
                
                
                yield return null;                
            }

            _camera.backgroundColor = theme.BackgroundColor;
            RenderSettings.ambientLight = theme.AmbientLightColor;
                
            
            var materials2 = _renderer.sharedMaterials;
            
            for (var i = 0; i < materials2.Length; i++)
            {
                var materialData = materialsData.Find(x => x.MaterialName == materials2[i].name);
                if (materialData != null)
                {
                    materials2[i].color = materialData.MaterialColor;
                }
            }

            _zombieThemeFadeOutCoroutine = null;
        }

        /// <summary>
        /// Applies the theme after the current one in list order, wrapping from the last to the
        /// first; if the current name is not in the list, nothing happens.
        /// </summary>
        private void SetNextTheme()
        {
            
            for (var i = 0; i < _themes.Count; i++)
            {
                if (_themes[i].Name == _actualThemeName)
                {
                    if (i + 1 < _themes.Count)
                        SetThemeMaterials(_themes[i + 1].Name);
                    else
                        SetThemeMaterials(_themes[0].Name);
                    
                    return;
                }
            }
            
        }
        
        private void SetThemeMaterials(string themeName)
        {
            // Name and stored preference are set even when no theme has that name.
            _actualThemeName = themeName;
            
            PlayerPrefs.SetString("ACTUAL_THEME_NAME", themeName);
            
            Theme foundTheme = _themes.Find(x => x.Name == themeName);

            if (foundTheme != null)
            {
                List<MaterialData> materialsData = foundTheme.MaterialsData;
                
                _camera.backgroundColor = foundTheme.BackgroundColor;
                RenderSettings.ambientLight = foundTheme.AmbientLightColor;
                
                var materials = _renderer.sharedMaterials;
                
                // Each matched material is set straight to its listed color, with no fade.
                for (var i = 0; i < materials.Length; i++)
                {
                    var materialData = materialsData.Find(x => x.MaterialName == materials[i].name);
                    if (materialData != null)
                    {
                        materials[i].color = materialData.MaterialColor;
                    }
                }
            }
        }
        #endregion
    }
}
