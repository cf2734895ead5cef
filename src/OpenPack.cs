/*
 * Describes a pack the player can open, with its id and the rewards on offer, and can wrap itself
 * as a Reward.
 */
using static JsonSerializable;

public sealed class OpenPack : ISerializable
{
    public int id;

    public Reward[] choices;

    public void Serialize(IStreamSerializer s)
    {
        s.Serialize("id", ref id);
        s.SerializeArray("choices", ref choices);
    }

    public sealed class Choice : ISerializable
    {
        public string name;
        public ImageRef icon;
        public ImageRef fullBody;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("name", ref name);
            s.Serialize("icon", ref icon);
            s.Serialize("full_body", ref fullBody);
        }
    }

    public Reward MakeRewardWrapper()
    {
        // The wrapper is a single pack reward that points back at this pack through the open_packs
        // bucket and its id.
        var result = new Reward();
        result.type = Reward.Type.pack;
        result.quantity = 1;
        result.instance.bucket = "open_packs";
        result.instance.id = this.id;
        return result;
    }
}
