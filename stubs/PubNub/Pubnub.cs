// Stand-in for the PubNub chat service client, PubNubMessaging.Core (see README): the service can't be had, so the game server's
// stand-in holds the channels, and this client reaches them over HTTP at the game's server address: a subscribe is a long poll
// of all this client's channels ("<channel>-pnpres" for a presence watch), the rest are plain requests. Replies are JSON lists
// shaped as the client's callbacks read them, and arrive on a frame (ChatHub).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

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
        const string Pres = "-pnpres";
        readonly string subscribeKey;
        readonly string service = ChatHub.Origin();
        readonly object gate = new object();
        // The channels subscribed (and "<channel>-pnpres" watched): the callbacks for their messages and failures.
        readonly Dictionary<string, (Action<string> message, Action<PubnubClientError> error)> channels = new Dictionary<string, (Action<string>, Action<PubnubClientError>)>();
        // Connect replies waiting until the service has the channel.
        readonly Dictionary<string, Action> connecting = new Dictionary<string, Action>();
        CancellationTokenSource poll;
        long timetoken;

        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            this.subscribeKey = subscribeKey;
        }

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
        static string Bare(string channel) => channel.EndsWith(Pres) ? channel.Substring(0, channel.Length - Pres.Length) : channel;
        string Key => ChatHub.Esc(subscribeKey);

        // Callbacks of type T get the reply's JSON text (the client uses T = string).
        static Action Reply<T>(Action<T> callback, JsonNode reply)
        {
            var json = reply.ToJsonString();
            return () => callback?.Invoke((T)(object)json);
        }

        static Action Fail(Action<PubnubClientError> callback, string channel, string description) =>
            () => callback?.Invoke(new PubnubClientError { StatusCode = 112, Channel = channel, Description = description, Severity = PubnubErrorSeverity.Info });

        // Asks the service; the reply or the failure is handed to the game on a frame.
        async void Call(string path, Action<JsonNode> done, Action<Exception> failed)
        {
            JsonNode reply;
            try { reply = await ChatHub.Get(service + path); }
            catch (Exception e) { ChatHub.Post(() => failed(e)); return; }
            ChatHub.Post(() => done(reply));
        }

        // Reply to connectCallback: [1, "Connected", "channel"], once the service has the channel.
        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback) =>
            Listen(Names(channel), "", "Connected", userCallback, connectCallback, errorCallback);

        // Reply to connectCallback: [1, "Presence Connected", "channel"]; to userCallback: [{"action", "uuid", "occupancy", "timestamp"}, "timetoken", "channel"].
        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback) =>
            Listen(Names(channel), Pres, "Presence Connected", userCallback, connectCallback, errorCallback);

        // Reply to disconnectCallback: [0, "Unsubscribed from channel", "channel"], once the service has let the channel go.
        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback) =>
            Drop(Names(channel), "", "Unsubscribed from ", disconnectCallback, errorCallback);

        public void PresenceUnsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback) =>
            Drop(Names(channel), Pres, "Presence Unsubscribed from ", disconnectCallback, errorCallback);

        void Listen<T>(IEnumerable<string> names, string suffix, string state, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (gate)
            {
                foreach (var ch in names)
                {
                    if (channels.ContainsKey(ch + suffix))
                    {
                        ChatHub.Post(Fail(errorCallback, ch, "Already subscribed"));
                        continue;
                    }
                    channels[ch + suffix] = (json => userCallback?.Invoke((T)(object)json), errorCallback);
                    connecting[ch + suffix] = Reply(connectCallback, new JsonArray(1, state, ch));
                }
                Restart();
            }
        }

        void Drop<T>(IEnumerable<string> names, string suffix, string state, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (gate)
            {
                var gone = new List<string>();
                foreach (var ch in names)
                {
                    connecting.Remove(ch + suffix);
                    if (channels.Remove(ch + suffix)) gone.Add(ch);
                    else ChatHub.Post(Fail(errorCallback, ch, "Not subscribed"));
                }
                if (gone.Count == 0) return;
                Restart();
                Action disconnected = () => { foreach (var ch in gone) Reply(disconnectCallback, new JsonArray(0, state + ch, ch))(); };
                // A subscriber leaves the channels' presence; a presence watch just ends.
                if (suffix == Pres) ChatHub.Post(disconnected);
                else Call(Leave(gone), _ => disconnected(), e => errorCallback?.Invoke(ChatHub.Error(string.Join(",", gone), e)));
            }
        }

        string Leave(IEnumerable<string> names) => $"v2/presence/sub-key/{Key}/channel/{ChatHub.Esc(string.Join(",", names))}/leave?uuid={ChatHub.Esc(SessionUUID)}";

        // Ends the running poll and, while there are channels, starts one for them all from the last timetoken.
        void Restart()
        {
            poll?.Cancel();
            poll = null;
            if (channels.Count == 0) return;
            lock (ChatHub.Clients) if (!ChatHub.Clients.Contains(this)) ChatHub.Clients.Add(this);
            poll = new CancellationTokenSource();
            _ = Poll(poll.Token);
        }

        // The subscribe loop: [[messages...], "timetoken", "channel of each message"] each time the service has news.
        async Task Poll(CancellationToken cancel)
        {
            while (true)
            {
                string set;
                long tt;
                lock (gate) { set = string.Join(",", channels.Keys); tt = timetoken; }
                JsonNode reply;
                try
                {
                    reply = await ChatHub.Get($"{service}subscribe/{Key}/{ChatHub.Esc(set)}/0/{tt}?uuid={ChatHub.Esc(SessionUUID)}", cancel);
                }
                catch (Exception e)
                {
                    lock (gate)
                    {
                        if (cancel.IsCancellationRequested) return;
                        foreach (var (ch, callbacks) in channels) ChatHub.Post(() => callbacks.error?.Invoke(ChatHub.Error(Bare(ch), e)));
                        poll = null;
                    }
                    return;
                }
                lock (gate)
                {
                    // A poll that was ended leaves its news to the next one, which starts from the same timetoken.
                    if (cancel.IsCancellationRequested) return;
                    var token = (string)reply[1];
                    timetoken = long.Parse(token);
                    foreach (var ch in Names(set))
                        if (connecting.Remove(ch, out var connected)) ChatHub.Post(connected);
                    var messages = reply[0].AsArray();
                    var from = ((string)reply[2]).Split(',');
                    for (int i = 0; i < messages.Count; i++)
                        if (channels.TryGetValue(from[i], out var callbacks))
                        {
                            var json = new JsonArray(messages[i].DeepClone(), token, Bare(from[i])).ToJsonString();
                            ChatHub.Post(() => callbacks.message(json));
                        }
                }
            }
        }

        // Reply: [[{"message": m, "timetoken": t}...], first, last, "channel"], the last `count` messages oldest first.
        public void DetailedHistory<T>(string channel, int count, bool includeToken, Action<T> userCallback, Action<PubnubClientError> errorCallback) =>
            Call($"v2/history/sub-key/{Key}/channel/{ChatHub.Esc(channel)}?count={count}&include_token={(includeToken ? "true" : "false")}",
                reply => Reply(userCallback, Append(reply, channel))(), e => errorCallback?.Invoke(ChatHub.Error(channel, e)));

        // Reply: [{"status": 200, "uuids": [{"uuid": u}...], "occupancy": n}, "channel"].
        public void HereNow<T>(string channel, bool showUUIDList, bool includeUserState, Action<T> userCallback, Action<PubnubClientError> errorCallback) =>
            Call($"v2/presence/sub-key/{Key}/channel/{ChatHub.Esc(channel)}?disable_uuids={(showUUIDList ? 0 : 1)}&state={(includeUserState ? 1 : 0)}",
                reply => Reply(userCallback, new JsonArray(reply, channel))(), e => errorCallback?.Invoke(ChatHub.Error(channel, e)));

        // Reply: [{"status": 200, "payload": {"channels": [...]}}, "uuid"]. A uuid also matches the client uuids "<uuid>.<device>".
        public void WhereNow<T>(string uuid, Action<T> userCallback, Action<PubnubClientError> errorCallback) =>
            Call($"v2/presence/sub-key/{Key}/uuid/{ChatHub.Esc(uuid)}",
                reply => Reply(userCallback, new JsonArray(reply, uuid))(), e => errorCallback?.Invoke(ChatHub.Error(uuid, e)));

        static JsonNode Append(JsonNode list, string item)
        {
            list.AsArray().Add(item);
            return list;
        }

        // Ends the poll and leaves this client's channels.
        public void EndPendingRequests()
        {
            lock (gate)
            {
                var subscribed = channels.Keys.Where(c => !c.EndsWith(Pres)).ToList();
                Stop();
                if (subscribed.Count > 0) Call(Leave(subscribed), _ => { }, _ => { });
            }
        }

        internal void Stop()
        {
            lock (gate)
            {
                channels.Clear();
                connecting.Clear();
                Restart();
            }
        }
    }
}
