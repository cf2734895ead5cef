/*
 * Mailbox message models. MessageSubject holds a message's header fields, plus optional reward
 * details and sender; MessageDetails adds the body from the "note" key. List replies carry either
 * headers or full messages under "msgs". GetResponse reads one full message with the same keys as
 * MessageDetails.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;

namespace Mailbox {
	public class MessageSubject : ISerializable
	{
		public long msgId; //giftid
		public string name; //name

		public long fromGt; //fromGt
		public string fromScreenName; //fromScreenName

		public string subject; //subject
		public string reason; //store
		public long created; //created
		public string spec;
		public long expires; //expires

		public MessageRewardDetails rewardDetails;
		public PlayerBrief player;

		public virtual void Serialize( IStreamSerializer s )
		{
			s.Serialize( "giftid", ref msgId );
			s.Serialize( "name", ref name );

			s.Serialize( "fromGt", ref fromGt );
			s.Serialize( "fromScreenName", ref fromScreenName );

			s.Serialize( "subject", ref subject);
			s.Serialize( "store",ref reason);
			s.Serialize( "created",ref created);
			s.Serialize( "spec",ref spec);
			s.Serialize( "expires",ref expires);

			s.Serialize( "rewardDetails",ref rewardDetails);
			s.Serialize( "player",ref player);
		}

		public String GetDateString()
		{
			// created is milliseconds since the Unix epoch in UTC. For example, 86400000 gives
			// 1970-01-02 12:00, because hh is the 12-hour clock and midnight prints as 12.
			return new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddMilliseconds( created ).ToString("yyyy-MM-dd hh:mm");
		}
	}

	public class MessageRewardDetails : ISerializable
	{
		public string image;
		public string title;
		public string subtitle;
		public string info;
		
		public List<Reward> rewards;	

		public void Serialize( IStreamSerializer s )
		{	
			s.Serialize( "image", ref image );
			s.Serialize( "title", ref title );
			s.Serialize( "subtitle", ref subtitle );
			s.Serialize( "info", ref info );

			s.SerializeList( "rewards", ref rewards );
		}
	}
	
	public class MessageDetails : MessageSubject
	{
		public string body;

		/// <summary>
		/// Reads all header keys first through the base, then the body from "note".
		/// </summary>
		public override void Serialize( IStreamSerializer s )
		{
			base.Serialize(s);

			s.Serialize( "note", ref body);
		}
	}

	public class ListResponse : ISerializable
	{
		public List<MessageSubject> msgs;
		public void Serialize( IStreamSerializer s )
		{
			s.SerializeList( "msgs", ref msgs );
		}
	}

	public  class ListBodyResponse : ISerializable
	{
		public List<MessageDetails> msgs;
		public void Serialize( IStreamSerializer s )
		{
			s.SerializeList( "msgs", ref msgs );
		}
	}

	public class GetResponse : MessageDetails
	{
		public override void Serialize( IStreamSerializer s )
		{
			base.Serialize( s );
		}
	}
}
