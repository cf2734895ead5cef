/*
 * TokenRequest for GET on the relative route "friend", with no data and the base class's default
 * timeout.
 */
using System.Collections.Generic;

namespace TalreRia {    
    public class FriendListRequest : TokenRequest
    {
        /// <summary>
        /// Themis Friend List Request
        /// </summary>
        public FriendListRequest () : base (Verb.GET, "friend")
        {
        }
    }
}
