/*
 * TokenRequest for POST on "friend/{tag}/invite", sending no form data and using the default
 * timeout.
 */
namespace TalreRia {    
    public class FriendInviteRequest : TokenRequest
    {
        /// <summary>
        /// Themis Friend Invitation Request
        /// </summary>
        public FriendInviteRequest (string gamerTag) : base (Verb.POST, string.Format("friend/{0}/invite", gamerTag))
        {
        }
    }
}
