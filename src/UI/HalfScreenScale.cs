/*
 * Shrinks this object as it nears either screen edge, based on its viewport x position.
 */
using valdetix;
using UnityEngine;

namespace UI
{
	public class HalfScreenScale : MonoBehaviourExtend
	{
		public float HalfScreenFactor 
		{
			get 
			{ 
				return _halfScreenFactor;
			}
		}
		
		[SerializeField]
		private Camera _cam;
		
		private Vector3 _scaleOrigin;
		[SerializeField]
		private float _scaleDelta = 0.4f;
		
		private float _halfScreenFactor = -1;

		void Start()
		{
			_scaleOrigin = gameObject.transform.localScale;
		}

		void Update()
		{
			float viewportPointX = _cam.WorldToViewportPoint(gameObject.transform.position).x;

			// Folds x into a doubled distance from the nearest edge: x of 0.75 gives 0.5, 0.5
			// gives 1 (full size) and 0 gives 0.
			if (viewportPointX > 0.5)
			{
				viewportPointX--;
				viewportPointX = Mathf.Abs(viewportPointX);
			}
			
			viewportPointX *= 2;

			if (_halfScreenFactor == viewportPointX)
			{
				return;
			}

			// At a factor of 0.5 with _scaleDelta 0.4, each axis shrinks by 0.2 of the original x
			// scale.
			gameObject.transform.localScale = 
				new Vector3(_scaleOrigin.x - (1f - viewportPointX) * (_scaleOrigin.x * _scaleDelta), 
				            _scaleOrigin.y - (1f - viewportPointX) * (_scaleOrigin.x * _scaleDelta), 
								_scaleOrigin.z - (1f - viewportPointX) * (_scaleOrigin.x * _scaleDelta));
			
			_halfScreenFactor = viewportPointX;
		}

	}
}
