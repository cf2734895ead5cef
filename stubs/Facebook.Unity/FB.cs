// Stand-in for the social network's Unity SDK, Facebook.Unity (see README): initialises; a login is cancelled, no one is logged in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public interface ILoginResult
    {
        bool Cancelled { get; }
    }

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public class AccessToken
    {
        // No one is logged in, so there is never a current token.
        public static AccessToken CurrentAccessToken { get; private set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        public static bool IsLoggedIn => false;

        public static void Init(Action onInitComplete)
        {
            Debug.Log("FB: initialised (sign-in not available here)");
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            Debug.Log("FB: login cancelled (sign-in not available here)");
            // Every login calls back at once as cancelled and shows no dialog, while the Facebook
            // SDK asks the user to log in.
            callback?.Invoke(new Result { Cancelled = true, Error = "cancelled" });
        }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            // Every Graph request fails at once and nothing is sent, while the SDK sends the query
            // to the Graph API.
            callback?.Invoke(new Result { Error = "not logged in" });
        }

        class Result : ILoginResult, IGraphResult
        {
            public bool Cancelled { get; set; }
            public string Error { get; set; }
            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        }
    }
}
