/*
 * Keeps one PubNub client per app session for player notifications, presence and chat, and also
 * handles Android local notifications and timed in-game callbacks. NotificationAndChatSubscribe
 * fetches subscriber details from the server, DoNotificationSubscribe builds the client and queues
 * subscribe operations in pendingOps, and RunNextOperation starts one operation at a time; the
 * connect, history and channel-status callbacks call RunNextOperation again, so the queue advances
 * one response at a time. Incoming messages are parsed, mapped to a channel key and buffered in
 * per-channel unread and archive queues that the UI drains. Each listener kind is held both in a
 * list and in a multicast delegate so that Reset can detach all of them. Device notifications are
 * parsed by static handlers into a static list drained by CurrentNotifications, and Update fires
 * in-game notifications once per second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DevicePush;

namespace TalreRia
{
    /// <summary>
    /// Singleton component created on request through its base class. Every field below belongs to
    /// the one instance, except receivedNotifications and the static notification handlers, which
    /// are shared across the app.
    /// </summary>
    public class Notification : SingletonMonoBehaviour<Notification, CreateOnRequest>
    {
        //
        // Public Data
        //
        public const int HeartbeatInterval = 30;
        /// <summary>
        /// Both timeouts are copied onto the PubNub client in DoNotificationSubscribe; the long one
        /// applies to subscribe calls and the short one to every other call.
        /// </summary>
        private const int SubscribeTimeout = 310;
        private const int NonSubscribeTimeout = 45;
        /// <summary>
        /// Copied to the client's NetworkCheckMaxRetries and NetworkCheckRetryInterval in
        /// DoNotificationSubscribe.
        /// </summary>
        private const int MaxRetries = 5;
        private const int RetryInterval = 30;
        /// <summary>
        /// Per-channel cap on the archive (old) queue; when it is full the oldest archived message
        /// is dropped before a new one is added.
        /// </summary>
        private const int MaxOldChatMessages = 100;
        /// <summary>
        /// Per-channel cap on the unread (new) queue; when it is full the oldest unread message
        /// moves into the archive instead of being lost, so a busy channel keeps at most 50 unread
        /// and 100 archived messages.
        /// </summary>
        private const int MaxNewChatMessages = 50;
        /// <summary>
        /// Chat types are matched with string.Compare, which is case-sensitive. The game type has
        /// one channel tracked separately in gameChatChannel. The private type is never subscribed
        /// as a channel; its messages are keyed by the other player's dbid string.
        /// </summary>
        public const string ChatTypeGame = "DBENGINE.GAME";
        public const string ChatTypePrivate = "DBENGINE.PRIVATE";
        /// <summary>
        /// Timed callback polled by Update: once the local-time endpoint is reached, Update removes
        /// the entry and calls Notify.
        /// </summary>
        public class InGameNotification
        {
            public InGameNotification(string key, string message, DateTime endpoint, InGameNotificationCB callback)
            {
                this.key = key;
                this.message = message;
                this.endpoint = endpoint;
                this.callback = callback;
            }
            /// <summary>
            /// The endpoint is fixed when the object is built, from local DateTime.Now plus the
            /// whole span; for example, a 90-second span created at 12:00:00 gives 12:01:30. Update
            /// compares it against local time as well.
            /// </summary>
            public InGameNotification(string key, string message, TimeSpan secondsFromNow, InGameNotificationCB callback)
            {
                this.key = key;
                this.message = message;
                this.callback = callback;
                this.endpoint = DateTime.Now.AddSeconds(secondsFromNow.TotalSeconds);
            }
            /// <summary>
            /// A null callback makes the notification expire silently.
            /// </summary>
            public void Notify()
            {
                if (null != callback)
                    callback(key,message);
            }
            public DateTime GetEndpoint()
            {
                return endpoint;
            }

            private string key;
            private string message;
            private DateTime endpoint;
            private InGameNotificationCB callback;
        }

        //
        // Delegates
        //
        public delegate void InGameNotificationCB(string notificationKey, string message);
        /// <summary>
        /// Callback signatures for the listeners below. For private chat, the channel passed to
        /// ChatReceivedDelegate is the other player's dbid string and not a PubNub channel name.
        /// </summary>
        public delegate void NotificationReceivedDelegate(MonoBehaviour owner, NotificationMsg msg);
        public delegate void ChatReceivedDelegate(MonoBehaviour owner, string channel, string chatType);
        public delegate void PresenceDelegate(MonoBehaviour owner, string channel, PresenceInfo pInfo);
        public delegate void ErrorDelegate(MonoBehaviour owner, string error);
        /// <summary>
        /// OnFriendStatus always passes online and playing with the same value: both true when the
        /// friend is on this client's game notification channel, otherwise both false.
        /// </summary>
        public delegate void FriendStatusDelegate(MonoBehaviour owner, long dbid, bool online, bool playing);
        public delegate void ChannelStatusDelegate(MonoBehaviour owner, string channel, ChannelStatus status);
        public delegate void OnlineFriendsDelegate(MonoBehaviour owner, List<long> dbidList);
        /// <summary>
        /// Raised one second after the player channel reports connected, by the
        /// PlayerNotificationReady coroutine.
        /// </summary>
        public delegate void NotificationReady(MonoBehaviour owner);
        public delegate void ChatCountChanged();
        /// <summary>
        /// Receives the channel whose history was loaded, or null when the history call failed or
        /// returned nothing usable.
        /// </summary>
        public delegate void HistoryComplete(string channel);
        //
        // Public Members
        //

        static Notification()
        {
            // Registered in the static constructor, so the Android handler is attached once when
            // the type is first used and stays attached whatever happens to the instance; received
            // notifications are stored in the static list.
            Prime31.EtceteraAndroidManager.notificationReceivedEvent += localNotificationWasReceivedEventAndroid;
        }

        /// <summary>
        /// Every Add/Remove pair below follows this pattern: the listener goes into a list and into
        /// the multicast delegate that is actually invoked. The list exists so that the matching
        /// RemoveAll method can subtract each listener. Adding the same listener twice stores it
        /// twice, and it is then called twice per event; each Remove takes out one occurrence.
        /// </summary>
        public void AddNotificationReceivedListener(NotificationReceivedDelegate listener)
        {
            notificationReceivedListeners.Add(listener);
            notificationReceivedDelegate += listener;
        }

        public void RemoveNotificationReceivedListener(NotificationReceivedDelegate listener)
        {
            notificationReceivedListeners.Remove(listener);
            notificationReceivedDelegate -= listener;
        }

        /// <summary>
        /// Subtracts every listed listener from the delegate and then empties the list, so anything
        /// added through AddNotificationReceivedListener is gone afterwards. The same scheme
        /// repeats for each listener kind and is run from Reset.
        /// </summary>
        private void RemoveAllNotificationReceivedListeners()
        {
            for (int i = 0; i < notificationReceivedListeners.Count; i++)
            {
                notificationReceivedDelegate -= notificationReceivedListeners[i];
            }
            notificationReceivedListeners.Clear();
        }

        /// <summary>
        /// Chat listeners are called from OnChatReceived for every chat that gets that far,
        /// including chats the unread queue rejected as older or duplicate.
        /// </summary>
        public void AddChatReceivedListener(ChatReceivedDelegate listener)
        {
            chatReceivedListeners.Add(listener);
            chatReceivedDelegate += listener;
        }

        public void RemoveChatReceivedListener(ChatReceivedDelegate listener)
        {
            chatReceivedListeners.Remove(listener);
            chatReceivedDelegate -= listener;
        }

        private void RemoveAllChatReceivedListeners()
        {
            for (int i = 0; i < chatReceivedListeners.Count; i++)
            {
                chatReceivedDelegate -= chatReceivedListeners[i];
            }
            chatReceivedListeners.Clear();
        }

        /// <summary>
        /// Presence listeners gate presence handling: OnPresenceAction does nothing, including its
        /// multi-device check, while this delegate is null.
        /// </summary>
        public void AddPresenceListener(PresenceDelegate listener)
        {
            presenceListeners.Add(listener);
            presenceDelegate += listener;
        }

        public void RemovePresenceListener(PresenceDelegate listener)
        {
            presenceListeners.Remove(listener);
            presenceDelegate -= listener;
        }

        private void RemoveAllPresenceListeners()
        {
            for (int i = 0; i < presenceListeners.Count; i++)
            {
                presenceDelegate -= presenceListeners[i];
            }
            presenceListeners.Clear();
        }

        /// <summary>
        /// Error listeners are invoked only from the critical branch of OnSubscribeError, with the
        /// formatted error text.
        /// </summary>
        public void AddErrorListener(ErrorDelegate listener)
        {
            errorListeners.Add(listener);
            errorDelegate += listener;
        }

        public void RemoveErrorListener(ErrorDelegate listener)
        {
            errorListeners.Remove(listener);
            errorDelegate -= listener;
        }

        private void RemoveAllErrorListeners()
        {
            for (int i = 0; i < errorListeners.Count; i++)
            {
                errorDelegate -= errorListeners[i];
            }
            errorListeners.Clear();
        }
        
        /// <summary>
        /// Called by OnFriendStatus after each FriendStatus lookup.
        /// </summary>
        public void AddFriendStatusListener(FriendStatusDelegate listener)
        {
            friendStatusListeners.Add(listener);
            friendStatusDelegate += listener;
        }

        public void RemoveFriendStatusListener(FriendStatusDelegate listener)
        {
            friendStatusListeners.Remove(listener);
            friendStatusDelegate -= listener;
        }

        private void RemoveAllFriendStatusListeners()
        {
            for (int i = 0; i < friendStatusListeners.Count; i++)
            {
                friendStatusDelegate -= friendStatusListeners[i];
            }
            friendStatusListeners.Clear();
        }

        
        /// <summary>
        /// Called by OnChannelStatus with the HereNow result requested when a channel connects
        /// through OnConnectMessage.
        /// </summary>
        public void AddChannelStatusListener(ChannelStatusDelegate listener)
        {
            channelStatusListeners.Add(listener);
            channelStatusDelegate += listener;
        }

        public void RemoveChannelStatusListener(ChannelStatusDelegate listener)
        {
            channelStatusListeners.Remove(listener);
            channelStatusDelegate -= listener;
        }

        private void RemoveAllChannelStatusListeners()
        {
            for (int i = 0; i < channelStatusListeners.Count; i++)
            {
                channelStatusDelegate -= channelStatusListeners[i];
            }
            channelStatusListeners.Clear();
        }

        /// <summary>
        /// Called with the list from the server's online_friends response in OnlineFriends.
        /// </summary>
        public void AddOnlineFriendsListener(OnlineFriendsDelegate listener)
        {
            onlineFriendsListeners.Add(listener);
            onlineFriendsDelegate += listener;
        }

        public void RemoveOnlineFriendsListener(OnlineFriendsDelegate listener)
        {
            onlineFriendsListeners.Remove(listener);
            onlineFriendsDelegate -= listener;
        }

        private void RemoveAllOnlineFriendsListeners()
        {
            for (int i = 0; i < onlineFriendsListeners.Count; i++)
            {
                onlineFriendsDelegate -= onlineFriendsListeners[i];
            }
            onlineFriendsListeners.Clear();
        }
        public void AddNotificationReadyListener(NotificationReady listener)
        {
            notificationReadyListeners.Add(listener);
            notificationReadyDelegate += listener;
        }

        public void RemoveNotificationReadyListener(NotificationReady listener)
        {
            notificationReadyListeners.Remove(listener);
            notificationReadyDelegate -= listener;
        }

        private void RemoveAllNotificationReadyListeners()
        {
            for (int i = 0; i < notificationReadyListeners.Count; i++)
            {
                notificationReadyDelegate -= notificationReadyListeners[i];
            }
            notificationReadyListeners.Clear();
        }

        /// <summary>
        /// Raised whenever an unread queue grows in QueueNewChatMessage and on every GetNewChats
        /// call, so a badge can reread NewChatsTotalCount.
        /// </summary>
        public void AddChatCountChangedListener(ChatCountChanged listener)
        {
            chatCountChangedListeners.Add(listener);
            chatCountChangedDelegate += listener;
        }

        public void RemoveChatCountChangedListener(ChatCountChanged listener)
        {
            chatCountChangedListeners.Remove(listener);
            chatCountChangedDelegate -= listener;
        }

        private void RemoveAllChatCountChangedListeners()
        {
            for (int i = 0; i < chatCountChangedListeners.Count; i++)
            {
                chatCountChangedDelegate -= chatCountChangedListeners[i];
            }
            chatCountChangedListeners.Clear();
        }

        /// <summary>
        /// Raised by OnHistory, OnPrivateHistory and OnHistoryError; a null channel means the load
        /// did not produce messages.
        /// </summary>
        public void AddHistoryCompleteListener (HistoryComplete listener)
        {
            historyCompleteListeners.Add(listener);
            historyCompleteDelegate += listener;
        }

        public void RemoveHistoryCompleteListener(HistoryComplete listener)
        {
            historyCompleteListeners.Remove(listener);
            historyCompleteDelegate -= listener;
        }

        private void RemoveAllHistoryCompleteListeners()
        {
            for (int i = 0; i < historyCompleteListeners.Count; i++)
            {
                historyCompleteDelegate -= historyCompleteListeners[i];
            }
            historyCompleteListeners.Clear();
        }
        /// <summary>
        /// Must be polled by the caller. needRecovery is set when the details request fails or when
        /// a critical subscribe error carries a .NET exception with status code 123 or 124.
        /// Recovery wipes the channel, queue and private-chat state, drops the client reference and
        /// the pending operations, and starts again from the server details request.
        /// gameChatChannel is kept, so SubscribeToGameChat can still use the last known game
        /// channel.
        /// </summary>
        public void CheckForRecovery()
        {
            if (needRecovery)
            {
                needRecovery = false;
                gameChatChannelIsSubscribed = false;
                gameNotificationChannel = null;
                playerChannel = null;
                chatChannels.Clear();
                privateChannels.Clear();
                oldChatQueues.Clear();
                newChatQueues.Clear();
                pubnub = null;
                numActiveChannels = 0;
                pendingOps.Clear();
                NotificationAndChatSubscribe();
            }
        }

        /// <summary>
        /// The Heartbeat is built only once, so later calls ignore their server, cid, pid and gt
        /// arguments and only call Start on the first instance again.
        /// </summary>
        public void StartHeartbeat(string server, long cid, string pid, long gt)
        {
            if (heartbeat == null)
            {
                heartbeat = new Heartbeat(this, server, cid, pid, gt, HeartbeatInterval);
            }
            heartbeat.Start();
        }

        /// <summary>
        /// PubNub delivers each message as a JSON array of [message, timetoken, channel]. Both
        /// channels subscribed through RunNextOperation use this handler, so a payload with a
        /// chatType key is handed to OnChatReceived with the untouched array, and a payload with a
        /// pid is passed on only if it matches the configured realm pid. A payload with neither key
        /// is ignored.
        /// </summary>
        public void OnNotificationReceived(string result)
        {
            List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (msgResult.Count >= 3)
            {
                string jsonStr = (string)msgResult[0];
                // The message is URL-escaped JSON, so it is unescaped before MiniJSON parses it;
                // OnChatReceived passes the raw string to ChatMsg instead.
                string unescaped = WWW.UnEscapeURL(jsonStr);

                Dictionary<string, object> baseDict = MiniJSON.Json.Deserialize(unescaped) as Dictionary<string, object>;
                if (null == baseDict)
                {
                    Debug.LogError("OnNotificationReceived: ERROR deserializing json");
                    return;
                }
                object result2;
                if (baseDict.TryGetValue("chatType", out result2))
                {
                    OnChatReceived(result);
                }
                else if (baseDict.TryGetValue("pid", out result2))
                {
                    // A notification for a different realm pid, or one arriving with no listener
                    // attached, is dropped without a log entry.
                    if ((string.Compare((string)result2, ConfigFromServer.Instance.platform.realm.pid) == 0) &&
                        (null != notificationReceivedDelegate))
                    {
                        NotificationMsg notificationMsg = new NotificationMsg(baseDict);
                        notificationReceivedDelegate(this, notificationMsg);
                    }
                }
            }
            else
            {
                Debug.LogError("OnNotificationReceived: ERROR processing result: " + result);
            }
        }
        /// <summary>
        /// Builds a ChatMsg from the message string and the timetoken, which is parsed from text
        /// with Convert.ToInt64 and throws if it is not numeric. Private chats are re-keyed to the
        /// other party so both directions share one queue: with own dbid 100, a message from 100 to
        /// 200 and one from 200 to 100 both land under "200".
        /// </summary>
        public void OnChatReceived(string result)
        {
            List<object> chatResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (chatResult.Count >= 3)
            {
                string jsonStr = (string)chatResult[0];
                long pubnubTimetoken = Convert.ToInt64((string)chatResult[1]);
                string chatChannel = (string)chatResult[2];

                ChatMsg chatMsg = new ChatMsg(pubnubTimetoken, jsonStr);

                if (string.Compare(chatMsg.chatType, Notification.ChatTypePrivate) == 0)
                {
                    if (chatMsg.sourceDbid == Account.Instance.dbid)
                    {
                        chatChannel = chatMsg.destinationDbid.ToString();
                    }
                    else
                    {
                        chatChannel = chatMsg.sourceDbid.ToString();
                    }
                    // The first private message from or to a new counterpart registers it in
                    // privateChannels, using the name returned by chatMsg.DisplayName(), so it
                    // shows up in AppendPrivateChatList.
                    if (!privateChannels.ContainsKey(chatChannel))
                    {
                        privateChannels.Add(chatChannel, new ChatInfo(chatMsg.DisplayName(), chatChannel, chatMsg.chatType, false));
                    }
                }
                // The queue may reject the message as older than or equal to the newest one
                // already held, but the listeners below are still notified with the channel key.
                QueueNewChatMessage(chatChannel,chatMsg);

                if (null != chatReceivedDelegate)
                {
                    chatReceivedDelegate(this,chatChannel,chatMsg.chatType);
                }
            }
            else
            {
                Debug.LogError("OnChatReceived: ERROR processing result: " + result);
            }
        }
        /// <summary>
        /// The presence array is [event dictionary, timetoken, channel]. Occupancy above 1 on the
        /// player channel from a UUID other than this client's SessionUUID ("dbid.deviceId") means
        /// another device has logged in as the same player. For example, this device is "100.a" and
        /// "100.b" joins with occupancy 2. Both panel buttons unsubscribe everything and force a
        /// restart. The presence listeners are still called right after the panel is requested.
        /// </summary>
        public void OnPresenceAction(string result)
        {
            List<object> presResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (presResult.Count >= 3 && presenceDelegate != null)
            {
                string chatChannel = (string)presResult[2];
                Dictionary<string, object> presDict = (Dictionary<string, object>)presResult[0];
                PresenceInfo presInfo = new PresenceInfo(presDict);
                if ((chatChannel == playerChannel) && (presInfo.occupancy > 1) && (presInfo.uuid != pubnub.SessionUUID))
                {
                    //
                    // The player is already logged in some other place - do a standard log out here
                    //
                    ErrorPanel.DoStandardError(
                        LanguageManager.Get("LoggedOut"),
                        LanguageManager.Get("ErrorMultiDevice"),
                        () =>
                        {
                            UnsubscribeAll();
                            GameInit.ForceRestart(true);
                        },
                    () =>
                    {
                        UnsubscribeAll();
                        GameInit.ForceRestart(true);
                    });
                }
                presenceDelegate(this, chatChannel, presInfo);
            }
        }
        /// <summary>
        /// Presence errors are only logged; they neither advance the operation queue nor reach
        /// error listeners.
        /// </summary>
        public void OnPresenceError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            Debug.LogError("ERROR - Presence: " + sb.ToString());
        }
        /// <summary>
        /// Only the Critical severity is treated as a failure: it is logged, ends the client's
        /// pending requests when it carries a .NET exception, may flag recovery and is reported to
        /// error listeners. A Warn, Info or unknown severity advances the operation queue instead.
        /// A critical error does not call RunNextOperation, so queued operations wait until
        /// recovery or another caller advances the queue.
        /// </summary>
        public void OnSubscribeError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            bool showError = false;
            StringBuilder sb = new StringBuilder();
            switch (pubnubError.Severity)
            {
                case PubNubMessaging.Core.PubnubErrorSeverity.Critical:
                    sb.Append("Subscribe Critical ERROR: ");
                    showError = true;
                    break;
                case PubNubMessaging.Core.PubnubErrorSeverity.Warn:
                    sb.Append("Subscribe WARN: ");
                    break;
                case PubNubMessaging.Core.PubnubErrorSeverity.Info:
                    sb.Append("Subscribe Info: ");
                    break;
                // An unrecognised severity gets no prefix and is handled like a warning.
                default:
                    break;
            }

            sb.Append(pubnubError.MessageSource + " : ");
            if (pubnubError.DetailedDotNetException != null)
            {
                sb.Append(pubnubError.DetailedDotNetException.ToString());
            }

            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            if (showError)
            {
                Debug.LogError(sb.ToString());

                //
                // Turn off state machine if necessary - if it's a full on fail
                //
                if (null != pubnub && pubnubError.IsDotNetException)
                {
                    pubnub.EndPendingRequests();
                    // Only these two status codes set needRecovery; other critical .NET exceptions
                    // end the pending requests without scheduling a rebuild.
                    if (pubnubError.StatusCode == 123 || pubnubError.StatusCode == 124)
                    {
                        needRecovery = true;
                    }
                }
                if (errorDelegate != null)
                {
                    errorDelegate(this, sb.ToString());
                }
            }
            else
            {
                RunNextOperation();
            }
        }
        /// <summary>
        /// Mirrors OnSubscribeError for the log text, but never notifies error listeners, never
        /// sets needRecovery and never advances the operation queue; a critical error only ends the
        /// client's pending requests.
        /// </summary>
        public void OnUnsubscribeError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            bool showError = false;
            StringBuilder sb = new StringBuilder();
            switch (pubnubError.Severity)
            {
                case PubNubMessaging.Core.PubnubErrorSeverity.Critical:
                    sb.Append("Unsubscribe Critical ERROR: ");
                    showError = true;
                    break;
                case PubNubMessaging.Core.PubnubErrorSeverity.Warn:
                    sb.Append("Unsubscribe WARN: ");
                    break;
                case PubNubMessaging.Core.PubnubErrorSeverity.Info:
                    sb.Append("Unsubscribe Info: ");
                    break;
                default:
                    break;
            }

            sb.Append(pubnubError.MessageSource + " : ");
            if (pubnubError.DetailedDotNetException != null)
            {
                sb.Append(pubnubError.DetailedDotNetException.ToString());
            }

            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            if (showError)
            {
                Debug.LogError(sb.ToString());

                //
                // Turn off state machine if necessary - if it's a full on fail
                //
                if (null != pubnub)
                    pubnub.EndPendingRequests();
            }
        }

        /// <summary>
        /// Started from both connect handlers when the connected channel is the player channel.
        /// </summary>
        IEnumerator PlayerNotificationReady()
        {
            //
            // This IEnumerator function is to get around a bug where heartbeat is started when all the subscriptions have not resolved.
            //
            yield return Yielders.Seconds(1.0f);
            if (notificationReadyDelegate != null)
            {
                notificationReadyDelegate(this);
            }
        }

        /// <summary>
        /// Connect callback for plain subscribes and for unsubscribe calls. The array is [1,
        /// "Connected", channel], matched without regard to case. The HereNow request made through
        /// ChannelStatus ends in OnChannelStatus or OnChannelStatusError, both of which call
        /// RunNextOperation, so this is how the queue moves on after an OpSubscribe. Any other
        /// connect state does not advance it.
        /// </summary>
        public void OnConnectMessage(string result)
        {
            List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (msgResult.Count >= 3)
            {
                int connectInfo = int.Parse(msgResult[0].ToString());
                string state = (string)msgResult[1];
                string channel = (string)msgResult[2];
                if (connectInfo == 1 && state.ToLower() == "connected")
                {
                    // gameChatChannelIsSubscribed is set only here and in OnConnectWithHistory,
                    // once the server confirms the connection, and not when the subscribe is
                    // queued.
                    if (gameChatChannel != null && string.Compare(channel, gameChatChannel) == 0)
                    {
                        gameChatChannelIsSubscribed = true;
                    }
                    ChannelStatus(channel);
                    if (string.Compare(channel, playerChannel) == 0)
                    {
                        StartCoroutine(PlayerNotificationReady());
                    }
                }
            }
        }

        /// <summary>
        /// Same as OnConnectMessage, but used for OpSubscribeWithHistory: instead of a
        /// channel-status query it loads the last messages. OnHistory or OnHistoryError then
        /// advance the queue.
        /// </summary>
        public void OnConnectWithHistory(string result)
        {
            List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (msgResult.Count >= 3)
            {
                int connectInfo = int.Parse(msgResult[0].ToString());
                string state = (string)msgResult[1];
                string channel = (string)msgResult[2];
                if (connectInfo == 1 && state.ToLower() == "connected")
                {
                    if (gameChatChannel != null && string.Compare(channel, gameChatChannel) == 0)
                    {
                        gameChatChannelIsSubscribed = true;
                    }
                    LoadChannelHistory(channel);
                    if (string.Compare(channel, playerChannel) == 0)
                    {
                        StartCoroutine(PlayerNotificationReady());
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per channel the client reports as left. It decrements numActiveChannels,
        /// except for the game chat channel, and never below zero. It discards both queues for the
        /// channel and clears whichever tracked channel field matches. During Reset, once every
        /// tracked channel is gone and the counter reaches zero, it ends the client's requests and
        /// releases it.
        /// </summary>
        public void OnDisconnectMessage(string result)
        {
            if (null != pubnub)
            {
                List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
                if (msgResult.Count >= 3)
                {
                    string state = (string)msgResult[1];
                    string channel = (string)msgResult[2];
                    if (gameChatChannel == null || string.Compare(channel, gameChatChannel) != 0)
                    {
                        if (numActiveChannels > 0)
                        {
                            numActiveChannels--;
                        }
                    }
                    if (oldChatQueues.ContainsKey(channel))
                    {
                        ChatQueue<ChatMsg> queue = oldChatQueues[channel];
                        queue.Clear();
                        oldChatQueues.Remove(channel);
                    }
                    if (newChatQueues.ContainsKey(channel))
                    {
                        ChatQueue<ChatMsg> queue = newChatQueues[channel];
                        queue.Clear();
                        newChatQueues.Remove(channel);
                    }
                    // Only the first matching field is cleared, checked in this order;
                    // string.Compare with a null field is non-zero, so a null field never matches.
                    if (string.Compare(channel, gameNotificationChannel) == 0)
                    {
                        gameNotificationChannel = null;
                    }
                    else if (string.Compare(channel, playerChannel) == 0)
                    {
                        playerChannel = null;
                    }
                    else if (gameChatChannel != null && string.Compare(channel, gameChatChannel) == 0)
                    {
                        gameChatChannelIsSubscribed = false;
                    }
                    // When the only remaining entry is the game-type chat and the game channel is
                    // no longer subscribed, that entry is dropped so that it does not hold off the
                    // teardown check below.
                    if (chatChannels.Count == 1 && !gameChatChannelIsSubscribed && chatChannels[0].chatType == Notification.ChatTypeGame)
                    {
                        chatChannels.Clear();
                    }
                    // destroyingObject is set only by Reset, so the client is released here only
                    // during shutdown.
                    if (chatChannels.Count == 0 && gameNotificationChannel == null && playerChannel == null
                        && destroyingObject && numActiveChannels == 0)
                    {
                        pubnub.EndPendingRequests();
                        pubnub = null;
                    }
                }
            }
        }

        public void OnPresenceConnectMessage(string result)
        {
            List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (msgResult.Count >= 3)
            {
                int connectInfo = int.Parse(msgResult[0].ToString());
                string state = (string)msgResult[1];
                string channel = (string)msgResult[2];
                if (connectInfo == 1 && state.ToLower() == "connected")
                {
                }
            }
        }

        /// <summary>
        /// Presence-side counterpart of OnDisconnectMessage. It decrements the shared channel
        /// counter, never below zero, and applies the same teardown check; in addition the game
        /// chat channel must be unsubscribed before the client is released.
        /// </summary>
        public void OnPresenceDisconnectMessage(string result)
        {
            if (null != pubnub)
            {
                List<object> msgResult = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
                if (msgResult.Count >= 3)
                {
                    string channel = (string)msgResult[1];
                    if (numActiveChannels > 0)
                    {
                        numActiveChannels--;
                    }
                    if (chatChannels.Count == 1 && !gameChatChannelIsSubscribed && chatChannels[0].chatType == Notification.ChatTypeGame)
                    {
                        chatChannels.Clear();
                    }
                    if (chatChannels.Count == 0 && gameNotificationChannel == null && playerChannel == null
                        && !gameChatChannelIsSubscribed && destroyingObject && numActiveChannels == 0)
                    {
                        pubnub.EndPendingRequests();
                        pubnub = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes in one call from the game notification channel, the game chat channel if it
        /// is subscribed, the player channel and every non-private chat channel; private entries
        /// have no subscription. Presence is dropped for the player channel and for chats with
        /// presence. For example, "gn" and "p1" with chat "c1" (presence on) give "gn,p1,c1" and
        /// "p1,c1". chatChannels is emptied before the calls, and the disconnect callbacks clear
        /// the remaining fields and queues.
        /// </summary>
        public void UnsubscribeAll()
        {
            if (null != pubnub)
            {
                StringBuilder subs = new StringBuilder();
                subs.Append(gameNotificationChannel);
                if (gameChatChannel != null && gameChatChannelIsSubscribed)
                {
                    subs.Append("," + gameChatChannel);
                }
                subs.Append("," + playerChannel);

                StringBuilder presSubs = new StringBuilder();
                presSubs.Append(playerChannel);
                for (int i = 0; i < chatChannels.Count; i++)
                {
                    ChatChannel chat = chatChannels[i];
                    if (string.Compare(chat.chatType, ChatTypePrivate) != 0)
                    {
                        subs.Append("," + chat.channel);
                        if (chat.presence)
                        {
                            if (presSubs.Length > 0)
                            {
                                presSubs.Append("," + chat.channel);
                            }
                            else
                            {
                                presSubs.Append(chat.channel);
                            }
                        }
                    }
                }
                // Emptied before the unsubscribe calls so that the chatChannels checks in the
                // disconnect callbacks see no remaining chats.
                chatChannels.Clear();
                if (presSubs.Length > 0)
                {
                    pubnub.PresenceUnsubscribe<string>(presSubs.ToString(),
                        OnPresenceAction,
                        OnPresenceConnectMessage,
                        OnPresenceDisconnectMessage,
                        OnPresenceError);
                }
                // The message callback is OnNotificationReceived here but OnChatReceived in the
                // per-chat unsubscribe methods.
                pubnub.Unsubscribe<string>(subs.ToString(),
                    OnNotificationReceived,
                    OnConnectMessage,
                    OnDisconnectMessage,
                    OnUnsubscribeError);
            }
        }
        
        /// <summary>
        /// Leaves one tracked non-private chat. An unknown channel, a private entry or a missing
        /// client changes nothing. The entry is removed and its queues discarded at once, without
        /// waiting for the disconnect callback, and presence is unsubscribed only if the entry had
        /// it.
        /// </summary>
        public void UnsubscribeByChatChannel(string channel)
        {
            if (null != pubnub)
            {

                ChatChannel foundChat = chatChannels.Find(item => string.Compare(item.channel, channel) == 0);
                if ((null != foundChat) && (string.Compare(foundChat.chatType, ChatTypePrivate) != 0))
                {
                    chatChannels.RemoveAll(item => string.Compare(item.channel, channel) == 0);
                    if (foundChat.presence)
                    {
                        pubnub.PresenceUnsubscribe<string>(channel,
                            OnPresenceAction,
                            OnPresenceConnectMessage,
                            OnPresenceDisconnectMessage,
                            OnPresenceError);
                    }
                    pubnub.Unsubscribe<string>(channel,
                        OnChatReceived,
                        OnConnectMessage,
                        OnDisconnectMessage,
                        OnUnsubscribeError);
                    if (oldChatQueues.ContainsKey(channel))
                    {
                        ChatQueue<ChatMsg> queue = oldChatQueues[channel];
                        queue.Clear();
                        oldChatQueues.Remove(channel);
                    }
                    if (newChatQueues.ContainsKey(channel))
                    {
                        ChatQueue<ChatMsg> queue = newChatQueues[channel];
                        queue.Clear();
                        newChatQueues.Remove(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes every channel of one chat type. Private is ignored. For the game type only
        /// gameChatChannel is used, and only while it is subscribed. For any other type, each
        /// tracked chat of that type is collected. If nothing was collected, chatChannels and the
        /// client are left untouched.
        /// </summary>
        public void UnsubscribeByChatType(string chatType)
        {
            if (string.Compare(chatType, ChatTypePrivate) != 0 && null != pubnub)
            {
                StringBuilder subs = new StringBuilder();
                StringBuilder presSubs = new StringBuilder();
                if (string.Compare(chatType, ChatTypeGame) == 0)
                {
                    if (gameChatChannelIsSubscribed)
                    {
                        subs.Append(gameChatChannel);
                    }
                }
                else
                {
                    for (int i = 0; i < chatChannels.Count; i++)
                    {
                        ChatChannel chat = chatChannels[i];
                        if (string.Compare(chat.chatType, chatType) == 0)
                        {
                            if (subs.Length > 0)
                            {
                                subs.Append("," + chat.channel);
                            }
                            else
                            {
                                subs.Append(chat.channel);
                            }
                            if (chat.presence)
                            {
                                if (presSubs.Length > 0)
                                {
                                    presSubs.Append("," + chat.channel);
                                }
                                else
                                {
                                    presSubs.Append(chat.channel);
                                }
                            }
                        }
                    }
                }
                if (subs.Length > 0)
                {
                    // The tracked entries are removed at once; gameChatChannelIsSubscribed stays
                    // true until OnDisconnectMessage reports the game channel gone.
                    chatChannels.RemoveAll(item => string.Compare(item.chatType, chatType) == 0);
                    if (presSubs.Length > 0)
                    {
                        pubnub.PresenceUnsubscribe<string>(presSubs.ToString(),
                            OnPresenceAction,
                            OnPresenceConnectMessage,
                            OnPresenceDisconnectMessage,
                            OnPresenceError);
                    }
                    pubnub.Unsubscribe<string>(subs.ToString(),
                        OnChatReceived,
                        OnConnectMessage,
                        OnDisconnectMessage,
                        OnUnsubscribeError);

                    // Queues of non-game channels are left to OnDisconnectMessage; the game
                    // channel's queues are discarded here straight away.
                    if (string.Compare(chatType, ChatTypeGame) == 0)
                    {
                        if (oldChatQueues.ContainsKey(gameChatChannel))
                        {
                            ChatQueue<ChatMsg> queue = oldChatQueues[gameChatChannel];
                            queue.Clear();
                            oldChatQueues.Remove(gameChatChannel);
                        }
                        if (newChatQueues.ContainsKey(gameChatChannel))
                        {
                            ChatQueue<ChatMsg> queue = newChatQueues[gameChatChannel];
                            queue.Clear();
                            newChatQueues.Remove(gameChatChannel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reconciles the tracked chats with the server's current list, matching by channel string.
        /// Tracked non-private chats missing from the list are unsubscribed. New non-game,
        /// non-private chats are queued for subscription with history. Each of these adds 1 to
        /// numActiveChannels, and 1 more with presence. For example, tracked [A, B] against current
        /// [B, C with presence] unsubscribes A, queues C, subscribes presence for C and adds 2 to
        /// the counter.
        /// </summary>
        public void ChatUpdate(List<ChatChannel> currentChatChannels)
        {
            if (null != pubnub)
            {

                StringBuilder subs = new StringBuilder();
                StringBuilder presSubs = new StringBuilder();
                StringBuilder presUnsubs = new StringBuilder();
                List<ChatChannel> newChatChannels = new List<ChatChannel>();

                // Remove the channels not in the new list
                for (int i = 0; i < chatChannels.Count; i++)
                {
                    ChatChannel existingChat = chatChannels[i];
                    if (string.Compare(existingChat.chatType, ChatTypePrivate) != 0 &&
                        currentChatChannels.Find(chatItem => string.Compare(chatItem.channel, existingChat.channel) == 0) == null)
                    {
                        if (subs.Length > 0)
                        {
                            subs.Append("," + existingChat.channel);
                        }
                        else
                        {
                            subs.Append(existingChat.channel);
                        }
                        if (existingChat.presence)
                        {
                            if (presUnsubs.Length > 0)
                            {
                                presUnsubs.Append("," + existingChat.channel);
                            }
                            else
                            {
                                presUnsubs.Append(existingChat.channel);
                            }
                        }
                    }
                }

                // if the channel is not in the existing list subscribe to it
                for (int i = 0; i < currentChatChannels.Count; i++)
                {
                    ChatChannel newChat = currentChatChannels[i];
                    // The game chat is only remembered here, not subscribed; SubscribeToGameChat
                    // queues it on demand.
                    if (string.Compare(newChat.chatType, ChatTypeGame) == 0)
                    {
                        gameChatChannel = newChat.channel;
                    }
                    else if (string.Compare(newChat.chatType, ChatTypePrivate) != 0 &&
                        chatChannels.Find(item => string.Compare(item.channel, newChat.channel) == 0) == null)
                    {
                        numActiveChannels++;
                        // Channel subscribes go through the queue, so they start one at a time,
                        // while the presence subscribe below is sent at once for all new channels.
                        pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpSubscribeWithHistory, newChat.channel));
                        if (newChat.presence)
                        {
                            numActiveChannels++;
                            if (presSubs.Length > 0)
                            {
                                presSubs.Append("," + newChat.channel);
                            }
                            else
                            {
                                presSubs.Append(newChat.channel);
                            }
                        }
                    }

                    //add to the new chat list
                    newChatChannels.Add(new ChatChannel(newChat.channel, newChat.chatType, newChat.presence));
                }
                chatChannels.Clear();
                chatChannels = newChatChannels;

                if (presUnsubs.Length > 0)
                {
                    pubnub.PresenceUnsubscribe<string>(presUnsubs.ToString(),
                        OnPresenceAction,
                        OnPresenceConnectMessage,
                        OnPresenceDisconnectMessage,
                        OnPresenceError);
                }
                if (subs.Length > 0)
                {
                    pubnub.Unsubscribe<string>(subs.ToString(),
                        OnChatReceived,
                        OnConnectMessage,
                        OnDisconnectMessage,
                        OnUnsubscribeError);
                }
                if (presSubs.Length > 0)
                {
                    pubnub.Presence<string>(presSubs.ToString(),
                        OnPresenceAction,
                        OnPresenceConnectMessage,
                        OnPresenceError);
                }
                // Starts the next queued operation; in the start-up sequence this is what follows
                // the OpRefreshChat step.
                RunNextOperation();
            }
        }
        public void RegisterForNotification()
        {

        }

        /// <summary>
        /// On failure it only logs and sets needRecovery, so a later CheckForRecovery call retries
        /// the whole sequence.
        /// </summary>
        public void NotificationAndChatSubscribe()
        {
            //
            // Get the notification detail from the server and subscribe
            //
            NotificationDetails((NetMsg.Response response) =>
            {
                DoNotificationSubscribe(response.rawRequest.text);
            },
            (NetMsg.Response response) =>
            {
                Debug.LogError("ERROR - Notification Details Failure");
                needRecovery = true;
            });
        }

        /// <summary>
        /// Start-up order: the player channel (with history) is queued first, then the game
        /// notification channel, then a chat refresh, and only the first of these is started here.
        /// The client is built with an empty publish key, so outgoing chat goes through the server
        /// calls in PublishChat.
        /// </summary>
        private void DoNotificationSubscribe(string responseStr)
        {
            var data = MiniJSON.Json.Deserialize(responseStr) as Dictionary<string, object>;

            subscribeKey = (string)data["subscribeKey"];
            // Returns before anything is queued or any client is built, so pubnub stays null and
            // the other methods log "no connection".
            if (subscribeKey == null)
            {
                Debug.LogError("Missing Subscription Key");
                return;
            }
            playerChannel = (string)data["playerChannel"];
            pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpSubscribeWithHistory, playerChannel));

            gameNotificationChannel = (string)data["gameNotificationChannel"];
            pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpSubscribe, gameNotificationChannel));
            pubnub = new PubNubMessaging.Core.Pubnub(
                string.Empty,
                subscribeKey,
                string.Empty,
                string.Empty,
                true);
            pubnub.SubscribeTimeout = SubscribeTimeout;
            pubnub.NonSubscribeTimeout = NonSubscribeTimeout;
            pubnub.NetworkCheckMaxRetries = MaxRetries;
            pubnub.NetworkCheckRetryInterval = RetryInterval;
            pubnub.EnableResumeOnReconnect = true;
            pubnub.AuthenticationKey = (string)data["authenticationKey"];
            // Combining the dbid with the device id gives each device its own UUID, which
            // OnPresenceAction compares to detect a second login for the same player.
            pubnub.SessionUUID = Account.Instance.dbid.ToString() + "." + SystemInfo.deviceUniqueIdentifier;
            pubnub.PubnubLogLevel = PubNubMessaging.Core.LoggingMethod.Level.Error;

            //
            // Add item to refresh the chat channels
            //
            pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpRefreshChat, string.Empty));

            // Register for state changes
            pubnub.Presence<string>(playerChannel,
                OnPresenceAction,
                OnPresenceConnectMessage,
                OnPresenceError);
            //
            // start the ball rolling
            //
            RunNextOperation();
        }

        /// <summary>
        /// Starts at most one operation and returns; an empty queue does nothing. Both subscribe
        /// kinds use OnNotificationReceived for messages and differ only in the connect callback
        /// (channel status or history), whose follow-up callbacks call this method again.
        /// OpRefreshChat and OpUnsubscribe do not advance the queue from any callback in this
        /// class.
        /// </summary>
        private void RunNextOperation()
        {
            if (pendingOps.Count > 0) 
            {
                PubNubOp op = pendingOps.Dequeue ();
                switch (op.operation) {
                case PubNubOp.PNO.OpSubscribe:
                    pubnub.Subscribe<string> (op.channel,
                        OnNotificationReceived,
                        OnConnectMessage,
                        OnSubscribeError);
                    break;
                case PubNubOp.PNO.OpSubscribeWithHistory:
                    pubnub.Subscribe<string> (op.channel,
                        OnNotificationReceived,
                        OnConnectWithHistory,
                        OnSubscribeError);
                    break;
                case PubNubOp.PNO.OpRefreshChat:
                    NotificationChatMessages.RefreshChatInfo ();
                    break;
                case PubNubOp.PNO.OpPrivateHistory:
                    LoadPrivateChannelHistory (op.channel);
                    break;
                case PubNubOp.PNO.OpUnsubscribe:
                    pubnub.Unsubscribe<string> (op.channel,
                        OnChatReceived,
                        OnConnectMessage,
                        OnDisconnectMessage,
                        OnUnsubscribeError);
                    break;
                }
            }
        }
        /// <summary>
        /// Uses exact string equality against ChatTypeGame.
        /// </summary>
        public bool IsGameChat(string type)
        {
            return type == ChatTypeGame;
        }
        /// <summary>
        /// Needs gameChatChannel from ChatUpdate and does nothing if it is already subscribed. The
        /// operation runs at once only when the queue was empty before this call (a count of 1
        /// after enqueueing); otherwise it waits its turn behind the operations already queued.
        /// </summary>
        public void SubscribeToGameChat()
        {
            if (gameChatChannel != null && !gameChatChannelIsSubscribed)
            {
                pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpSubscribeWithHistory, gameChatChannel));
                if (pendingOps.Count == 1)
                {
                    RunNextOperation();
                }
            }
        } 
        /// <summary>
        /// Same queueing rule as SubscribeToGameChat. The subscribed flag is cleared only when
        /// OnDisconnectMessage reports the channel gone.
        /// </summary>
        public void UnsubscribeFromGameChat()
        {
            if (gameChatChannel != null && gameChatChannelIsSubscribed)
            {
                pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpUnsubscribe, gameChatChannel));
                if (pendingOps.Count == 1)
                {
                    RunNextOperation();
                }
            }
        }

        /// <summary>
        /// Unity calls OnDisable when the component is disabled or destroyed, so either one starts
        /// the full teardown.
        /// </summary>
        public void OnDisable()
        {
            Reset();
        }

        /// <summary>
        /// Sets destroyingObject first so that the disconnect callbacks release the client once
        /// every channel is gone. Listeners are detached before UnsubscribeAll, so none of them
        /// receives the teardown events. Pending in-game notifications are dropped as well.
        /// </summary>
        public void Reset()
        {
            destroyingObject = true;

            RemoveAllNotificationReceivedListeners();
            RemoveAllChatReceivedListeners();
            RemoveAllPresenceListeners();
            RemoveAllErrorListeners();
            RemoveAllFriendStatusListeners();
            RemoveAllChannelStatusListeners();
            RemoveAllOnlineFriendsListeners();
            RemoveAllNotificationReadyListeners();
            RemoveAllInGameNotifications();
            RemoveAllChatCountChangedListeners();
            RemoveAllHistoryCompleteListeners();

            UnsubscribeAll();
        }

        /// <summary>
        /// Keys are appended as raw query parameters without escaping; for example, ["a", "b"]
        /// requests "thorium/chat_details?a&amp;b", and an empty list requests the bare path.
        /// </summary>
        public void ChatDetails(List<string> gameChatKeys, 
            NetMsg.CallbackDelegate success,
            NetMsg.CallbackDelegate error)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("thorium/chat_details");

            bool first = true;
            for (int i = 0; i < gameChatKeys.Count; i++)
            {
                string chatKey = gameChatKeys[i];
                if (first)
                {
                    sb.Append("?" + chatKey);
                    first = false;
                }
                else
                {
                    sb.Append("&" + chatKey);
                }
            }
            NetMsg.Send(sb.ToString(), false,
                success,
                error);
        }

        private void NotificationDetails(
            NetMsg.CallbackDelegate success,
            NetMsg.CallbackDelegate error)
        {
            NetMsg.Send("notification/subscriber_details", false,
                success,
                error);
        }

        /// <summary>
        /// Creates the channel's archive on first use and keeps it at the cap by dropping the
        /// oldest entry first; at 100 entries, adding one leaves 100.
        /// </summary>
        private void QueueOldChatMessage(string channel, ChatMsg msg)
        {
            if (false == oldChatQueues.ContainsKey(channel))
            {
                oldChatQueues.Add(channel, new ChatQueue<ChatMsg>());
            }
            ChatQueue<ChatMsg> queue = oldChatQueues[channel];
            if (queue.Count >= Notification.MaxOldChatMessages)
            {
                queue.Dequeue();
            }
            queue.Enqueue(msg);

        }
        /// <summary>
        /// Compares the message with the newest one known for the channel: the last unread message
        /// or, if there is none, the last archived one. Older or equal messages (by CompareTo) are
        /// dropped, which removes duplicates such as a live message also seen in the loaded
        /// history. A full unread queue pushes its oldest entry into the archive, so the count
        /// stays at 50.
        /// </summary>
        private void QueueNewChatMessage(string channel, ChatMsg msg)
        {
            if (false == newChatQueues.ContainsKey(channel))
            {
                newChatQueues.Add(channel, new ChatQueue<ChatMsg>());
            }
            ChatQueue<ChatMsg> queue = newChatQueues[channel];
            ChatMsg lastNew = null;
            if (queue.Count > 0)
            {
                lastNew = queue.Last;
            }
            else if (oldChatQueues.ContainsKey(channel))
            {
                ChatQueue<ChatMsg> oldQueue = oldChatQueues[channel];
                if (oldQueue.Count > 0)
                {
                    lastNew = oldQueue.Last;
                }
            }
            // With no earlier message for the channel, any message is accepted.
            if (lastNew != null)
            {
                if (msg.Older(lastNew))
                {
                    return;
                }
                if (msg.CompareTo(lastNew) == 0)
                {
                    return;
                }
            }

            if (queue.Count >= Notification.MaxNewChatMessages)
            {
                ChatMsg lastMsg = queue.Dequeue();
                QueueOldChatMessage(channel, lastMsg);
            }
            queue.Enqueue(msg);

            // Raised only when a message was actually added; the early returns above skip it.
            if (chatCountChangedDelegate != null)
            {
                chatCountChangedDelegate();
            }
        }
        /// <summary>
        /// Unknown channels count as zero.
        /// </summary>
        public int NewChatsCount(string channel)
        {
            int result = 0;
            if (newChatQueues.ContainsKey(channel))
            {
                ChatQueue<ChatMsg> queue = newChatQueues[channel];
                result = queue.Count;
            }
            return result;
        }
        /// <summary>
        /// Each queue is judged by its front message only: a queue whose first unread message has
        /// the game chat type is skipped entirely when excludeUniversal is true. For example, a
        /// queue of 3 private chats and one of 5 game chats give 3, or 8 with the flag false.
        /// </summary>
        public int NewChatsTotalCount(bool excludeUniversal=true)
        {
            int result = 0;
            foreach (var kv in newChatQueues)
            {
                int count = kv.Value.Count;
                if (count > 0)
                {
                    //
                    // we don't want to count 'Universal' chats towards the chat count
                    //
                    if (excludeUniversal)
                    {
                        ChatMsg peekMsg = kv.Value.Peek();
                        if (string.Compare(peekMsg.chatType, Notification.ChatTypeGame) != 0)
                        {
                            result += count;
                        }
                    }
                    else
                    {
                        result += count;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the unread messages oldest first and then moves all of them into the archive, so
        /// reading marks them read and a second call returns an empty array. Count listeners are
        /// notified even for an unknown or empty channel.
        /// </summary>
        public ChatMsg[] GetNewChats(string channel)
        {
            ChatMsg[] result;
            if (newChatQueues.ContainsKey(channel))
            {
                ChatQueue<ChatMsg> queue = newChatQueues[channel];
                result = new ChatMsg[queue.Count];
                if (queue.Count > 0)
                {
                    queue.CopyTo(result, 0);
                    //
                    // Now process them into the archive
                    //
                    if (false == oldChatQueues.ContainsKey(channel))
                    {
                        oldChatQueues.Add(channel, new ChatQueue<ChatMsg>());
                    }
                    ChatQueue<ChatMsg> oldQueue = oldChatQueues[channel];
                    // Moving into an archive at the cap drops its oldest entries one for one; an
                    // archive of 98 that receives 5 messages drops 3 and ends at 100.
                    while (queue.Count > 0)
                    {
                        if (oldQueue.Count >= Notification.MaxOldChatMessages)
                        {
                            oldQueue.Dequeue();
                        }
                        ChatMsg msg = queue.Dequeue();
                        oldQueue.Enqueue(msg);
                    }
                }
            }
            else
            {
                result = new ChatMsg[0];
            }
            if (chatCountChangedDelegate != null)
            {
                chatCountChangedDelegate();
            }
            return result;
        }
        /// <summary>
        /// Returns a copy of the archive, oldest first; an unknown channel gives an empty array.
        /// </summary>
        private ChatMsg[] GetOldChats(string channel)
        {
            ChatMsg[] result;
            if (oldChatQueues.ContainsKey(channel))
            {
                ChatQueue<ChatMsg> queue = oldChatQueues[channel];
                result = new ChatMsg[queue.Count];
                if (queue.Count > 0)
                {
                    queue.CopyTo(result, 0);
                }
            }
            else
            {
                result = new ChatMsg[0];
            }
            return result;
        }
        /// <summary>
        /// The GetNewChats call archives the unread messages first, so the result covers both sets
        /// but holds at most 100 messages, and count listeners are notified.
        /// </summary>
        public ChatMsg[] GetAllChats(string channel)
        {
            GetNewChats(channel);
            return GetOldChats(channel);
        }
        /// <summary>
        /// Appends copies made with ChatInfo's copy constructor; the caller's list is not cleared
        /// first.
        /// </summary>
        public void AppendPrivateChatList(List<ChatInfo> infoList)
        {
            foreach (var kv in privateChannels)
            {
                infoList.Add(new ChatInfo(kv.Value));
            }
        }
        /// <summary>
        /// Success is ignored and failure is only logged. Nothing is added to the local queues
        /// here; a sent message reaches them only if it comes back through a subscription, where
        /// OnChatReceived maps the sender's own private messages to the recipient.
        /// </summary>
        public void SendChat(string channel, string chatType, string message, int severity = 0)
        {
            PublishChat(channel, chatType, message, severity,
                (NetMsg.Response response) =>
                {
                },
                (NetMsg.Response response) =>
                {
                    Debug.LogError("ERROR - Unable to Send Chat");
                });
        }

        /// <summary>
        /// The server endpoint depends on the chat type: game chat sends the channel, private chat
        /// sends the channel as destinationDbid (it holds the recipient's dbid string), and any
        /// other type sends the channel plus chatType.
        /// </summary>
        private void PublishChat(string channel, string chatType, string message, int severity,
            NetMsg.CallbackDelegate success,
            NetMsg.CallbackDelegate error)
        {
            if (string.Compare(chatType, ChatTypeGame) == 0)
            {
                NetMsg.Send("notification/publish_game_chat", true,
                    success, error, "channel", channel, "message", message, "severity", severity.ToString());
            }
            else if (string.Compare(chatType, ChatTypePrivate) == 0)
            {
                NetMsg.Send("notification/publish_private_chat", true,
                    success, error, "destinationDbid", channel, "message", message, "severity", severity.ToString());

            }
            else
            {
                NetMsg.Send("notification/publish_chat", true,
                    success, error, "channel", channel, "message", message, "chatType", chatType, "severity", severity.ToString());
            }
        }

        /// <summary>
        /// Sent with no callbacks, so the result is not observed.
        /// </summary>
        public void PublishNotificationPing()
        {
            NetMsg.Send("notification/publish_notification_ping", true, null, null);
        }
        /// <summary>
        /// Returns the existing entry for this dbid, or creates one; for an existing entry
        /// recipientName is ignored and the stored name is kept.
        /// </summary>
        public ChatInfo InitiatePrivateChat(long recipientDbid, string recipientName)
        {
            ChatInfo result = null;

            string channel = recipientDbid.ToString();
            if (false == privateChannels.ContainsKey(channel))
            {
                result = new ChatInfo(recipientName, channel, Notification.ChatTypePrivate, false);
                privateChannels.Add(channel, result);
            }
            else
            {
                result = privateChannels[channel];
            }

            return result;
        }
        /// <summary>
        /// Removes only the list entry; that counterpart's unread and archived messages stay queued
        /// under the same key.
        /// </summary>
        public void RemovePrivateChat(long recipientDbid)
        {
            string channel = recipientDbid.ToString();
            if (privateChannels.ContainsKey(channel))
            {
                privateChannels.Remove(channel);
            }
        }
        public void RemovePrivateChat(string chatChannel)
        {
            if (privateChannels.ContainsKey(chatChannel))
            {
                privateChannels.Remove(chatChannel);
            }
        }

        /// <summary>
        /// Parses the second element of the WhereNow array as the friend's dbid; if that fails, the
        /// error is logged and listeners still receive dbid 0. The friend counts as online and
        /// playing only if their channel list contains this client's game notification channel.
        /// </summary>
        public void OnFriendStatus(string result)
        {
            List<object> whereNow = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (whereNow.Count >= 2 && friendStatusDelegate != null)
            {
                long dbid = 0;
                try
                {
                    dbid = Convert.ToInt64((string)whereNow[1]);
                    
                }
                catch (Exception e)
                {
                    Debug.LogError("ERROR - OnFriendStatus: "+e.Message);
                }
                Dictionary<string, object> whereDict = (Dictionary<string, object>)whereNow[0];
                FriendStatus status = new FriendStatus(whereDict);
                bool online = false;
                bool playing = false;
                if (status.channelList.Contains(gameNotificationChannel))
                {
                    online = true;
                    playing = true;
                }
                friendStatusDelegate(this, dbid, online, playing);
            }
        }
        public void OnFriendStatusError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            Debug.LogError("ERROR - FriendStatus: " + sb.ToString());
        }
        /// <summary>
        /// Looks the friend up by their dbid string; without a client it only logs.
        /// </summary>
        public void FriendStatus(long friendDbid)
        {
            if (pubnub == null)
            {
                Debug.LogError("ERROR - FriendStatus: no connection");
                return;
            }
            pubnub.WhereNow<string>(friendDbid.ToString(),
                OnFriendStatus,
                OnFriendStatusError);
        }

        /// <summary>
        /// Always advances the operation queue, with or without a listener, because this is the
        /// follow-up to a plain subscribe's connect.
        /// </summary>
        public void OnChannelStatus(string result)
        {
            List<object> whereNow = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (whereNow.Count >= 2 && channelStatusDelegate != null)
            {
                Dictionary<string, object> whereDict = (Dictionary<string, object>)whereNow[0];
                ChannelStatus status = new ChannelStatus(whereDict);
                channelStatusDelegate(this, (string)whereNow[1], status);
            }
            RunNextOperation();
        }
        public void OnChannelStatusError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            Debug.LogError("ERROR - ChannelStatus: " + sb.ToString());
            RunNextOperation();
        }
        /// <summary>
        /// Without a client it logs and returns before advancing the queue.
        /// </summary>
        public void ChannelStatus(string channel)
        {
            if (pubnub == null)
            {
                Debug.LogError("ERROR - ChannelStatus: no connection");
                return;
            }
            pubnub.HereNow<string>(channel,
                true,
                true,
                OnChannelStatus,
                OnChannelStatusError);
        }

        /// <summary>
        /// The history array holds the messages first and the channel last. Non-private messages go
        /// straight into the archive, so loaded history never counts as unread. A private message
        /// seen for the first time registers the counterpart and queues that pair's history
        /// channel, named larger dbid first: own 100 with other 250 gives "playerHist.250.100", own
        /// 300 with other 250 gives "playerHist.300.250". The private messages themselves are left
        /// to OnPrivateHistory.
        /// </summary>
        public void OnHistory(string result)
        {
            List<object> historyStr = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (historyStr.Count >= 1)
            {
                string historyChannel = (string)historyStr[historyStr.Count - 1];
                List<object> historyArray = (List<object>)historyStr[0];
                ChannelHistory history = new ChannelHistory(historyArray);
                for (int i = 0; i < history.chatList.Count; i++)
                {
                    ChatMsg chatMsg = history.chatList[i];
                    string channel = historyChannel;

                    if (string.Compare(chatMsg.chatType, ChatTypePrivate) == 0)
                    {
                        if (chatMsg.sourceDbid == Account.Instance.dbid)
                        {
                            channel = chatMsg.destinationDbid.ToString();
                        }
                        else
                        {
                            channel = chatMsg.sourceDbid.ToString();
                        }
                        if (false == privateChannels.ContainsKey(channel))
                        {
                            privateChannels.Add(channel, new ChatInfo(chatMsg.DisplayName(), channel, chatMsg.chatType, false));
                            string privChannel;
                            // The counterpart key is a dbid string, so it is converted back to
                            // compare with the own dbid for the ordering.
                            long otherDbid = Convert.ToInt64(channel);
                            if (otherDbid > Account.Instance.dbid)
                            {
                                privChannel = string.Format("playerHist.{0}.{1}", otherDbid, Account.Instance.dbid);
                            }
                            else
                            {
                                privChannel = string.Format("playerHist.{0}.{1}", Account.Instance.dbid, otherDbid);
                            }
                            pendingOps.Enqueue(new PubNubOp(PubNubOp.PNO.OpPrivateHistory, privChannel));
                        }
                    }
                    else
                    {
                        QueueOldChatMessage(channel, chatMsg);
                    }
                }
                // Listeners get the PubNub channel name here, not the re-keyed private channel.
                if (null != historyCompleteDelegate)
                {
                    historyCompleteDelegate(historyChannel);
                }
            }
            else
            {
                if (null != historyCompleteDelegate)
                {
                    historyCompleteDelegate(null);
                }
            }
            RunNextOperation();
        }
        /// <summary>
        /// Maps a "playerHist.A.B" channel back to the counterpart key: if A is the own dbid the
        /// key is B, otherwise A. For example, own 100 and "playerHist.250.100" give "250". A
        /// channel without exactly three parts, or with a non-numeric A, is logged and the method
        /// returns without raising history-complete or running the next operation.
        /// </summary>
        public void OnPrivateHistory(string result)
        {
            List<object> historyStr = pubnub.JsonPluggableLibrary.DeserializeToListOfObject(result);
            if (historyStr.Count >= 1)
            {
                string privateChannel = (string)historyStr[historyStr.Count - 1];
                char[] delims = { '.' };
                string[] parts = privateChannel.Split(delims);
                if (3 == parts.Length)
                {
                    try
                    {
                        long firstDbid = Convert.ToInt64(parts[1]);
                        if (firstDbid == Account.Instance.dbid)
                        {
                            privateChannel = parts[2];
                        }
                        else
                        {
                            privateChannel = parts[1];
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("OnPrivateHistory: ERROR parsing channel: "+privateChannel+", "+e.Message);
                        return;
                    }
                }
                else
                {
                    Debug.LogError("OnPrivateHistory: ERROR parsing channel: " + privateChannel);
                    return;
                }
                List<object> historyArray = (List<object>)historyStr[0];
                ChannelHistory history = new ChannelHistory(historyArray);
                for (int i = 0; i < history.chatList.Count; i++)
                {
                    ChatMsg chatMsg = history.chatList[i];
                    // Private history goes into the archive only, so it does not raise unread
                    // counts.
                    QueueOldChatMessage(privateChannel, chatMsg);
                }
                if (null != historyCompleteDelegate)
                {
                    historyCompleteDelegate(privateChannel);
                }
            }
            else
            {
                if (null != historyCompleteDelegate)
                {
                    historyCompleteDelegate(null);
                }
            }
            RunNextOperation();
        }
        /// <summary>
        /// Listeners get null, and the queue still advances so that one failed load does not hold
        /// up later operations.
        /// </summary>
        public void OnHistoryError(PubNubMessaging.Core.PubnubClientError pubnubError)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("ECode: {0}) Desc: {1}, Channel: {2}, Time: {3}",
                pubnubError.StatusCode, pubnubError.Description, pubnubError.Channel,
                pubnubError.ErrorDateTimeGMT));

            Debug.LogError("ERROR - History: " + sb.ToString());
            if (null != historyCompleteDelegate)
            {
                historyCompleteDelegate(null);
            }
            RunNextOperation();
        }

        /// <summary>
        /// Requests the last 10 messages of the channel; OnHistory or OnHistoryError handles the
        /// result and advances the queue. Without a client it logs and returns before advancing.
        /// </summary>
        public void LoadChannelHistory(string channel)
        {
            if (pubnub == null)
            {
                Debug.LogError("ERROR - LoadChannelHistory: no connection");
                return;
            }
            int count = 10;

            pubnub.DetailedHistory<string>(channel,
                count,
                true,
                OnHistory,
                OnHistoryError);
        }

        /// <summary>
        /// Same as LoadChannelHistory but routed to OnPrivateHistory, which maps the pair channel
        /// back to a counterpart key.
        /// </summary>
        public void LoadPrivateChannelHistory(string channel)
        {
            if (pubnub == null)
            {
                Debug.LogError("ERROR - LoadPrivateChannelHistory: no connection");
                return;
            }
            int count = 10;

            pubnub.DetailedHistory<string>(channel,
                count,
                true,
                OnPrivateHistory,
                OnHistoryError);
        }

        /// <summary>
        /// Sends the heartbeat interval, "30", as a parameter with the request. MiniJSON parses
        /// JSON integers as long, which the cast on each list element relies on. A response without
        /// onlineFriendsList is logged and no listener is called.
        /// </summary>
        public void OnlineFriends()
        {
            NetMsg.Send("friend/online_friends", false,
                (NetMsg.Response response) =>
                {
                    var data = MiniJSON.Json.Deserialize(response.rawRequest.text) as Dictionary<string, object>;
                    object result;
                    if (data.TryGetValue("onlineFriendsList", out result))
                    {
                        List<object> tempList = (List<object>)result;
                        List<long> dbidList = new List<long>();
                        for (int i = 0; i < tempList.Count; i++)
                        {
                            dbidList.Add((long)(tempList[i]));
                        }
                        if (onlineFriendsDelegate != null)
                        {
                            onlineFriendsDelegate(this, dbidList);
                        }
                    }
                    else
                    {
                        Debug.LogError("ERROR - OnlineFriends: Incorrect response");
                    }
                }, 
                (NetMsg.Response response) =>
                {
                    Debug.LogError("ERROR - OnlineFriends: Failed to get status");
                },"interval",HeartbeatInterval.ToString());
        }

        /// <summary>
        /// The heartbeat is Unix time in seconds. A player is online if the last beat is strictly
        /// newer than one interval ago: at now = 1,000,000 the threshold is 999,970, so 999,980 is
        /// online and 999,970 is not.
        /// </summary>
        public static bool IsPlayerOnline(long heartbeat)
        {
            System.DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long now = (long)(System.DateTime.UtcNow - origin).TotalSeconds;
            now -= HeartbeatInterval;
            if (heartbeat > now)
            {
                return true;
            }
            return false;
        }

        //
        // Local Notifications
        //
        public static bool IsTimeInRestrictedWindow(TimeSpan timeFromNow)
        {
            // The restricted window is any local target hour before 10 or after 22, so 09:59 and
            // 23:00 are restricted while 10:00 and 22:59 are not.
            bool result = false;
            DateTime now = DateTime.Now;
            DateTime temp = now.Add(timeFromNow);
            if (temp.Hour < 10)
            {
                result = true;
            }
            else if (temp.Hour > 22)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Computes the local fire time. With restrictTime, a time in the early hours moves to
        /// 10:00 on that day, and one in hour 23 moves to 10:00 the next day. For example, at 21:00
        /// a 3-hour delay lands at 00:00 and becomes 10:00 that morning, and a 2.5-hour delay lands
        /// at 23:30 and becomes 10:00 the following day.
        /// </summary>
        private static DateTime CalculateNotificationFireDateTime(TimeSpan timeFromNow, bool restrictTime)
        {
            DateTime now = DateTime.Now;
            DateTime result = now.Add(timeFromNow);
            if (restrictTime)
            {
                if (result.Hour < 10)
                {
                    result = new DateTime(result.Year, result.Month, result.Day, 10, 0, 0);
                }
                else if (result.Hour > 22)
                {
                    result = result.AddDays(1);
                    result = new DateTime(result.Year, result.Month, result.Day, 10, 0, 0);
                }
            }
            return result;
        }
        /// <summary>
        /// The delay is passed in whole seconds, truncating any fraction. extraData is a
        /// '|'-separated key/value list starting with sttKey, which
        /// parseEtceteraNotification(string) splits back into pairs when the notification arrives,
        /// so keys and values must not contain '|'. The request code is the key's hash, which lets
        /// RemoveScheduledLocalNotification cancel by key. An analytics event records the
        /// scheduling with trackingId.
        /// </summary>
        public static void ScheduleLocalNotification(string key, int trackingId, string actionBtnText, string message, TimeSpan timeFromNow, bool restrictTime = false,
            Dictionary<string, object> customData = null)
        {
            DateTime fireDate = CalculateNotificationFireDateTime(timeFromNow, restrictTime);
            // Measured from a fresh DateTime.Now, so a restricted fire time turns into the full
            // wait until 10:00.
            TimeSpan waitSeconds = fireDate - DateTime.Now;

            string extraData = "sttKey|" + key;
            if (null != customData)
            {
                foreach (var kv in customData)
                {
                    extraData += "|" + kv.Key + "|" + kv.Value.ToString();
                }
            }
            
            Prime31.AndroidNotificationConfiguration eNotification = new Prime31.AndroidNotificationConfiguration((long)waitSeconds.TotalSeconds, actionBtnText, message, message);
            {
                eNotification.extraData = extraData;
                eNotification.smallIcon = "notification_icon";
                eNotification.requestCode = key.GetHashCode();
            };
            Prime31.EtceteraAndroid.scheduleNotification(eNotification);

            //
            // Analytic
            //
            new CustomEvent(Notification.instance, key)
                .Category("note:schedule")
                .Subcategory("local")
                .Value(trackingId)
                .Send();
        }

        /// <summary>
        /// Uses the same key hash as the requestCode set in ScheduleLocalNotification.
        /// </summary>
        public static void RemoveScheduledLocalNotification(string key)
        {
            Prime31.EtceteraAndroid.cancelNotification(key.GetHashCode());
        }

        /// <summary>
        /// Asks the plugin to check for notifications, then returns everything parsed so far and
        /// empties the static list, so each notification is handed out once.
        /// </summary>
        public static List<DENotification> CurrentNotifications()
        {

            Prime31.EtceteraAndroid.checkForNotifications();
            List<DENotification> result = new List<DENotification>(receivedNotifications);
            receivedNotifications.Clear();

            return result;
        }

        /// <summary>
        /// Payloads with an "aps" entry take their id (sttKey or gameKey) and tracking id from the
        /// top level, and all other keys are ignored. Otherwise alertAction and a userInfo object
        /// are read, and keys other than the id and tracking keys are copied into userInfo. Without
        /// userInfo no notification is recorded and null is returned. Defaults are an empty id and
        /// a trackingId of "none".
        /// </summary>
        private static DENotification parseEtceteraNotification(DeviceNotificationType type, IDictionary notification)
        {
            DENotification result = null;

            Dictionary<string, object> userInfo = new Dictionary<string, object>();
            string alertAction = string.Empty;
            string id = string.Empty;
            string trackingId = "none";

            if (notification.Contains("aps"))
            {
                // remote info is behind the "aps" key; read the id and tracking keys from the top level

                IDictionaryEnumerator ie = notification.GetEnumerator();
                while (ie.MoveNext())
                {
                    var element = ie.Key.ToString();
                    if (element == "sttKey" || element == "gameKey")
                    {
                        id = ie.Value.ToString();
                    }
                    else if (element == "DBTrackingID")
                    {
                        trackingId = ie.Value.ToString();
                    }
                }

                result = new DENotification(id, type, alertAction, trackingId, userInfo);
                receivedNotifications.Add(result);
            }
            else
            {
                if (notification.Contains("alertAction"))
                {
                    alertAction = (string)notification["alertAction"];
                }

                if (notification.Contains("userInfo"))
                {
                    Prime31.JsonObject userInfoDic = (Prime31.JsonObject)notification["userInfo"];

                    foreach (var kv in userInfoDic)
                    {
                        string key = kv.Key;
                        if (key == "sttKey" || key == "gameKey")
                        {
                            id = kv.Value.ToString();
                        }
                        else if (key == "DBTrackingID")
                        {
                            trackingId = kv.Value.ToString();
                        }
                        else
                        {
                            userInfo.Add(key, kv.Value);
                        }
                    }

                    result = new DENotification(id, type, alertAction, trackingId, userInfo);
                    receivedNotifications.Add(result);
                }
            }
            return result;
        }
        /// <summary>
        /// Parses the '|' list written by ScheduleLocalNotification: "sttKey|abc|DBTrackingID|7"
        /// gives id "abc" and tracking "7". An odd number of parts, including an empty string (one
        /// part), returns null and records nothing. gameKey is not special here and goes into
        /// userInfo; a repeated key keeps its last value.
        /// </summary>
        private static DENotification parseEtceteraNotification(DeviceNotificationType type, string notification)
        {
            Dictionary<string, object> userInfo = new Dictionary<string, object>();
            string alertAction = string.Empty;
            string id = string.Empty;
            string trackingId = "none";

            string[] pairs = notification.Split(new char[] { '|' });
            if (pairs.Length % 2 != 0)
            {
                //
                // Bad notification - should have even number of pairs
                //
                return null;
            }
            // With an even part count, stepping by two up to Length-1 visits each key/value pair
            // exactly once.
            for (int i = 0; i < pairs.Length - 1; i += 2)
            {
                string key = pairs[i];
                string val = pairs[i + 1];
                if (key == "sttKey")
                {
                    id = val.ToString();
                }
                else if (key == "DBTrackingID")
                {
                    trackingId = val.ToString();
                }
                else if (key == "alertAction")
                {
                    alertAction = val.ToString();
                }
                else
                {
                    userInfo[key] = val;
                }
            }
            DENotification result = new DENotification(id, type, alertAction, trackingId, userInfo);
            receivedNotifications.Add(result);
            return result;
        }

        /// <summary>
        /// Launch-time variants also record a "note:launchbg" analytics event; the plain received
        /// handlers only store the notification.
        /// </summary>
        private static void localNotificationWasReceivedAtLaunchEvent(IDictionary notification)
        {
            DENotification etceteraNotification = parseEtceteraNotification(DeviceNotificationType.Local, notification);
            if (null != etceteraNotification)
            {
                recordNotificationAnalytics("note:launchbg", etceteraNotification);
            }
        }
        private static void localNotificationWasReceivedEvent(IDictionary notification)
        {
            parseEtceteraNotification(DeviceNotificationType.Local, notification);
        }
       private static void localNotificationWasReceivedEventAndroid(string notification)
        {
            parseEtceteraNotification(DeviceNotificationType.Local, notification);
        }
        //
        // In Game Notifications
        //
        public void ScheduleInGameNotification(string key, string message, DateTime timeToNotify, InGameNotificationCB callback)
        {
            // Scheduling with an existing key replaces the earlier notification; removing it first
            // keeps Dictionary.Add from throwing on a duplicate key.
            if (inGameNotifications.ContainsKey(key))
            {
                CancelInGameNotification(key);
            }
            InGameNotification inGame = new InGameNotification(key, message, timeToNotify, callback);
            inGameNotifications.Add(key, inGame);
        }
        /// <summary>
        /// Same replace-by-key rule; the endpoint is computed from the current local time in the
        /// InGameNotification constructor.
        /// </summary>
        public void ScheduleInGameNotification(string key, string message, TimeSpan timeFromNow, InGameNotificationCB callback)
        {
            if (inGameNotifications.ContainsKey(key))
            {
                CancelInGameNotification(key);
            }
            InGameNotification inGame = new InGameNotification(key, message, timeFromNow, callback);
            inGameNotifications.Add(key, inGame);
        }
        /// <summary>
        /// An unknown key does nothing.
        /// </summary>
        public void CancelInGameNotification(string key)
        {
            InGameNotification note = null;
            inGameNotifications.TryGetValue(key, out note);
            if (null != note)
            {
                inGameNotifications.Remove(key);
            }
        }
        public void RemoveAllInGameNotifications()
        {
            inGameNotifications.Clear();
        }

        /// <summary>
        /// Checks run at most once per second, so a callback fires up to about a second after its
        /// endpoint: with an endpoint of 12:00:00.5 and checks at 12:00:00.2 and 12:00:01.2, it
        /// fires on the second check. Keys are copied first so that entries can be removed during
        /// the walk, and each entry is removed before its callback runs, so a callback may
        /// reschedule the same key. An exception in one callback is logged and the rest still run.
        /// </summary>
        public void Update()
        {
            TimeSpan wait = DateTime.Now - timeOfLastUpdate;
            if (wait.TotalSeconds >= 1.0)
            {
                timeOfLastUpdate = DateTime.Now;
                if (inGameNotifications.Count > 0)
                {
                    //
                    // Walk the notification list if needed
                    //
                    string[] keyList = new string[inGameNotifications.Count];
                    try
                    {
                        inGameNotifications.Keys.CopyTo(keyList, 0);
                        for (int i = 0; i < keyList.Length; i++)
                        {
                            InGameNotification note;
                            if (inGameNotifications.TryGetValue(keyList[i], out note))
                            {
                                try
                                {
                                    // Compared against the time just recorded for this pass, in
                                    // local time like the endpoints.
                                    if (DateTime.Compare(note.GetEndpoint(), timeOfLastUpdate) <= 0)
                                    {
                                        inGameNotifications.Remove(keyList[i]);
                                        note.Notify();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError(string.Format("Exception processing In Game Notification {0}: {1}", 
                                        keyList[i], 
                                        e.ToString()));
                                }
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }

        //
        // Notification Analytics
        //
        private static void recordNotificationAnalytics(string notification_event, DENotification notification)
        {
            // Maps the notification type to the analytics subcategory, with "unknown" for any
            // other type.
            string subcategory;
            switch (notification.type)
            {
                case DeviceNotificationType.Local:
                    subcategory = "local";
                    break;
                case DeviceNotificationType.Remote:
                    subcategory = "remote";
                    break;
                default:
                    subcategory = "unknown";
                    break;
            }
            new CustomEvent(Notification.instance, notification.id)
                .Category(notification_event)
                .Subcategory(subcategory)
                .Value(notification.trackingId)
                .Send();
        }
        private static void remoteNotificationWasReceivedAtLaunchEvent(IDictionary notification)
        {
            DENotification etceteraNotification = parseEtceteraNotification(DeviceNotificationType.Remote, notification);
            if (null != etceteraNotification)
            {
                recordNotificationAnalytics("note:launchbg", etceteraNotification);
            }
        }
        private static void remoteNotificationWasReceivedEvent(IDictionary notification)
        {
            parseEtceteraNotification(DeviceNotificationType.Remote, notification);
        }
        /// <summary>
        /// Unsubscribes from every channel before the base class handles the quit.
        /// </summary>
        public override void OnApplicationQuit()
        {
            UnsubscribeAll();
            base.OnApplicationQuit();
        }

        /// <summary>
        /// Static so that the static plugin handlers can fill it without an instance; only
        /// CurrentNotifications empties it.
        /// </summary>
        private static List<DENotification> receivedNotifications = new List<DENotification>();

        private const int MaxLocalNotifications = 25;

        /// <summary>
        /// Set by a failed details request or a critical subscribe error with status code 123 or
        /// 124; read and cleared only by CheckForRecovery.
        /// </summary>
        private bool needRecovery = false;
        private string subscribeKey;

        /// <summary>
        /// Channel names from the server's subscriber details. The disconnect callbacks null them
        /// so that the teardown check can tell when nothing is left.
        /// </summary>
        private string gameNotificationChannel;
        /// <summary>
        /// Set by ChatUpdate from the game-type entry; gameChatChannelIsSubscribed follows the
        /// server's connect and disconnect reports and not the requests.
        /// </summary>
        private string gameChatChannel;
        private bool gameChatChannelIsSubscribed = false;
        private string playerChannel;
        /// <summary>
        /// The server's chat list, including game and private entries; only non-game, non-private
        /// entries are subscribed as channels from this list.
        /// </summary>
        private List<ChatChannel> chatChannels = new List<ChatChannel>();

        /// <summary>
        /// Archive (at most 100 per channel) and unread (at most 50 per channel) queues, keyed by
        /// channel name or, for private chat, by the counterpart's dbid string.
        /// </summary>
        private Dictionary<string, ChatQueue<ChatMsg>> oldChatQueues = new Dictionary<string, ChatQueue<ChatMsg>>();
        private Dictionary<string, ChatQueue<ChatMsg>> newChatQueues = new Dictionary<string, ChatQueue<ChatMsg>>();
        /// <summary>
        /// Counterparts of private chats, keyed by dbid string; filled by incoming chats, history
        /// and InitiatePrivateChat.
        /// </summary>
        private Dictionary<string, ChatInfo> privateChannels = new Dictionary<string, ChatInfo>();

        /// <summary>
        /// Null until the server details arrive, after a recovery reset and after teardown; most
        /// callers check it before use.
        /// </summary>
        private PubNubMessaging.Core.Pubnub pubnub;

        /// <summary>
        /// Set by Reset; it lets the disconnect callbacks release the client once every channel is
        /// gone.
        /// </summary>
        private bool destroyingObject = false;

        /// <summary>
        /// FIFO of subscribe, history, refresh and unsubscribe steps; RunNextOperation starts one
        /// per call.
        /// </summary>
        private Queue<PubNubOp> pendingOps = new Queue<PubNubOp>();
        /// <summary>
        /// Counts chat and presence subscriptions from ChatUpdate and is decremented by both
        /// disconnect callbacks, never below zero; the client is released only at zero.
        /// </summary>
        private long numActiveChannels = 0;

        private Heartbeat heartbeat;
        /// <summary>
        /// Runs one coroutine for all subscribers: it starts with the first subscriber and stops
        /// when the last one unsubscribes, so with no subscribers nothing ticks.
        /// </summary>
        public event System.Action EverySecond
        {
            add
            {
                // The coroutine check keeps a second coroutine from starting if one is still
                // running.
                if (_everySecond == null && _fireEverySecondCoroutine == null)
                {
                    _fireEverySecondCoroutine = StartCoroutine(FireEverySecond());
                }
                _everySecond += value;
            }

            remove
            {
                _everySecond -= value;
                if (_everySecond == null && _fireEverySecondCoroutine != null)
                {
                    StopCoroutine(_fireEverySecondCoroutine);
                    _fireEverySecondCoroutine = null;
                }
            }
        }

        private event System.Action _everySecond;
        private Coroutine _fireEverySecondCoroutine;

        /// <summary>
        /// Waits about a second between calls; subscribers added or removed meanwhile take effect
        /// on the next tick.
        /// </summary>
        private IEnumerator FireEverySecond()
        {
            while (true)
            {
                yield return Yielders.Seconds(1.0f);
                if (_everySecond != null)
                {
                    _everySecond();
                }
            }
        }

        //
        // Event Delegates
        //
        private List<NotificationReceivedDelegate> notificationReceivedListeners = new List<NotificationReceivedDelegate>();
        /// <summary>
        /// Each delegate field below is the multicast form of the list before it. Both change only
        /// together through the Add, Remove and RemoveAll methods, and the delegate is null when it
        /// has no listeners, which is why every call site checks it first.
        /// </summary>
        private NotificationReceivedDelegate notificationReceivedDelegate;

        private List<ChatReceivedDelegate> chatReceivedListeners = new List<ChatReceivedDelegate>();
        private ChatReceivedDelegate chatReceivedDelegate;

        private List<PresenceDelegate> presenceListeners = new List<PresenceDelegate>();
        private PresenceDelegate presenceDelegate;

        private List<ErrorDelegate> errorListeners = new List<ErrorDelegate>();
        private ErrorDelegate errorDelegate;

        private List<FriendStatusDelegate> friendStatusListeners = new List<FriendStatusDelegate>();
        private FriendStatusDelegate friendStatusDelegate;

        private List<ChannelStatusDelegate> channelStatusListeners = new List<ChannelStatusDelegate>();
        private ChannelStatusDelegate channelStatusDelegate;

        private List<OnlineFriendsDelegate> onlineFriendsListeners = new List<OnlineFriendsDelegate>();
        private OnlineFriendsDelegate onlineFriendsDelegate;

        private List<NotificationReady> notificationReadyListeners = new List<NotificationReady>();
        private NotificationReady notificationReadyDelegate;

        private List<ChatCountChanged> chatCountChangedListeners = new List<ChatCountChanged>();
        private ChatCountChanged chatCountChangedDelegate;

        private List<HistoryComplete> historyCompleteListeners = new List<HistoryComplete>();
        private HistoryComplete historyCompleteDelegate;

        /// <summary>
        /// Pending in-game notifications by key; at most one per key because scheduling replaces an
        /// earlier entry.
        /// </summary>
        private Dictionary<string, InGameNotification> inGameNotifications = new Dictionary<string, InGameNotification>();
        /// <summary>
        /// Starts at construction time, so the first Update check happens about a second later.
        /// </summary>
        private DateTime timeOfLastUpdate = DateTime.Now;
    }
}
