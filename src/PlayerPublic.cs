/*
 * Carries other players' data read from the server: PlayerBrief holds a short identity with an
 * avatar, and PlayerPublic holds a fuller profile. Both classes only map their fields to
 * snake_case keys, so the wire names for each class sit in one place.
 */
using System;
using Pvp;
using static JsonSerializable;

[Serializable]
public class PlayerBrief : ISerializable
{
    public int id;
    public long dbid;
    public string displayName;
    public CrewAvatar crewAvatar;
    
    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("id", ref id);
        s.Serialize("dbid", ref dbid);
        s.Serialize("display_name", ref displayName);
        s.Serialize("crew_avatar", ref crewAvatar);
    }
}

[Serializable]
public class PlayerPublic : ISerializable  //from server/social/public_player_services.py
{
    public int id;
    public long dbid;
    public string lang;
    public string timezone;
    public string locale;

    public bool fleet_eligible;

    /// <summary>
    /// Created up front, so these are non-null on a freshly constructed instance.
    /// </summary>
    public CharacterPublic character = new CharacterPublic();
    public Fleet.FleetInfo fleetInfo = new Fleet.FleetInfo();
    public Pvp.PlayerRank pvpRank = new PlayerRank();
    public Friend.Status friendStatus = new Friend.Status();
    public OnlineStatus onlineStatus = new OnlineStatus();

    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("id", ref id);
        s.Serialize("dbid", ref dbid);
        s.Serialize("lang", ref lang);
        s.Serialize("timezone", ref timezone);
        s.Serialize("locale", ref locale);
        s.Serialize("character", ref character);
        // fleetInfo travels under the key fleet, not fleet_info.
        s.Serialize("fleet", ref fleetInfo);
        s.Serialize("fleet_eligible", ref fleet_eligible);
        s.Serialize("pvp_rank", ref pvpRank);
        s.Serialize("friend_status", ref friendStatus);
        s.Serialize("online_status", ref onlineStatus);
    }
}
