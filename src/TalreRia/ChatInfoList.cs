/*
 * Serializes a list of ChatInfo entries and, every time Serialize runs, turns each entry into a
 * ChatChannel and hands the whole set to Notification.instance.ChatUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using static JsonSerializable;

namespace TalreRia {
	public class ChatInfoList : ISerializable
	{
		public List<ChatInfo> chatInfoList = new List<ChatInfo>();

		public ChatInfoList()
		{
			
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.SerializeList<List<ChatInfo>>("chatInfoList", ref chatInfoList);

			// Entries map one to one in list order, so an empty list still sends an empty update.
			List<ChatChannel> channels = new List<ChatChannel>();
			for(int i = 0; i < chatInfoList.Count; ++i)
			{
				ChatInfo chatInfo = chatInfoList[i];
				channels.Add(new ChatChannel(chatInfo.channel, chatInfo.chatType, chatInfo.presence));
			}
			
			Notification.instance.ChatUpdate(channels);
		}
	}

}
