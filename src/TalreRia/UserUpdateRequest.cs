using System.Collections.Specialized;

namespace TalreRia {    
    /// <summary>
    /// TokenRequest for POST on "api/user/update" that sends the caller's collection as its data;
    /// the query string is built from that collection at construction, and null becomes an empty
    /// collection.
    /// </summary>
    public class UserUpdateRequest : TokenRequest
    {
        /// <summary>
        /// Themis User Update Request
        /// 
        /// userData should be a NameValueCollection that has the key value pair in the form of:
        /// userData: { username: new username }
        /// </summary>
        public UserUpdateRequest (NameValueCollection userData) : base (Verb.POST, "api/user/update", userData)
        {
        }
    }
}
