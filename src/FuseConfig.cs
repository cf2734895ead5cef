/*
 * Holds the per-platform ad settings read from JSON. AdConfig maps the "ios" and "android" keys to
 * FuseAppConfig objects, and each of those maps "app_id" and "zone_id" to strings.
 */
using TalreRia;

public sealed class AdConfig : JsonSerializable.ISerializable
{
	public FuseAppConfig iosConfig;
    public FuseAppConfig androidConfig;

    public AdConfig() {}

    public void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("ios", ref iosConfig);
        s.Serialize("android", ref androidConfig);
    }
}

public sealed class FuseAppConfig : JsonSerializable.ISerializable
{
	public string appId;
    public string zoneId;

	public FuseAppConfig() {}

	public void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("app_id", ref appId);
        s.Serialize("zone_id", ref zoneId);
    }
}
