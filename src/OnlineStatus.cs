/*
 * Stores a player's online flag and last-seen value under the keys online and lastSeen.
 */
using static JsonSerializable;

[System.Serializable]
public class OnlineStatus : ISerializable {
    public bool isOnline;
    public long lastSeen = -1;

    public void Serialize(IStreamSerializer s) {
        s.Serialize("lastSeen", ref lastSeen);
        s.Serialize("online", ref isOnline);
    }
}
