/*
 * Measures elapsed seconds from Time.realtimeSinceStartup, which Time.timeScale does not affect.
 * Awake starts it stopped; the counting methods switch state and move offsets; Update refreshes
 * ActualTime only while running.
 */
using UnityEngine;

namespace valdetix.Utils
{
	public class Timer : MonoBehaviourExtend {

		public enum State {STOPPED, RUNNING, PAUSED};
		
		private float _offset = 0f;
		
		private float _pauseOffset = 0f;

		public float ActualTime { get; private set; }
		public State TimerState { get; private set; }

		public void StartCounting() 
		{
			if (TimerState != State.RUNNING) 
			{
				if (TimerState == State.PAUSED)
				{
					// Moves the start point forward by the paused span: offset 10, paused at 15,
					// resumed at 20 gives offset 15, so ActualTime resumes at 5.
					_offset += Time.realtimeSinceStartup - _pauseOffset;
				}
				else
				{
					// Starting from stopped counts again from zero.
					_offset = Time.realtimeSinceStartup;
				}
				
				TimerState = State.RUNNING;
			}
		}
		
		public void StopCounting()
		{
			if (TimerState != State.STOPPED)
			{
				TimerState = State.STOPPED;
			}
		}
		
		public void PauseCounting()
		{
			if (TimerState == State.RUNNING)
			{
				TimerState = State.PAUSED;
				_pauseOffset = Time.realtimeSinceStartup;
			}
		}
		
		public void ResetCounting()
		{
			ActualTime = 0.0f;
			// State is unchanged, so a running timer continues from zero.
			_offset = Time.realtimeSinceStartup;
			_pauseOffset = Time.realtimeSinceStartup;			
		}

        public void Awake()
        {
            TimerState = State.STOPPED;
            ActualTime = 0.0f;
        }

		void Update () 
		{
			switch (TimerState)
			{
				case State.STOPPED: break;
				case State.PAUSED: break;
				case State.RUNNING: 	
					ActualTime = Time.realtimeSinceStartup-_offset;
					break;
			}
		}
		
	}
}
