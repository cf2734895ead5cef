/*
 * Friend list models filled from server replies. Summary reads the friend and blocked lists, sorts
 * friends by newest heartbeat first, and derives the online subset from each Player's isOnline.
 * Player sets isOnline itself while it is being read, from its heartbeat. Listeners of
 * OnFriendsLoaded run only after all of that is done. Status, Friendship and Invitation describe
 * the link between two players.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;

namespace Friend {
	public class Summary : ISerializable {
		public List<Player> friends = new List<Player>();
		public List<Player> friendsOnline = new List<Player>();
		public List<Player> blocked = new List<Player>();

		public event Action OnFriendsLoaded;
		public int FriendTotalCount { get { return friends.Count; } }
		public int FriendOnlineCount { get { return friendsOnline.Count; } }

		/// <summary>
		/// Sorting and filtering must follow the reads. friendsOnline is rebuilt from friends on
		/// every call, so it matches the latest list and keeps its heartbeat order.
		/// </summary>
		protected void innerSerialize( IStreamSerializer s ) {
			s.SerializeList( "players", ref friends );
			s.SerializeList( "blocked", ref blocked );
			// Comparing y to x sorts in descending order, so heartbeats 300, 100, 200 become 300,
			// 200, 100.
			friends.Sort( (x, y) => y.heartbeat.CompareTo( x.heartbeat ));
			friendsOnline = friends.FindAll( friend => friend.isOnline );
		}

		/// <summary>
		/// Fires OnFriendsLoaded on every call, once both lists and the online subset are final.
		/// </summary>
		public virtual void Serialize (IStreamSerializer s) {
			innerSerialize( s );

			if( OnFriendsLoaded != null ) {
				OnFriendsLoaded();
			}
		}
	}

	public class Player : ISerializable {
		public int playerId;
		public string displayName;
		public CrewAvatar crewAvatar;
		public long dbid;
		public string userName;
		public string firstName;
		public string lastName;
		public bool isOnline;
		public long heartbeat;
		
		public void Serialize( IStreamSerializer s ) {
			s.Serialize("player_id", ref playerId);
			s.Serialize("display_name", ref displayName);
			s.Serialize("crew_avatar", ref crewAvatar);
			s.Serialize("id", ref dbid); // dbid
			s.Serialize("username", ref userName); //username
			s.Serialize("firstName", ref firstName);
			s.Serialize("lastName", ref lastName);
			s.Serialize("heartbeat", ref heartbeat);

			// Must come after the heartbeat read, because online state is computed from the
			// heartbeat here rather than read from its own key.
			isOnline = TalreRia.Notification.IsPlayerOnline( heartbeat );
		}
	}

	public class Status : ISerializable {
		public long playerA;
		public long playerB;
		public Friendship friendship;
		public Invitation invitation;
		public bool isBlocked;
		public List<long> mutualFriends;
		
		public void Serialize( IStreamSerializer s ) {
			s.Serialize("playerA", ref playerA);
			s.Serialize("playerB", ref playerB);
			s.Serialize("friendship", ref friendship);
			s.Serialize("friendRequest", ref invitation);
			s.Serialize("isBlocked", ref isBlocked);
			s.SerializeList("mutualFriends", ref mutualFriends);
		}
	}

	public class Friendship : ISerializable {
		public long sender; // player id
		public long receiver; // player id
		public long created; // timestamp
		
		public void Serialize( IStreamSerializer s ) {
			s.Serialize("sender", ref sender); // player id
			s.Serialize("receiver", ref receiver); // player id
			s.Serialize("created", ref created); // timestamp
		}
	}

	public class Invitation : ISerializable {
		public Player sender;
		public Player receiver;
		public long created; // timestamp
		
		public void Serialize( IStreamSerializer s ) {
			s.Serialize("sender", ref sender);
			s.Serialize("receiver", ref receiver);
			s.Serialize("created", ref created); // timestamp
		}
	}
}
