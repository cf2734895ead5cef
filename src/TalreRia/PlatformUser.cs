/*
 * Keeps the signed-in player's account as a process-wide current user and tells listeners when it
 * changes. LoadCurrentUser sends a UserInfoRequest with the loaded access token, builds a
 * PlatformUser from the reply fields, stores it as the current user, then calls the static changed
 * listeners and the caller's success callback in that order. A user counts as a guest when its
 * email equals its dbid followed by a fixed guest domain. Static listeners are kept both in a
 * multicast delegate and in a list, so Reset can detach all of them at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalreRia {
    
    /// <summary>
    /// Platform user account
    /// </summary>
    [Serializable]
    public class PlatformUser : JsonSerializable.ISerializable {
        public delegate void CurrentUserChangedDelegate();
        public delegate void PlatformUserLoaded(PlatformUser platformUser);

        /// <summary>
        /// Null until LoadCurrentUser succeeds, and again after Reset.
        /// </summary>
        private static PlatformUser sCurrentUser;

        public long _dbid;
        public string _email;
        public string _screenName;
        public string _firstName;
        public string _lastName;
        /// <summary>
        /// Defaults to true so an instance from the private constructor is a guest until Serialize
        /// recomputes the flag.
        /// </summary>
        public bool _isGuest = true;

        private PlatformUser() {
        }

        public PlatformUser(long dbid, string email, string screenName, string firstName, string lastName) {
            _dbid = dbid;
            _email = email;
            _screenName = screenName;
            _firstName = firstName;
            _lastName = lastName;
            // The guest test compares the whole email with the dbid plus the fixed domain: dbid 42
            // is a guest only with exactly "42@" followed by that domain, and any other address
            // makes a full user.
            _isGuest = _email == string.Format("{0}@jalvolio.com", _dbid.ToString());
        }

        private static CurrentUserChangedDelegate currentUserChanged = null;
        /// <summary>
        /// Mirror of the delegate's members, needed because a multicast delegate cannot be emptied
        /// without naming each member; adding the same listener twice records it twice in both.
        /// </summary>
        private static List<CurrentUserChangedDelegate> currentUserChangedListeners = new List<CurrentUserChangedDelegate>();

        /// <summary>
        /// Per-instance event raised by Serialize, separate from the static current-user listeners.
        /// </summary>
        public event Action OnChanged;

        public static void AddCurrentUserChangedListener(CurrentUserChangedDelegate listener) {
            currentUserChangedListeners.Add(listener);
            currentUserChanged += listener;
        }

        public static void RemoveCurrentUserChangedListener(CurrentUserChangedDelegate listener) {
            currentUserChangedListeners.Remove(listener);
            currentUserChanged -= listener;
        }

        private static void RemoveAllCurrentUserChangedListeners() {
            for (int i = 0; i < currentUserChangedListeners.Count; ++i)
            {
                currentUserChanged -= currentUserChangedListeners[i];
            }
            currentUserChangedListeners.Clear();
        }

        public static void Reset() {
            RemoveAllCurrentUserChangedListeners();
            // Only the current user and its listeners are dropped; the stored AccessToken is not
            // touched.
            sCurrentUser = null;
        }
        
        /// <summary>
        /// Gets the platform user singleton instance if instance is loaded
        /// </summary>
        /// <value>PlatformUser singleton instance</value>
        public static PlatformUser CurrentUser {
            get {
                return sCurrentUser;
            }
        }
        
        /// <summary>
        /// Returns true if PlatformUser has been properly initialized, false otherwise
        /// </summary>
        public static bool IsCurrentUserLoaded {
            get {
                return sCurrentUser != null;
            }
        }
        
        /// <summary>
        /// Determines whether this user is a logged in user
        /// </summary>
        /// <value><c>true</c> if this instance is a logged in user; otherwise, <c>false</c>.</value>
        public static bool IsCurrentUserLoggedIn {
            get {
                // The short-circuit keeps CurrentUser from being dereferenced while it is null.
                return (IsCurrentUserLoaded && !CurrentUser.IsGuest); 
            }
        }

        /// <summary>
        /// Loads the current user singleton instance
        /// </summary>
        public static void LoadCurrentUser(MonoBehaviour o, PlatformUserLoaded success = null, NetMsg.CallbackDelegate error = null) {
            // Without a loaded token nothing is sent and neither callback is called.
            if(AccessToken.IsTokenLoaded) {
                OAuth2Client client = new OAuth2Client(o, global::Config.GetString ("platform"), global::Config.GetString ("client_id"));
                client.PerformTokenRequest(
                    new UserInfoRequest(),
                    AccessToken.TokenInstance,
                    (userData) => {
                        long dbid = 0;
                        // A non-numeric id leaves dbid at 0 instead of throwing.
                        long.TryParse(userData["id"].ToString(), out dbid);
                        PlatformUser user = new PlatformUser(dbid, userData["email"].ToString(), userData["username"].ToString(), userData["firstName"].ToString(), userData["lastName"].ToString());
                        // The current user is set before listeners run, so they can already read
                        // CurrentUser.
                        sCurrentUser = user;
                        if(currentUserChanged != null) {
                            currentUserChanged();
                        }
                        if(success != null) {
                            success(user);
                        }
                    },
                    (NetMsg.Response errorResponse) => {
                        if(error != null) {
                            error(errorResponse);
                        }
                        else {
                            // With no error callback the failure goes to ErrorPanel's standard
                            // handling instead of being dropped.
                            ErrorPanel.DoStandardErrorUnlockUI(errorResponse);
                        }
                    }
                );
            }
        }
        
        /// <summary>
        /// Get whether this user is a guest user or a real user
        /// </summary>
        public bool IsGuest {
            get {
                return _isGuest;
            }            
        }
        
        /// <summary>
        /// Serialize the PlatformUser instance
        /// </summary>
        /// <param name="s"></param>
        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("id", ref this._dbid);
            s.Serialize("email", ref this._email);
            s.Serialize("username", ref this._screenName);
            s.Serialize("firstName", ref this._firstName);
            s.Serialize("lastName", ref this._lastName);
            // Recomputed after the fields are read so the flag matches the new email and dbid;
            // OnChanged then tells this instance's subscribers.
            _isGuest = _email == string.Format("{0}@jalvolio.com", _dbid.ToString());
            if(OnChanged != null) {
                OnChanged();
            }
        }
    }
}
