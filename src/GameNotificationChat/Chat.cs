/*
 * Static entry points for chat, over the TalreRia.Notification singleton: reads and sends messages,
 * lists the chats the account takes part in (the server's list plus the private chats opened here),
 * and pushes the account's channel list to the subscription. The Process* methods are the
 * notification listeners AutoSignInPanel registers; the screens register their own for the UI.
 */
using System.Collections.Generic;
using TalreRia;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GameNotificationChat
{
public static class Chat
{
    public static ChatMsg[] GetAllChats(string channel)
    {
        return TalreRia.Notification.instance.GetAllChats(channel);
    }

    public static ChatMsg[] GetNewChats(string channel)
    {
        return TalreRia.Notification.instance.GetNewChats(channel);
    }

    /// <summary>
    /// A new list each call, so the caller may clear it.
    /// </summary>
    public static List<ChatInfo> GetChatList()
    {
        var list = new List<ChatInfo>(Account.Instance.chats.chatInfoList);
        TalreRia.Notification.instance.AppendPrivateChatList(list);
        return list;
    }

    public static void SendChat(string channel, string chatType, string message)
    {
        TalreRia.Notification.instance.SendChat(channel, chatType, message);
    }

    /// <summary>
    /// Subscribes to the channels of the account's chat list and drops the others (private chats stay).
    /// </summary>
    public static void Update()
    {
        var channels = new List<ChatChannel>();
        foreach (var info in Account.Instance.chats.chatInfoList)
        {
            channels.Add(new ChatChannel(info.channel, info.chatType, info.presence));
        }
        TalreRia.Notification.instance.ChatUpdate(channels);
    }

    public static void ProcessChat(MonoBehaviour owner, string channel, string chatType)
    {
        Debug.Log(string.Format("Chat received on {0} ({1})", channel, chatType));
    }

    public static void ProcessPresence(MonoBehaviour owner, string channel, PresenceInfo pInfo)
    {
        Debug.Log(string.Format("Presence on {0}: {1} {2}", channel, pInfo.actionStr, pInfo.uuid));
    }

    public static void ProcessFriendStatus(MonoBehaviour owner, long dbid, bool online, bool playing)
    {
        Debug.Log(string.Format("Friend {0} online={1} playing={2}", dbid, online, playing));
    }

    public static void ProcessChannelStatus(MonoBehaviour owner, string channel, ChannelStatus status)
    {
        if (!status.okay)
        {
            Debug.LogWarning("Chat channel status failed for " + channel);
        }
    }
}
}
