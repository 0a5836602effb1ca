using System.Collections.Generic;
using Prime31;
using valdetix.Sys;

namespace valdetix.Social.FB
{
    /// <summary>
    /// The studio's Facebook manager: sets the plug-in up once and shows the share dialog, logging
    /// in first when there is no session.
    /// </summary>
    public class FBMgr : Singleton<FBMgr>
    {
        private bool _initialized;

        public void Init()
        {
            if (_initialized)
                return;
            FacebookAndroid.init();
            _initialized = true;
        }

        /// <summary>
        /// Without a session this only logs in; the caller shows the dialog again once
        /// FacebookManager.sessionOpenedEvent comes.
        /// </summary>
        public void showFacebookShareDialog(Dictionary<string, object> parameters)
        {
            Init();
            if (!FacebookAndroid.isSessionValid())
            {
                FacebookAndroid.login();
                return;
            }
            FacebookAndroid.showFacebookShareDialog(parameters);
        }
    }
}
