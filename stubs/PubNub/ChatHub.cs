// Stand-in for the PubNub chat service (see README): the channels of this process, their subscribers and history, and the
// replies waiting for the next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace PubNubMessaging.Core
{
    static class ChatHub
    {
        internal static readonly object Gate = new object();
        internal static readonly Dictionary<string, List<(Pubnub client, Action<string> callback)>> Subscribers = new();
        internal static readonly Dictionary<string, List<(Pubnub client, Action<string> callback)>> Watchers = new();
        internal static readonly Dictionary<string, List<(long timetoken, object message)>> History = new();
        static readonly ConcurrentQueue<Action> replies = new ConcurrentQueue<Action>();
        static long lastTimetoken;

        static ChatHub()
        {
            EngineLoop.AfterUpdate += Deliver;
            EngineLoop.Resetting += () =>
            {
                lock (Gate) { Subscribers.Clear(); Watchers.Clear(); History.Clear(); replies.Clear(); }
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

        internal static bool Join(Dictionary<string, List<(Pubnub, Action<string>)>> table, string channel, Pubnub client, Action<string> callback)
        {
            if (!table.TryGetValue(channel, out var list))
                table[channel] = list = new List<(Pubnub, Action<string>)>();
            if (list.Any(s => s.Item1 == client))
                return false;
            list.Add((client, callback));
            return true;
        }

        internal static bool Leave(Dictionary<string, List<(Pubnub, Action<string>)>> table, string channel, Pubnub client)
        {
            return table.TryGetValue(channel, out var list) && list.RemoveAll(s => s.Item1 == client) > 0;
        }

        internal static List<string> Uuids(string channel) =>
            Subscribers.TryGetValue(channel, out var list) ? list.Select(s => s.client.SessionUUID).Distinct().ToList() : new List<string>();

        static long NextTimetoken()
        {
            // Ten-millionths of a second since 1970, as the service counts, and always rising.
            long now = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;
            return lastTimetoken = Math.Max(now, lastTimetoken + 1);
        }

        internal static long Publish(string channel, object message)
        {
            long tt = NextTimetoken();
            if (!History.TryGetValue(channel, out var history))
                History[channel] = history = new List<(long, object)>();
            history.Add((tt, message));
            var json = ToJson(new List<object> { message, tt.ToString(), channel });
            if (Subscribers.TryGetValue(channel, out var list))
                foreach (var s in list)
                    Post(() => s.callback(json));
            return tt;
        }

        // Tells the channel's presence watchers that a subscriber came or went.
        internal static void Announce(string channel, string action, string uuid)
        {
            if (!Watchers.TryGetValue(channel, out var list))
                return;
            var ev = new Dictionary<string, object>
            {
                ["action"] = action, ["uuid"] = uuid, ["occupancy"] = (long)Uuids(channel).Count,
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            var json = ToJson(new List<object> { ev, NextTimetoken().ToString(), channel });
            foreach (var w in list)
                Post(() => w.callback(json));
        }

        internal static string ToJson(object value) => JsonSerializer.Serialize(value);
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
