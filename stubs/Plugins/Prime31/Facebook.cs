// Stand-in for the Prime31 Facebook plug-in (FacebookAndroid, FacebookManager, P31Error, Utils): a
// plain sign-in with no network. Login opens a session at once, the share dialog completes with a
// post address, and graph requests for scores answer from the scores it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Prime31
{
    public static class FacebookAndroid
    {
        private const string PlayerId = "1";
        private const string PlayerName = "Player";

        private static bool _initialized;
        private static bool _sessionOpen;
        private static bool _scored;
        private static int _score;
        private static int _posts;

        static FacebookAndroid()
        {
            Host.Resetting += () =>
            {
                _initialized = _sessionOpen = _scored = false;
                _score = _posts = 0;
            };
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

        // GET "me/scores" gives the player's own entry (score 0 before any), GET "app/scores" every
        // entry held, POST "me/scores" with a "score" stores the player's score.
        public static void graphRequest(string graphPath, string httpMethod, Dictionary<string, object> parameters)
        {
            string path = (graphPath ?? string.Empty).Trim('/').ToLowerInvariant();
            string method = (httpMethod ?? "GET").ToUpperInvariant();
            if (!_sessionOpen)
            {
                FacebookManager.Post(() => FacebookManager.RaiseGraphRequestFailed(new P31Error("No open session")));
                return;
            }
            object result = null;
            if (method == "GET" && path == "me/scores")
            {
                result = Scores(true);
            }
            else if (method == "GET" && path == "app/scores")
            {
                result = Scores(_scored);
            }
            else if (method == "POST" && path == "me/scores" && parameters != null && parameters.ContainsKey("score"))
            {
                int score;
                if (int.TryParse(Convert.ToString(parameters["score"]), out score))
                {
                    _score = score;
                    _scored = true;
                    Dictionary<string, object> answer = new Dictionary<string, object>();
                    answer.Add("success", true);
                    result = answer;
                }
            }
            if (result == null)
            {
                P31Error error = new P31Error("Unsupported graph request: " + method + " " + graphPath);
                FacebookManager.Post(() => FacebookManager.RaiseGraphRequestFailed(error));
                return;
            }
            FacebookManager.Post(() => FacebookManager.RaiseGraphRequestCompleted(result));
        }

        // The graph's shape: "data" -> [ { "user" -> { "id", "name" }, "score" -> int } ].
        private static Dictionary<string, object> Scores(bool withPlayer)
        {
            List<object> data = new List<object>();
            if (withPlayer)
            {
                Dictionary<string, object> user = new Dictionary<string, object>();
                user.Add("id", PlayerId);
                user.Add("name", PlayerName);
                Dictionary<string, object> entry = new Dictionary<string, object>();
                entry.Add("user", user);
                entry.Add("score", _scored ? _score : 0);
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
