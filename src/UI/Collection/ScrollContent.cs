/*
 * Exposes the inspector-assigned list of collection records, read-only, through Records.
 */
using System.Collections.Generic;
using UnityEngine;
using valdetix;

namespace UI.Collection
{
	public class ScrollContent : MonoBehaviourExtend
	{
		[SerializeField] private List<Record> _records = null;

		public List<Record> Records
		{
			get
			{
				return _records;
			}
		}
		
	} // End of class ScrollContent
}
