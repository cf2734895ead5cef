// Stand-in for the PubNub chat service client (see README): the way to the service, which the game server's stand-in
// holds (at the "server" address of the game's settings), and the replies waiting for the next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PubNubMessaging.Core
{
    static class ChatHub
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentQueue<Action> replies = new ConcurrentQueue<Action>();
        internal static readonly List<Pubnub> Clients = new List<Pubnub>();

        static ChatHub()
        {
            EngineLoop.AfterUpdate += Deliver;
            EngineLoop.Resetting += () =>
            {
                Pubnub[] clients;
                lock (Clients) { clients = Clients.ToArray(); Clients.Clear(); }
                foreach (var c in clients) c.Stop();
                replies.Clear();
            };
        }

        internal static void Post(Action reply) => replies.Enqueue(reply);

        // Runs the replies that were waiting when the frame began; those they cause wait for the next frame.
        static void Deliver()
        {
            for (int n = replies.Count; n > 0 && replies.TryDequeue(out var reply); n--)
            {
                try { reply(); }
                catch (Exception e) { Debug.LogException(e); EngineLoop.Exceptions.Add(e); }
            }
        }

        // The service's address: the game's "server" setting (Config: the player's preference if set, else config-defaults).
        internal static string Origin()
        {
            string server = PlayerPrefs.HasKey("server") ? PlayerPrefs.GetString("server").Trim() : null;
            if (string.IsNullOrEmpty(server) && Resources.Load("config-defaults") is TextAsset settings)
                server = JsonNode.Parse(settings.text)?["server"]?.ToString();
            return (server ?? "").TrimEnd('/') + "/";
        }

        internal static string Esc(string s) => Uri.EscapeDataString(s ?? "");

        // Asks the service; the reply's JSON, or the failure, is handed on off the main thread.
        internal static async Task<JsonNode> Get(string url, CancellationToken cancel = default)
        {
            using var reply = await Http.GetAsync(url, cancel);
            var text = await reply.Content.ReadAsStringAsync(cancel);
            if (!reply.IsSuccessStatusCode)
                throw new HttpRequestException(text, null, reply.StatusCode);
            return JsonNode.Parse(text);
        }

        internal static PubnubClientError Error(string channel, Exception e) => new PubnubClientError
        {
            StatusCode = e is HttpRequestException h && h.StatusCode != null ? (int)h.StatusCode : 0,
            Description = e.Message, Channel = channel, Severity = PubnubErrorSeverity.Critical, DetailedDotNetException = e,
        };
    }

    // The client's JSON reader: objects come back as Dictionary<string, object>, arrays as List<object>, whole numbers as long.
    public class JsonPluggableLibrary
    {
        public List<object> DeserializeToListOfObject(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return Convert(doc.RootElement) as List<object>;
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
