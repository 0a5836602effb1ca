/*
 * Shows a number in a Text with an optional Prefix and Postfix. Unless told to jump, it counts
 * toward new values over time. SetValue sets the target, and Update starts CountingCoroutine
 * whenever the shown and target values differ.
 */
using System.Collections;
using valdetix.Utils;
using UnityEngine;
using valdetix;
using UnityEngine.UI;

namespace UI
{
	public class CoinsCounter : MonoBehaviourExtend 
	{
		[SerializeField]
		private Text _text;
		private float _actualValue = 0;
		private float _expectedValue = 0;
		[SerializeField]
		private float _countingStep = 0.1f;
		[SerializeField]
		private float _countingStepIncrement = 2f;
		
		public bool InProgress
		{
			get;
			private set;
		}
		
		public string Postfix
		{
			get;
			set;
		}
		
		public string Prefix
		{
			get;
			set;
		}
		
		public void SetValue(int value, bool skipAnimation, bool useKConversion)
		{
			_expectedValue = value;

			// Values of 1000 or more with useKConversion are shown at once through
			// Tools.KConversion, with no counting.
			if (useKConversion && (value >= 1000))
			{
				_actualValue = _expectedValue;
				_text.text = Prefix + Tools.KConversion(_actualValue) + Postfix; 

			}
			else if (skipAnimation)
			{
				_actualValue = _expectedValue;
				_text.text = Prefix + ((int)_actualValue).ToString() + Postfix; 
			}
		}
		
		private void Start () 
		{
			InProgress = false;
		}
		
		private void Update () 
		{
			// Runs every frame while the values differ, but while InProgress is set any second
			// coroutine exits at once.
			if (_expectedValue != _actualValue)
			{
				StartForkCoroutine(CountingCoroutine ());
			}
		}

		private IEnumerator CountingCoroutine()
		{
			if (InProgress)
			{
				// one at the time
				yield break; 
			}
			
			InProgress = true;
			
			// The step grows by _countingStepIncrement every 0.1 s. With the defaults 0.1 and 2,
			// counting from 0 to 100 takes 10 ticks, since 0.1 + 0.2 + ... + 51.2 passes 100 and
			// is clamped.
			float step = _countingStep;

			while (_expectedValue > _actualValue)
			{
				yield return new WaitForSeconds(0.1f);

				_actualValue += step;
				step *= _countingStepIncrement;
				
				if (_actualValue > _expectedValue)
				{
					_actualValue = _expectedValue;
				}
					
				_text.text = Prefix + ((int)_actualValue).ToString() + Postfix; 
			}
			
			// The step is not reset here, so a decrease that follows an increase continues with
			// the grown step.
			while (_expectedValue < _actualValue)
			{
				yield return new WaitForSeconds(0.1f);

				_actualValue -= step;
				step *= _countingStepIncrement;
				
				if (_actualValue < _expectedValue)
				{
					_actualValue = _expectedValue;
				}
					
				_text.text = Prefix + ((int)_actualValue).ToString() + Postfix; 
			}
			
			InProgress = false;
		}
	}
}
