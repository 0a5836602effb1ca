/*
 * An empty class in Common.Social that declares no members.
 */
using UI;
using valdetix;

namespace Common.Social {
	public class FacebookBinding
	{
	}
}
