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
    /// The game's scores on Facebook: the leaderboard, the player's own score, and the best score
    /// carried over on the first run. Each request logs in first when there is no session and is
    /// asked once the session opens.
    /// </summary>
    public class GameFacebook
    {
        public const string MSG_SCORE_SYNCED_FROM_FB = "Social.FB.GameFacebook.MSG_SCORE_SYNCED_FROM_FB";

        private enum Request { LeaderBoard, MyScore, SyncScore }

        private static GameFacebook _instance;

        // Requests waiting for the session, and those asked, in the order the answers come.
        private readonly List<Request> _waitingForSession = new List<Request>();
        private readonly Queue<Request> _asked = new Queue<Request>();
        private readonly List<KeyValuePair<string, int>> _leaderBoard = new List<KeyValuePair<string, int>>();

        static GameFacebook()
        {
            // A fresh engine gets a fresh instance, with no subscription left from the old one.
            Host.Resetting += () =>
            {
                if (_instance != null)
                    _instance.Unsubscribe();
                _instance = null;
            };
        }

        public static GameFacebook Get()
        {
            if (_instance == null)
                _instance = new GameFacebook();
            return _instance;
        }

        private GameFacebook()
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

        /// <summary>
        /// The names and scores of the last leaderboard asked, best first.
        /// </summary>
        public IList<KeyValuePair<string, int>> LeaderBoard
        {
            get { return _leaderBoard.AsReadOnly(); }
        }

        /// <summary>
        /// The player's score as last asked.
        /// </summary>
        public int MyScore { get; private set; }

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

        private void Unsubscribe()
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
                _leaderBoard.Clear();
                _leaderBoard.AddRange(entries);
                _leaderBoard.Sort((a, b) => b.Value.CompareTo(a.Value));
                return;
            }

            MyScore = entries.Count > 0 ? entries[0].Value : 0;
            if (request == Request.SyncScore)
            {
                if (MyScore > PlayerPrefs.GetInt("BEST_SCORE"))
                {
                    PlayerPrefs.SetInt("BEST_SCORE", MyScore);
                    PlayerPrefs.Save();
                }
                MessengerGlobal<int>.Broadcast(MSG_SCORE_SYNCED_FROM_FB, MyScore);
            }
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
