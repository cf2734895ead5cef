/*
 * Two TokenRequests on the same route, "friend/" plus the tag, told apart only by verb: PUT to
 * ignore a player and DELETE to remove one. The tag is inserted without URL encoding.
 */
namespace TalreRia {    
    public class FriendIgnoreRequest : TokenRequest
    {
        /// <summary>
        /// Themis Friend Ignore Request
        /// </summary>
        public FriendIgnoreRequest (string gamerTag) : base (Verb.PUT, string.Format("friend/{0}", gamerTag))
        {
        }
    }
    
    public class FriendDestroyRequest : TokenRequest
    {
        /// <summary>
        /// Themis Friend Destroy Request
        /// </summary>
        public FriendDestroyRequest (string gamerTag) : base (Verb.DELETE, string.Format("friend/{0}", gamerTag))
        {
        }
    }
}
