/*
 * Mailbox counters read from the server: sent, received and accepted totals, plus per-category
 * counts nested under the "stores" key. OnCountChanges fires after each read of Counts, once the
 * nested counts are filled too.
 */
using System;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;

namespace Mailbox {
	/// <summary>
	/// Generic class of counts corresponding to server storage_mailbox
	/// </summary>
	public class ReasonCounts : ISerializable
	{
		public int system;
		public int gifts;
		public int guilds;
		public int friends;
		public int leagueRewards;
		public int gameRewards;
		
		public virtual void Serialize( IStreamSerializer s )
		{
			s.Serialize( "SYSTEM", ref system );
			s.Serialize( "SOCIAL.GIFT", ref gifts );
			s.Serialize( "SOCIAL.GUILD", ref guilds );
			s.Serialize( "SOCIAL.FRIEND", ref friends );
			// Keys pick the field, not the order of the reads: GAME.REWARD fills gameRewards and
			// DBENGINE.LEAGUE fills leagueRewards.
			s.Serialize( "GAME.REWARD", ref gameRewards );
			s.Serialize( "DBENGINE.LEAGUE", ref leagueRewards ); 
		}
	}
	
	public class Counts : ISerializable
	{	
		public event Action OnCountChanges;
		
		public int sent;                           
		public int received;
		public int accepted;
		public ReasonCounts reasons;
		
		public virtual void Serialize( IStreamSerializer s )
		{
			s.Serialize( "sent", ref sent );
			s.Serialize( "received", ref received );
			s.Serialize( "accepted", ref accepted );
			s.Serialize( "stores",ref reasons);

			if( OnCountChanges != null )
			{
				OnCountChanges();
			}
		}
	}
}
