/*
 * TokenRequest for GET on "api/user"; LoadCurrentUser reads id, email, username and names from its
 * reply.
 */
namespace TalreRia {    
    public class UserInfoRequest : TokenRequest
    {
        /// <summary>
        /// Themis User Data Request
        /// </summary>
        public UserInfoRequest () : base (Verb.GET, "api/user")
        {
        }
    }
}
