/*
 * Client copy of a faction sent by the server, with reputation, icons, home system and shuttle
 * rewards. Serialize notices when the faction turns from undiscovered to discovered and registers
 * it with the character at that point. Other helpers map reputation to a label from server config
 * and find the home system's default place on the nav map.
 */
using static JsonSerializable;

public class Faction : NetMsg.RootObject, ISerializable
{
	public int id;
	public string name;
	public int reputation;
	public ImageRef icon;
	public ImageRef reputation_icon;
	public ImageRef reputation_item_icon;
	public string home_system;
	public string shop_layout;
	public int shuttle_token_id;
	public Reward[] shuttle_mission_rewards;
	public Reward shuttle_token_preview_item;

	public bool discovered;

	public void Serialize(IStreamSerializer s)
	{
		// Discovery state before reading, so registration happens only on the false-to-true
		// transition and not on every update.
		bool wasDiscovered = this.discovered == true;
		
		s.Serialize("id", ref id);
		s.Serialize("name", ref name);
		s.Serialize("reputation", ref reputation);
		s.Serialize("icon", ref icon);
		s.Serialize("reputation_icon", ref reputation_icon);
		s.Serialize("reputation_item_icon", ref reputation_item_icon);
		s.Serialize("home_system", ref home_system);
		s.Serialize("shop_layout", ref shop_layout);
		s.Serialize("shuttle_token_id", ref shuttle_token_id);
		s.SerializeArray("shuttle_mission_rewards", ref shuttle_mission_rewards);
		s.Serialize("discovered", ref discovered);
		s.Serialize("shuttle_token_preview_item", ref shuttle_token_preview_item);

		AfterLoad();

		if(!wasDiscovered && this.discovered == true)
		{
			Character c = Account.Instance.character;
			c.RegisterFaction(this);
		}
	}

	public override string GetObjectTypeName()
	{
		return "faction";
	}

	public string GetReputationLabel()
	{
		ConfigFromServer.FactionConfig.ReputationBucket bucket = ConfigFromServer.Instance.factionConfig.FindReputationBucket(this.reputation);
		// The label comes from the config bucket that covers the current reputation.
		return bucket.name;
	}

	public NavMap.Place FindHomePlace()
	{
		// Null when there is no home system, when the system is not on the map, or when it has no
		// default place.
		if(home_system != null)
		{
			NavMap.System homeSystem = Account.Instance.character.navMap.FindSystem(home_system);
			if(homeSystem != null && homeSystem.defaultPlace != null)
			{
				return Account.Instance.character.navMap.FindPlace(homeSystem.defaultPlace);
			}
		}

		return null;
	}
}
