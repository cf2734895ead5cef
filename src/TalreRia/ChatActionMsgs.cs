/*
 * Models chat traffic from PubNub and the game server, each parsed from MiniJSON dictionaries
 * whose integers arrive as long. ChannelHistory turns a history array into ChatMsg objects,
 * ChannelStatus and FriendStatus read presence query replies, and PresenceInfo maps a presence
 * event's action string onto numeric codes. NotificationMsg and ChatMsg read optional fields, with
 * defaults when keys are missing, and ChatMsg adds a display name, time text and a newest-first
 * ordering. ChatChannel and PubNubOp are plain records for channel subscriptions and queued
 * operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace TalreRia {
    // Helpers when History is received
    public class ChannelHistory {
        public List<ChatMsg> chatList;
        /// <summary>
        /// Each array element must be a dictionary, since the cast throws otherwise; its message
        /// field holds URL-escaped JSON.
        /// </summary>
        public ChannelHistory(List<object> historyJsonArray) {
            chatList = new List<ChatMsg>();
            for (int i = 0; i < historyJsonArray.Count; ++i) {
                Dictionary<string, object> wrap = (Dictionary<string, object>)historyJsonArray[i];
                
                object value;
                if (wrap.TryGetValue("message", out value)) {
                    string escaped = (string)value;
                    string unescaped = WWW.UnEscapeURL(escaped);
                    Dictionary<string, object> dict = (Json.Deserialize(unescaped) as Dictionary<string, object>);
                    if (dict == null) {
                        Debug.LogError("ChannelHistory: ERROR deserializing json");
                        // A payload that fails to parse is skipped, and the remaining entries
                        // are still read.
                        continue;
                    }
                    
                    // value is reused: an entry is kept only when its payload has chatType and its
                    // wrapper has timetoken, and the timetoken becomes the ChatMsg's timeReceived.
                    if (dict.TryGetValue("chatType", out value)) {
                        if(wrap.TryGetValue("timetoken", out value)) {
                            long timestamp = (long)value;
                            chatList.Add(new ChatMsg(timestamp, dict));
                        }
                    }
                }
            }
        }
    }
    
    //#################################
    //## PubNub Structures  ##
    //#################################   
    // Helpers when Presence is received
    public class ChannelStatus {
        public bool okay;
        public Dictionary<string, string> uuidDict; // uuid, userState
        public long occupancy;
        
        public ChannelStatus(Dictionary<string, object> presenceJson) {
            this.okay = false;
            
            object value;
            
            if (presenceJson.TryGetValue("status", out value)) {
                // okay is true only for an integer status of exactly 200; a missing status leaves
                // it false.
                if((long)value == 200) // Did the request return 200 (OK) 
                    this.okay = true;
            }
            
            this.uuidDict = new Dictionary<string, string>();
            if (presenceJson.TryGetValue("uuids", out value)) {
                // Each uuids entry must be a dictionary; entries without a uuid are skipped, and a
                // missing state is stored as an empty string.
                List<object> uuids = (List<object>)value;
                for (int i = 0; i < uuids.Count; ++i) {
                    object uuidItem = uuids[i];
                    Dictionary<string, object> data = (Dictionary<string, object>)uuidItem;
                    if (data.TryGetValue("uuid", out value)) {
                        string uuid = (string)value;
                        
                        if (data.TryGetValue("state", out value)) {
                            string state = (string)value;
                            // Dictionary.Add throws if the same uuid appears twice.
                            this.uuidDict.Add(uuid, state);
                        } else {
                            this.uuidDict.Add(uuid, string.Empty);
                        }                       
                    }
                }
            }

            if (presenceJson.TryGetValue("occupancy", out value)) {
                this.occupancy = (long)value;
            } else {
                // Missing occupancy reads as 0.
                this.occupancy = 0;
            }
        }
    }
    
    public class FriendStatus {
        public bool okay;
        public List<string> channelList;
        
        public FriendStatus(Dictionary<string, object> presenceJson) {
            this.okay = false;
            
            object value;
            
            if (presenceJson.TryGetValue("status", out value)) {
                if((long)value == 200) // Did the request return 200 (OK) 
                    this.okay = true;
            }
            // Always a list, empty when payload or channels is absent, so callers can iterate
            // without a null check.
            this.channelList = new List<string>();

            if (presenceJson.TryGetValue("payload", out value)) {
                Dictionary<string, object> payload = (Dictionary<string, object>)value;
                if (payload.TryGetValue("channels", out value)) {
                    List<object> tempList = (List<object>)value;
                    for(int i=0; i<tempList.Count; i++) {
                        channelList.Add((string)tempList[i]);
                    }
                }
            }
        }
    }

    // Helper for incoming presence changes
    // Useful when like unsubscribe and resubscribe you need to get the CCU ChatPresence
    public class PresenceInfo
    {
        /// <summary>
        /// Codes for action; ACTION_UNKNOWN is also the int default when no action key is present.
        /// </summary>
        public const int ACTION_UNKNOWN = 0;
        public const int ACTION_ONLINE = 1;
        public const int ACTION_OFFLINE = 2;
        public const int ACTION_TIMEOUT = 3;
        public const int ACTION_STATE_CHANGE = 4;
        public const int ACTION_CHANNEL = 5;
        
        public string actionStr;
        public int action;
        public long timestamp;
        public string uuid;
        public long occupancy;
        public object data;   
        
        public PresenceInfo(Dictionary<string, object> presenceJson) {
            object value;
            
            if (presenceJson.TryGetValue("action", out value)) {
                actionStr = (string)value;
                // The comparison is case-sensitive: "leave" yields ACTION_OFFLINE (2), while
                // "Leave" or any unlisted word yields ACTION_UNKNOWN (0).
                if(string.Compare("join", actionStr) == 0) {
                    action = PresenceInfo.ACTION_ONLINE;
                }                
                else if(string.Compare("leave", actionStr) == 0) {
                    action = PresenceInfo.ACTION_OFFLINE;
                }
                else if(string.Compare("timeout", actionStr) == 0) {
                    action = PresenceInfo.ACTION_TIMEOUT;
                }
                else if(string.Compare("state_change", actionStr) == 0) {
                    action = PresenceInfo.ACTION_STATE_CHANGE;
                }
                else if(string.Compare("channel", actionStr) == 0) {
                    action = PresenceInfo.ACTION_CHANNEL;
                }
                else {
                    action = PresenceInfo.ACTION_UNKNOWN;
                }
            }
            
            // Fields whose keys are absent keep their defaults: 0 for numbers, null for uuid and
            // data.
            if (presenceJson.TryGetValue("timestamp", out value)) {
                timestamp = (long)value;
            }

            if (presenceJson.TryGetValue("uuid", out value)) {
                uuid = (string)value;
            }

            if (presenceJson.TryGetValue("occupancy", out value)) {
                occupancy = (long)value;
            }
            
            if (presenceJson.TryGetValue("data", out value)) {
                data = (object)value;
            }            
        }
    }
    
    // ---------- NotificationMsgs ------
    // Model for Notifications (e.g. SendChatCommand response)
    public class NotificationMsg {
        public string locale;
        public string messageKey;
        public string[] messageParams;
        public string messageFull;
        public string context;

        public NotificationMsg(Dictionary<string, object> dict) {
            object value;
            
            // Each text field is null when its key is absent.
            locale = dict.TryGetValue("locale", out value) ? (string)value : null;
            
            messageKey = dict.TryGetValue("messageKey", out value) ? (string)value : null;
            
            if (dict.TryGetValue("messageParams", out value)) {
                List<object> list = (List<object>)value;
                List<string> mgs = new List<string>();
                for (int i = 0; i < list.Count; ++i) {
                    // Parameters are turned into text with ToString, so [3, "gold"] becomes {"3",
                    // "gold"}; a missing key leaves messageParams null rather than empty.
                    mgs.Add(list[i].ToString());
                }
                messageParams = mgs.ToArray();

            } else {
                messageParams = null;
            }
            
            messageFull = dict.TryGetValue("messageFull", out value) ? (string)value : null;
            context = dict.TryGetValue("context", out value) ? (string)value : null;
        }
    }

    public class ChatMsg {
        
        public long destinationDbid;
        public long sourceDbid;
        public string sourceName;          
        public long severity;
        public string chatType;
        public string message;
        public string[] messageParams;
        public long timeSent;       // When time was this message SENT from the server
        public long timeReceived;   // When did we receive a the message
        
        public ChatMsg(long timeReceived, string pubnubJson) {
            // Unescapes the URL encoding first, then parses; a parse failure logs and returns
            // before InitContents, leaving every field at its default, including timeReceived 0.
            pubnubJson = WWW.UnEscapeURL(pubnubJson);
            Dictionary<string, object> dict = (Json.Deserialize(pubnubJson) as Dictionary<string, object>);
            if (dict == null) {
                Debug.LogError("ChatMsg: ERROR deserializing json");
                return;
            }
            
            InitContents(timeReceived, dict);
        }
        
        public ChatMsg(long timeReceived, Dictionary<string, object> dict) {
            InitContents(timeReceived, dict);
        }
        
        private void InitContents(long timeReceived, Dictionary<string, object> dict) {
            this.timeReceived = timeReceived;
            object value;        
            
            // Missing keys fall back to 0 for numbers and an empty string for text, but
            // messageParams falls back to null.
            destinationDbid = dict.TryGetValue("destinationDbid", out value) ? (long)value : 0;
                        
            sourceDbid = dict.TryGetValue("sourceDbid", out value) ? (long)value : 0;
            
            sourceName = dict.TryGetValue("sourceName", out value) ? (string)value : string.Empty;
            
            severity = dict.TryGetValue("severity", out value) ? (long)value : 0;
            
            chatType = dict.TryGetValue("chatType", out value) ? (string)value : string.Empty;
            
            message = dict.TryGetValue("message", out value) ? (string)value : string.Empty;

            if (dict.TryGetValue("messageParams", out value)) {
                List<object> list = (List<object>)value;
                List<string> mgs = new List<string>();
                for (int i = 0; i < list.Count; ++i) {
                    mgs.Add(list[i].ToString());
                }
                messageParams = mgs.ToArray();

            } else {
                messageParams = null;
            }

            timeSent = dict.TryGetValue("timeSent", out value) ? (long)value : 0;
        }
        
        public string TimeReceivedStr() {
            // Treats timeReceived as DateTime ticks; the new value has unspecified kind, which
            // ToLocalTime converts as if it were UTC.
            return (new DateTime(this.timeReceived)).ToLocalTime().ToShortTimeString();
        }
        
        public string DisplayName() {
            if (this.messageParams != null && this.messageParams.Length > 0) {
                // Only the first parameter is checked: {"display_name":"X"} returns "X", and text
                // that is not a JSON object, or lacks that key, falls back to sourceName.
                IDictionary<string, object> metadata = Json.Deserialize(messageParams[0]) as IDictionary<string, object>; //we really need to stamp standard versioning params in the message
                
                object value;
                if (metadata != null && metadata.TryGetValue("display_name", out value)) {
                    return (string)value;
                }
            }
            return sourceName;
        }
        
        public bool Older(ChatMsg otherMsg) {
            // Strictly earlier; equal timeSent values give false both ways.
            if (timeSent < otherMsg.timeSent)
                return true;
            else
                return false;
        }
        
        public int CompareTo(ChatMsg otherMsg) {
            // Orders newest first: timeSent 100 against 200 returns 1, so sorting with it puts the
            // later message ahead.
            if (timeSent < otherMsg.timeSent) {
                return 1;
            } else if (timeSent > otherMsg.timeSent) {
                return -1;
            } else
            {
                // Equal times are broken by sourceDbid, then message text, then chatType; the
                // result is 0 only when all four match.
                if(sourceDbid == otherMsg.sourceDbid) {
                    if(message == otherMsg.message) {
                        if(chatType == otherMsg.chatType) {
                            return 0;
                        } else {
                            return chatType.CompareTo(otherMsg.chatType);
                        }
                    } else {
                        return message.CompareTo(otherMsg.message);
                    }
                } else {
                    return sourceDbid.CompareTo(otherMsg.sourceDbid);
                }
            }
        }
    }
    
    /// <summary>
    /// Plain record of a channel name, its chat type and a presence flag, set once by the
    /// constructor.
    /// </summary>
    public class ChatChannel
    {
        public string channel;
        public string chatType;
        public bool presence;
        
        public ChatChannel(string channel, string chatType, bool presence) {
            this.channel = channel;
            this.chatType = chatType;
            this.presence = presence;
        }
    }
    
    // PubNubOp is the logical operation that is placed on the pubnubOps Queue
    public class PubNubOp {
        /// <summary>
        /// Operation kinds; the channel field names the channel each one acts on.
        /// </summary>
        public enum PNO {
            OpSubscribe,
            OpSubscribeWithHistory,
            OpRefreshChat,
            OpPrivateHistory,
            OpUnsubscribe
        }
        
        public PNO operation;
        public string channel;
        
        public PubNubOp (PNO operation, string channel) {
            this.operation = operation;
            this.channel = channel;
        }
    }        
}
