// Stand-in for the Prime31 Facebook plug-in (FacebookAndroid, FacebookManager, P31Error, Utils): a
// plain sign-in with no network. Login opens a session at once, the share dialog completes with a
// post address, and graph requests for scores answer from the scores the start gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// Each FacebookAndroid call answers only through FacebookManager.Post, never inside the call
    /// itself. A session needs init before login, and share and graph calls fail without an open
    /// session. Host.Resetting empties the session, the post count, the scores and every event
    /// handler.
    /// </summary>
    public static class FacebookAndroid
    {
        private const string PlayerId = "1";
        private const string PlayerName = "Player";

        private static bool _initialized;
        private static bool _sessionOpen;
        private static int _posts;
        // The scores the server holds, in the file's order; the one named Player is this user's.
        private static readonly List<KeyValuePair<string, int>> _scores = new List<KeyValuePair<string, int>>();

        static FacebookAndroid()
        {
            Host.Resetting += () =>
            {
                _initialized = _sessionOpen = false;
                _posts = 0;
                _scores.Clear();
            };
        }

        // The server's data, given by the start: a line each, the user's name, a tab, the score.
        public static void holdScores(string file)
        {
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 2)
                    _scores.Add(new KeyValuePair<string, int>(fields[0].Trim(), int.Parse(fields[1].Trim())));
            }
        }

        public static void init()
        {
            _initialized = true;
        }

        public static bool isSessionValid()
        {
            return _sessionOpen;
        }

        public static void login()
        {
            if (!_initialized)
            {
                FacebookManager.Post(() => FacebookManager.RaiseLoginFailed(new P31Error("Facebook is not initialised: call init first")));
                return;
            }
            _sessionOpen = true;
            FacebookManager.Post(FacebookManager.RaiseSessionOpened);
        }

        public static void showFacebookShareDialog(Dictionary<string, object> parameters)
        {
            if (!_sessionOpen)
            {
                FacebookManager.Post(() => FacebookManager.RaiseShareDialogFailed(new P31Error("No open session")));
                return;
            }
            _posts++;
            string url = "post://" + PlayerId + "_" + _posts;
            FacebookManager.Post(() => FacebookManager.RaiseShareDialogSucceeded(url, parameters));
        }

        // GET "me/scores" gives the player's own entry (score 0 without one), GET "app/scores" every
        // entry held.
        public static void graphRequest(string graphPath, string httpMethod, Dictionary<string, object> parameters)
        {
            string path = (graphPath ?? string.Empty).Trim('/').ToLowerInvariant();
            string method = (httpMethod ?? "GET").ToUpperInvariant();
            if (!_sessionOpen)
            {
                FacebookManager.Post(() => FacebookManager.RaiseGraphRequestFailed(new P31Error("No open session")));
                return;
            }
            List<KeyValuePair<string, int>> entries;
            if (method == "GET" && path == "me/scores")
            {
                entries = _scores.FindAll(s => s.Key == PlayerName);
                if (entries.Count == 0)
                    entries.Add(new KeyValuePair<string, int>(PlayerName, 0));
            }
            else if (method == "GET" && path == "app/scores")
            {
                entries = _scores;
            }
            else
            {
                // The parameters are never read here, and any path or method other than the two
                // score reads fails, where the real plug-in sends the request on to the Graph API.
                P31Error error = new P31Error("Unsupported graph request: " + method + " " + graphPath);
                FacebookManager.Post(() => FacebookManager.RaiseGraphRequestFailed(error));
                return;
            }
            object result = Scores(entries);
            FacebookManager.Post(() => FacebookManager.RaiseGraphRequestCompleted(result));
        }

        // The graph's shape: "data" -> [ { "user" -> { "name" }, "score" -> int } ].
        private static Dictionary<string, object> Scores(List<KeyValuePair<string, int>> entries)
        {
            List<object> data = new List<object>();
            foreach (KeyValuePair<string, int> score in entries)
            {
                Dictionary<string, object> user = new Dictionary<string, object>();
                user.Add("name", score.Key);
                Dictionary<string, object> entry = new Dictionary<string, object>();
                entry.Add("user", user);
                entry.Add("score", score.Value);
                data.Add(entry);
            }
            Dictionary<string, object> answer = new Dictionary<string, object>();
            answer.Add("data", data);
            return answer;
        }
    }

    // Raises the plug-in's answers on a frame after the call, as the real manager does.
    public class FacebookManager : AbstractManager<FacebookManager>
    {
        public static event Action sessionOpenedEvent;
        public static event Action<P31Error> loginFailedEvent;
        /// <summary>
        /// dialogFailedEvent, facebookComposerCompletedEvent and both reauthorization events are
        /// never raised in this stub, so handlers on them never run.
        /// </summary>
        public static event Action<P31Error> dialogFailedEvent;
        public static event Action<object> graphRequestCompletedEvent;
        public static event Action<P31Error> graphRequestFailedEvent;
        public static event Action<bool> facebookComposerCompletedEvent;
        public static event Action reauthorizationSucceededEvent;
        public static event Action<P31Error> reauthorizationFailedEvent;
        public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
        public static event Action<P31Error> shareDialogFailedEvent;
        public static event Action<string> dialogCompletedWithUrlEvent;

        static FacebookManager()
        {
            Host.Resetting += () =>
            {
                sessionOpenedEvent = null;
                loginFailedEvent = null;
                dialogFailedEvent = null;
                graphRequestCompletedEvent = null;
                graphRequestFailedEvent = null;
                facebookComposerCompletedEvent = null;
                reauthorizationSucceededEvent = null;
                reauthorizationFailedEvent = null;
                shareDialogSucceededEvent = null;
                shareDialogFailedEvent = null;
                dialogCompletedWithUrlEvent = null;
                Forget();
            };
        }

        internal static void RaiseSessionOpened()
        {
            if (sessionOpenedEvent != null)
                sessionOpenedEvent();
        }

        internal static void RaiseLoginFailed(P31Error error)
        {
            if (loginFailedEvent != null)
                loginFailedEvent(error);
        }

        internal static void RaiseShareDialogSucceeded(string url, Dictionary<string, object> parameters)
        {
            if (dialogCompletedWithUrlEvent != null)
                dialogCompletedWithUrlEvent(url);
            if (shareDialogSucceededEvent != null)
                shareDialogSucceededEvent(parameters);
        }

        internal static void RaiseShareDialogFailed(P31Error error)
        {
            if (shareDialogFailedEvent != null)
                shareDialogFailedEvent(error);
        }

        internal static void RaiseGraphRequestCompleted(object result)
        {
            if (graphRequestCompletedEvent != null)
                graphRequestCompletedEvent(result);
        }

        internal static void RaiseGraphRequestFailed(P31Error error)
        {
            if (graphRequestFailedEvent != null)
                graphRequestFailedEvent(error);
        }
    }

    public class P31Error
    {
        public string message { get; private set; }

        internal P31Error(string message)
        {
            this.message = message;
        }
    }

    public static class Utils
    {
        // Dictionaries and lists are written out with what they hold.
        public static void logObject(object obj)
        {
            StringBuilder text = new StringBuilder();
            Write(text, obj);
            Debug.Log(text.ToString());
        }

        private static void Write(StringBuilder text, object obj)
        {
            if (obj is IDictionary dictionary)
            {
                text.Append('{');
                string separator = string.Empty;
                foreach (DictionaryEntry entry in dictionary)
                {
                    text.Append(separator).Append(entry.Key).Append(": ");
                    Write(text, entry.Value);
                    separator = ", ";
                }
                text.Append('}');
            }
            else if (obj is IEnumerable list && !(obj is string))
            {
                text.Append('[');
                string separator = string.Empty;
                foreach (object item in list)
                {
                    text.Append(separator);
                    Write(text, item);
                    separator = ", ";
                }
                text.Append(']');
            }
            else
            {
                text.Append(obj == null ? "null" : obj.ToString());
            }
        }
    }
}
