using UnityEngine;

namespace Net
{
    public class InternetReachability
    {
        /// <summary>
        /// Tells the callback whether the internet can be reached.
        /// </summary>
        public static void ProcessTest(Callback<bool> callback)
        {
            callback(Application.internetReachability != NetworkReachability.NotReachable);
        }
    }
}
