/*
 * Turns the serialized AudioListener on when a PAUSE_EVENT broadcast carries true and off when it
 * carries false, and listens only while the component is enabled.
 */
using UnityEngine;

namespace Common
{
	using valdetix;
	
	public class AudioListenerInPause : MonoBehaviourExtend
	{
		[SerializeField]
		private AudioListener _audioListener;
		
		private void OnEnable()
		{
			MessengerGlobal<bool>.AddListener("PAUSE_EVENT", PauseEventPerformed);
		}
		
		private void OnDisable()
		{
			MessengerGlobal<bool>.RemoveListener("PAUSE_EVENT", PauseEventPerformed);
		}
		
		private void PauseEventPerformed(bool isPaused)
		{
			_audioListener.enabled = isPaused;
		}
	}
}
