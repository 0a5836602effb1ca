/*
 * At start, reads the shadow and music settings, first writing the defaults of shadows off and
 * music on, and applies the shadow setting to the light. If music is enabled, it plays only on the
 * first run.
 */
using valdetix;
using valdetix.Sys;
using UnityEngine;
using UI;
using Net;
using Audio;


namespace Common {
	public class StartGame : MonoBehaviourExtend
	{	
		[SerializeField]
		private Light _light;
		
		[SerializeField]
		private bool _forced = false;
		
		[SerializeField]
		private float _fadeLerpFactor = 5;
		
		private void Start()
		{
			if(!PlayerPrefs.HasKey("SHADOWS_ENABLED"))
			{
				PlayerPrefs.SetInt("SHADOWS_ENABLED", 0);
				PlayerPrefs.Save();
			}
			
			int shadows = PlayerPrefs.GetInt("SHADOWS_ENABLED");
			if(shadows == 0)
				_light.shadows = LightShadows.None;
			else
				_light.shadows = LightShadows.Soft;
			
			if(!PlayerPrefs.HasKey("MUSIC_ENABLED"))
				PlayerPrefs.SetInt("MUSIC_ENABLED", 1);
			
			if(PlayerPrefs.GetInt("MUSIC_ENABLED") == 1)
			{
				// When music is enabled on a later run, this return also skips the reachability
				// test below.
				if(!GameSingleton.Instance.FirstRun)
					return;
				
				MusicCtrl.Instance.SetVolume(GameSingleton.MUSIC_VOLUME, _forced, _fadeLerpFactor);
				MusicCtrl.Instance.Play();
			}
			
			InternetReachability.ProcessTest(InternetReachabilityTested);
		}
		
		private void InternetReachabilityTested(bool reachable)
		{
		}
	}
}
