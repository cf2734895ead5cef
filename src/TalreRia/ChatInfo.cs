/*
 * Holds one chat channel's name, channel, type and presence flag and maps them to the "name",
 * "channel", "chatType" and "presence" keys through Serialize; the two copying constructors build
 * independent instances.
 */
using UnityEngine;
using static JsonSerializable;

namespace TalreRia {
	public class ChatInfo : ISerializable
	{
		public string chatName;
		public string channel;
		public string chatType;
		public bool presence;
		
		public ChatInfo()
		{
		}
		
		/// <summary>
		/// All three strings must be non-null here, because string.Copy throws
		/// ArgumentNullException on null; the copy constructor below accepts null fields instead.
		/// </summary>
		public ChatInfo(string name, string channel, string type, bool presence)
		{
			chatName = string.Copy(name);
			this.channel = string.Copy(channel);
			chatType = string.Copy(type);
			this.presence = presence;
		}
		
		public ChatInfo(ChatInfo other)
		{
			this.chatName = other.chatName == null ? null : string.Copy(other.chatName);
			this.channel = other.channel == null ? null : string.Copy(other.channel);
			this.chatType = other.chatType == null ? null : string.Copy(other.chatType);
			this.presence = other.presence;
		}
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("name", ref chatName);
			s.Serialize("channel", ref channel);
			s.Serialize("chatType", ref chatType);
			s.Serialize("presence", ref presence);
		}

	}
}
