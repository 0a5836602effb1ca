/*
 * An empty MonoBehaviourExtend component with no members of its own.
 */
using valdetix;
using valdetix.Sys;
using UnityEngine;
using UI;

namespace Common
{	
	public class InterstitialLoader : MonoBehaviourExtend
	{

	}	
}
