using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using valdetix.Sys;
using valdetix.Social.FB;

namespace Social.FB
{
    /// <summary>
    /// The game's scores on Facebook: the leaderboard and the player's own score, written to the
    /// log, and the best score carried over on the first run. Each request logs in first when there
    /// is no session and is asked once the session opens.
    /// </summary>
    public class GameFacebook : Singleton<GameFacebook>
    {
        public const string MSG_SCORE_SYNCED_FROM_FB = "Social.FB.GameFacebook.MSG_SCORE_SYNCED_FROM_FB";

        private enum Request { LeaderBoard, MyScore, SyncScore }

        // Requests waiting for the session, and those asked, in the order the answers come.
        private readonly List<Request> _waitingForSession = new List<Request>();
        private readonly Queue<Request> _asked = new Queue<Request>();

        public static GameFacebook Get()
        {
            return Instance;
        }

        void Awake()
        {
            FacebookManager.sessionOpenedEvent += SessionOpened;
            FacebookManager.loginFailedEvent += LoginFailed;
            FacebookManager.graphRequestCompletedEvent += GraphRequestCompleted;
            FacebookManager.graphRequestFailedEvent += GraphRequestFailed;
        }

        public bool LoggedIn
        {
            get { return FacebookAndroid.isSessionValid(); }
        }

        public void GetLeaderBoard()
        {
            Ask(Request.LeaderBoard);
        }

        public void GetMyScore()
        {
            Ask(Request.MyScore);
        }

        /// <summary>
        /// Asks the player's score; a score above the stored best becomes the best, and the score
        /// is broadcast with MSG_SCORE_SYNCED_FROM_FB.
        /// </summary>
        public void SyncScoreFromFB()
        {
            Ask(Request.SyncScore);
        }

        void OnDestroy()
        {
            FacebookManager.sessionOpenedEvent -= SessionOpened;
            FacebookManager.loginFailedEvent -= LoginFailed;
            FacebookManager.graphRequestCompletedEvent -= GraphRequestCompleted;
            FacebookManager.graphRequestFailedEvent -= GraphRequestFailed;
        }

        private void Ask(Request request)
        {
            if (!LoggedIn)
            {
                // One login for all the requests that wait for it.
                bool loginAsked = _waitingForSession.Count > 0;
                _waitingForSession.Add(request);
                if (!loginAsked)
                {
                    Singleton<FBMgr>.Instance.Init();
                    FacebookAndroid.login();
                }
                return;
            }
            _asked.Enqueue(request);
            string graphPath = request == Request.LeaderBoard ? "app/scores" : "me/scores";
            FacebookAndroid.graphRequest(graphPath, "GET", new Dictionary<string, object>());
        }

        private void SessionOpened()
        {
            List<Request> waiting = new List<Request>(_waitingForSession);
            _waitingForSession.Clear();
            foreach (Request request in waiting)
                Ask(request);
        }

        private void LoginFailed(P31Error error)
        {
            _waitingForSession.Clear();
        }

        private void GraphRequestFailed(P31Error error)
        {
            if (_asked.Count > 0)
                _asked.Dequeue();
        }

        private void GraphRequestCompleted(object result)
        {
            if (_asked.Count == 0)
                return;
            Request request = _asked.Dequeue();
            List<KeyValuePair<string, int>> entries = ReadScores(result);

            if (request == Request.LeaderBoard)
            {
                // Best first.
                entries.Sort((a, b) => b.Value.CompareTo(a.Value));
                Utils.logObject(entries);
                return;
            }

            int myScore = entries.Count > 0 ? entries[0].Value : 0;
            if (request == Request.MyScore)
            {
                Utils.logObject(myScore);
                return;
            }
            if (myScore > PlayerPrefs.GetInt("BEST_SCORE"))
            {
                PlayerPrefs.SetInt("BEST_SCORE", myScore);
                PlayerPrefs.Save();
            }
            MessengerGlobal<int>.Broadcast(MSG_SCORE_SYNCED_FROM_FB, myScore);
        }

        /// <summary>
        /// The graph's answer: "data" holds entries of "user" (with "name") and "score".
        /// </summary>
        private static List<KeyValuePair<string, int>> ReadScores(object result)
        {
            List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>();
            IDictionary<string, object> answer = result as IDictionary<string, object>;
            object data;
            if (answer == null || !answer.TryGetValue("data", out data) || !(data is IList))
                return entries;

            foreach (object item in (IList)data)
            {
                IDictionary<string, object> entry = item as IDictionary<string, object>;
                object score;
                if (entry == null || !entry.TryGetValue("score", out score))
                    continue;
                string name = string.Empty;
                object user;
                if (entry.TryGetValue("user", out user) && user is IDictionary<string, object>)
                {
                    object userName;
                    if (((IDictionary<string, object>)user).TryGetValue("name", out userName) && userName != null)
                        name = userName.ToString();
                }
                entries.Add(new KeyValuePair<string, int>(name, Convert.ToInt32(score)));
            }
            return entries;
        }
    }
}
