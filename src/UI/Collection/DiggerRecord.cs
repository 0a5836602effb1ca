/*
 * Opens an external web page when the record's view button is pressed.
 */
using UnityEngine;
using valdetix;
using Common;

namespace UI.Collection
{
	public class DiggerRecord : Record 
	{
		public void ProcessViewButton()
		{
			Application.OpenURL("http://www.studio.example/Projects/Oblanix/WebRedirect/CollectionDiggerAndroid.html");
		}
	}
}
