using UnityEngine;
using valdetix;
using Common;

namespace UI.Collection
{
	/// <summary>
	/// Colour entries behave exactly like the base Record.
	/// </summary>
	public class ColorRecord : Record
	{

	} // End of class ColorRecord
}
