/*
 * Holds one process-wide token record (access token, refresh token and expiry) and persists it as
 * JSON. SaveInstance serializes through the Serialize method below, writes the JSON to PlayerPrefs
 * and a base64 copy to a CloudOnce cloud string, then makes the saved token the current instance.
 * LoadInstance restores the current instance only from that cloud string, so TokenInstance is set
 * only after a successful save or load. Clear removes the PlayerPrefs copy alone, and Refresh
 * hands the refresh token to an OAuth2Client and leaves the outcome to its callbacks.
 */
using System;
using System.Collections.Generic;
using Trollpants;
using UnityEngine;

namespace TalreRia {
    
    /// <summary>
    ///  Client AccessToken instance
    /// </summary>
    [Serializable]
    public class AccessToken : JsonSerializable.ISerializable {
        /// <summary>
        /// Current token shared by the whole process; null until SaveInstance or LoadInstance
        /// succeeds, and never set back to null by this class.
        /// </summary>
        static AccessToken _tokenInstance;
        string _token;
        string _refreshToken;
        /// <summary>
        /// Absolute UTC instant, computed once from the relative lifetime passed to the
        /// constructor.
        /// </summary>
        DateTime _expiresAt;
        
        /// <summary>
        /// Simple constructor
        /// </summary>
        private AccessToken () {
        }
        
        // AccessToken Storage
        static string storageKey = "access_token";
        /// <summary>
        /// Static initializers run in textual order, so storageKey must stay declared above this
        /// line or the cloud string would be created with a null key.
        /// </summary>
        static Trollpants.CloudOnce.CloudPrefs.CloudString _cloudToken = new Trollpants.CloudOnce.CloudPrefs.CloudString(storageKey);
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="refreshToken">Refresh token</param>
        /// <param name="expiresAt">Expires at.</param>
        public AccessToken (string token, string refreshToken, long expiresAt) {
            this._token = token;
            this._refreshToken = refreshToken;
            // expiresAt is a lifetime in milliseconds counted from now, not a timestamp: 3,600,000
            // gives an expiry one hour after construction.
            this._expiresAt = DateTime.UtcNow.AddMilliseconds((double)expiresAt);
        }
        
        /// <summary>
        /// Retrieves the AccessToken singleton instance
        /// </summary>
        /// <value>The AccessToken instance</value>
        public static AccessToken TokenInstance {
            get {
                return _tokenInstance;
            }
        }
        
        /// <summary>
        /// Returns true if token has been properly loaded
        /// </summary>
        public static bool IsTokenLoaded {
            get {
                return _tokenInstance != null;
            }
        }
        
        /// <summary>
        /// Saves the current access token to persistent memory
        /// </summary>
        /// <returns>True if operation succeeded, false otherwise</returns>
        /// <param name="token">AccessToken instance to save</param>
        public static bool SaveInstance(AccessToken token) {
            // A null token is rejected before anything is written, leaving both stores and the
            // current instance unchanged.
            if(token != null) {
                // serialize and save to memory
                Dictionary<string, object> results = JsonSerializable.Serialize(token);
                // The same JSON string goes to both stores; the cloud copy is base64 of its bytes,
                // which LoadInstance decodes with FromBase64.
                string jsonStr = MiniJSON.Json.Serialize(results);
                PlayerPrefs.SetString(storageKey, jsonStr);
                PlayerPrefs.Save();

                // save to the cloud
                _cloudToken.Value = OAuth2Client.ToBase64(OAuth2Client.GetBytes(jsonStr));
                // Cloud storage is saved explicitly after setting the value, and the current
                // instance is replaced only after both writes.
                Trollpants.CloudOnce.Cloud.Provider.Storage.Save();

                _tokenInstance = token;
                
                return true;
            }            
            return false;
        }
        
        /// <summary>
        /// Load AccessToken instance from persistent storage
        /// </summary>
        /// <returns>True if load was successful, false otherwise</returns>
        public static bool LoadInstance () {
            // see if there is an access token in the cloud
            string tokenStr = OAuth2Client.FromBase64(_cloudToken.Value);
            // Missing or empty cloud data means there is nothing to restore, and the PlayerPrefs
            // copy is not read here in its place.
            if(tokenStr != null && tokenStr != string.Empty) {
                // deserialize AccessToken instance from json
                Dictionary<string, object> dict = (MiniJSON.Json.Deserialize(tokenStr) as Dictionary<string, object>);
                // JSON that is not an object makes the cast yield null, so corrupt data returns
                // false and leaves any earlier current token in place.
                if(dict != null) {
                    // An empty instance from the private constructor is filled by
                    // JsonSerializable.Deserialize using the key names that Serialize declares.
                    AccessToken token = new AccessToken();
                    JsonSerializable.Deserialize(token, dict, JsonSerializable.ListMode.kReplace);
                    
                    if(token != null) {
                        // store singleton instance
                        _tokenInstance = token;
                        
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Clears the access token.
        /// </summary>
        public static void Clear() {
            // Removes only the local PlayerPrefs copy; the cloud string and TokenInstance stay as
            // they are, so a later LoadInstance can still restore the token from the cloud.
            PlayerPrefs.DeleteKey(storageKey);
            PlayerPrefs.Save();
        }
        
        /// <summary>
        /// Returns the token
        /// </summary>
        /// <value>The token</value>
        public string Token {
            get {
                return _token;
            }
        }
        
        /// <summary>
        /// Returns the refresh token
        /// </summary>
        /// <value>The refresh token</value>
        public string RefreshToken {
            get {
                return _refreshToken;
            }
        }
        
        /// <summary>
        /// Returns the expiration date
        /// </summary>
        /// <value>The expires at date</value>
        public DateTime ExpiresAt {
            get {
                return _expiresAt;
            }
        }
        
        /// <summary>
        /// Accessor method to check whether the AccessToken is expired or not. We utilized
        /// a safety buffer to account for requests in-flight in the event that right as the user
        /// is making a request, they do not receive an error saying the token expired
        /// </summary>
        /// <value><c>true</c> if this instance is expired within a threshold; otherwise, <c>false</c>.</value>
        public bool IsExpired {
            get {
                // Reports expired a full day before the real expiry: with 36 hours left it returns
                // false, with 23 hours left it returns true.
                return DateTime.UtcNow.AddDays(1) > _expiresAt; 
            }
        }
        
        /// <summary>
        /// Refresh the token
        /// </summary>
        /// <param name="client">OAuth2 client</param>
        /// <param name="success">Success callback</param>
        /// <param name="error">Error callback</param>
        public void Refresh(OAuth2Client client, OAuth2Client.CallbackDelegate success, NetMsg.CallbackDelegate error) {
            // This instance is not changed here; any new token reaches the caller only through the
            // success callback.
            client.RefreshToken(_refreshToken, success, error);
        }
        
        /// <summary>
        /// Serializes the object using a stream
        /// </summary>
        /// <param name="s">Stream serializer</param>
        public void Serialize(JsonSerializable.IStreamSerializer s) {
            // These key names are what the stored JSON holds, so renaming one makes previously
            // saved tokens load without that field.
            s.Serialize("token", ref this._token);
            s.Serialize("refreshToken", ref this._refreshToken);
            s.Serialize("expiresAt", ref this._expiresAt);
        }
    }
}
