// Stand-in for the PubNub chat service client, PubNubMessaging.Core (see README): the service can't be had, so channels live in
// this process: publish delivers to this process's subscribers of the channel, history returns what was published there, and
// presence reports the subscribers. Replies are JSON lists shaped as the client's callbacks read them, and arrive on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PubNubMessaging.Core
{
    public enum PubnubErrorSeverity { Info, Warn, Critical }

    public class LoggingMethod
    {
        public enum Level { Off, Error }
    }

    public class PubnubClientError
    {
        public int StatusCode { get; set; }
        public string Description { get; set; }
        public string Channel { get; set; }
        public DateTime ErrorDateTimeGMT { get; set; } = DateTime.UtcNow;
        public PubnubErrorSeverity Severity { get; set; }
        public string MessageSource { get; set; } = "Client";
        public Exception DetailedDotNetException { get; set; }
        public bool IsDotNetException => DetailedDotNetException != null;
    }

    public class Pubnub
    {
        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn) { }

        public int SubscribeTimeout { get; set; }
        public int NonSubscribeTimeout { get; set; }
        public int NetworkCheckMaxRetries { get; set; }
        public int NetworkCheckRetryInterval { get; set; }
        public bool EnableResumeOnReconnect { get; set; }
        public string AuthenticationKey { get; set; }
        public string SessionUUID { get; set; } = Guid.NewGuid().ToString();
        public LoggingMethod.Level PubnubLogLevel { get; set; }
        public JsonPluggableLibrary JsonPluggableLibrary { get; } = new JsonPluggableLibrary();

        static IEnumerable<string> Names(string channels) => (channels ?? "").Split(',').Where(c => c.Length > 0);

        // Callbacks of type T get the reply's JSON text (the client uses T = string).
        static Action Reply<T>(Action<T> callback, params object[] reply)
        {
            var json = ChatHub.ToJson(reply.ToList());
            return () => callback?.Invoke((T)(object)json);
        }

        static Action Fail(Action<PubnubClientError> callback, string channel, string description) =>
            () => callback?.Invoke(new PubnubClientError { StatusCode = 112, Channel = channel, Description = description, Severity = PubnubErrorSeverity.Info });

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
                foreach (var ch in Names(channel))
                {
                    if (!ChatHub.Join(ChatHub.Subscribers, ch, this, json => userCallback?.Invoke((T)(object)json)))
                    {
                        ChatHub.Post(Fail(errorCallback, ch, "Already subscribed"));
                        continue;
                    }
                    ChatHub.Post(Reply(connectCallback, 1, "Connected", ch));
                    ChatHub.Announce(ch, "join", SessionUUID);
                }
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
                foreach (var ch in Names(channel))
                {
                    if (!ChatHub.Leave(ChatHub.Subscribers, ch, this))
                    {
                        ChatHub.Post(Fail(errorCallback, ch, "Not subscribed"));
                        continue;
                    }
                    ChatHub.Post(Reply(disconnectCallback, 0, "Unsubscribed from " + ch, ch));
                    ChatHub.Announce(ch, "leave", SessionUUID);
                }
        }

        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
                foreach (var ch in Names(channel))
                {
                    if (!ChatHub.Join(ChatHub.Watchers, ch, this, json => userCallback?.Invoke((T)(object)json)))
                        ChatHub.Post(Fail(errorCallback, ch, "Already watching presence"));
                    else
                        ChatHub.Post(Reply(connectCallback, 1, "Presence Connected", ch));
                }
        }

        public void PresenceUnsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
                foreach (var ch in Names(channel))
                {
                    if (!ChatHub.Leave(ChatHub.Watchers, ch, this))
                        ChatHub.Post(Fail(errorCallback, ch, "Not watching presence"));
                    else
                        ChatHub.Post(Reply(disconnectCallback, 0, "Presence Unsubscribed from " + ch, ch));
                }
        }

        // Reply: [message, "timetoken", "channel"] to each subscriber; [1, "Sent", "timetoken"] to the publisher.
        public void Publish<T>(string channel, object message, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
            {
                var tt = ChatHub.Publish(channel, message);
                ChatHub.Post(Reply(userCallback, 1, "Sent", tt.ToString()));
            }
        }

        // Reply: [[{"message": m, "timetoken": t}...], first, last, "channel"], the last `count` messages oldest first.
        public void DetailedHistory<T>(string channel, int count, bool includeToken, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
            {
                var all = ChatHub.History.TryGetValue(channel, out var h) ? h : new List<(long timetoken, object message)>();
                var last = all.Skip(Math.Max(0, all.Count - count)).ToList();
                var items = last.Select(m => includeToken
                    ? (object)new Dictionary<string, object> { ["message"] = m.message, ["timetoken"] = m.timetoken }
                    : m.message).ToList();
                ChatHub.Post(Reply(userCallback, items, last.Count > 0 ? last[0].timetoken : 0, last.Count > 0 ? last[^1].timetoken : 0, channel));
            }
        }

        // Reply: [{"status": 200, "uuids": [{"uuid": u}...], "occupancy": n}, "channel"].
        public void HereNow<T>(string channel, bool showUUIDList, bool includeUserState, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
            {
                var uuids = ChatHub.Uuids(channel);
                var status = new Dictionary<string, object> { ["status"] = 200L, ["occupancy"] = (long)uuids.Count };
                if (showUUIDList)
                    status["uuids"] = uuids.Select(u => (object)new Dictionary<string, object> { ["uuid"] = u }).ToList();
                ChatHub.Post(Reply(userCallback, status, channel));
            }
        }

        // Reply: [{"status": 200, "payload": {"channels": [...]}}, "uuid"]. A uuid also matches the client uuids "<uuid>.<device>".
        public void WhereNow<T>(string uuid, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            lock (ChatHub.Gate)
            {
                var channels = ChatHub.Subscribers.Where(kv => kv.Value.Any(s => s.client.SessionUUID == uuid || s.client.SessionUUID.StartsWith(uuid + ".")))
                    .Select(kv => (object)kv.Key).ToList();
                var payload = new Dictionary<string, object> { ["channels"] = channels };
                ChatHub.Post(Reply(userCallback, new Dictionary<string, object> { ["status"] = 200L, ["payload"] = payload }, uuid));
            }
        }

        // Drops this client's subscriptions and presence watches.
        public void EndPendingRequests()
        {
            lock (ChatHub.Gate)
            {
                foreach (var ch in ChatHub.Subscribers.Keys.ToList())
                    if (ChatHub.Leave(ChatHub.Subscribers, ch, this))
                        ChatHub.Announce(ch, "leave", SessionUUID);
                foreach (var ch in ChatHub.Watchers.Keys.ToList())
                    ChatHub.Leave(ChatHub.Watchers, ch, this);
            }
        }
    }
}
