/*
 * Static helpers for decimal rounding, thousands formatting and nearest-transform search.
 */
using UnityEngine;
using System.Collections.Generic;

namespace valdetix.Utils
{
	public class Tools
	{
		public static float Round(float value, int digits)
		{
			// With digits 2, mult is 100, so 3.14159 becomes 314 / 100 = 3.14.
			float mult = Mathf.Pow(10.0f, digits);
		    return Mathf.Round(value * mult) / mult;
		}

		public static string KConversion(float value)
		{
			string converted = string.Empty;
			if (value >= 1000.0f)
			{
				converted = string.Empty + (int)(value / 1000.0f);
				// Truncates to one decimal: 1250 gives 1 and 250 / 100 = 2, so "1.2K". Values
				// below 1000 return empty.
				string decimals = string.Empty + (int)((value % 1000.0f) / 100.0f);
				decimals = decimals.Substring(0, 1);
				converted = converted + "." + decimals+"K";
			}
		
			return converted;
		}
		
		public static Transform FindNearestTransform(Vector3 pos, List<Transform> transforms)
		{
			float dist = float.MaxValue;
			Transform nearestTransform = null;
			for (int i = 0; i < transforms.Count; i++)
			{
				float tempDist = Vector3.Distance(pos, transforms[i].position);
				// Strict comparison keeps the first of equally near transforms. An empty list
				// returns null.
				if (tempDist < dist)
				{
					dist = tempDist;
					nearestTransform = transforms[i];
				}
			}
			
			return nearestTransform;
		}
	}
}
