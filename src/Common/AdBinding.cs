/*
 * Interstitial ad calls that report nothing loaded or shown and load nothing.
 */
using UnityEngine;

namespace Common {
	public class AdBinding {
		public static bool isInterstitalLoaded () {
			return false;
		}
		public static void loadInterstitial () {
		}
		public static bool showInterstitial () {
			return false;
		}
	}
}
