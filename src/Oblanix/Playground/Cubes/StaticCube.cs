using UnityEngine;

using Oblanix.Playground.Segments;

namespace Oblanix.Playground.Cubes
{
	/// <summary>
	/// A cube that has no moving part (static cube).
	/// </summary>
	public class StaticCube : Cube
	{
		#region public functions
		public override void Create(GameObject segmentObj)
		{
			SegmentObj = segmentObj;
			SegmentScript = segmentObj.GetComponentInChildren<Segment>();

			// Verify if is not a decoration cube
			if (gameObject.name.IndexOf("_Decoration") != -1)
			{
				return;
			}

			CubeCollider = gameObject.AddComponent<BoxCollider>();
			CubeCollider.isTrigger = true;

			// Create the collider data
			ColliderData colliderData = gameObject.AddComponent<ColliderData>();
			colliderData.Cube = this;
			ColliderData = colliderData;
		}

		/// <summary>
		/// Copy the specified old cube.
		/// </summary>
		/// <param name="oldCube">Old cube.</param>
		public override void Copy(Cube oldCube)
		{
		}
		#endregion
	}
}
