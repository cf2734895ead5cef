/*
 * TokenRequest for GET on "friend/" plus the given tag, inserted as is without URL encoding.
 */
namespace TalreRia {    
    public class FriendStatusRequest : TokenRequest
    {
        /// <summary>
        /// Themis Friend Status Request
        /// </summary>
        public FriendStatusRequest (string gamerTag) : base (Verb.GET, string.Format ("friend/{0}", gamerTag))
        {
        }
    }
}
