/*
 * Holds the player's entitlements as sent by the server, split into granted and claimed lists of
 * Entitlement records. EntitlementInfo turns them into key sets of the form symbol or
 * symbol:specialized, builds a combined detailed list, and offers lookups and counts by symbol. It
 * raises OnEntitlementsUpdated after each load.
 */
using System.Collections.Generic;
using System.Linq;
using static JsonSerializable;
using JsonSerializableGenerators;
using SmallerJSON;

namespace Entitlements
{
	public class Entitlement : ISerializable
	{
		public string symbol = null;
		public string specialized = null;
		public string state = null;

		public Timestamp cwinTimeTillOpen;
		public Timestamp cwinTimeTillClose;

		/// <summary>
		/// Parameter dictionaries read from the history key and searched in order by GetParam.
		/// </summary>
		List<ArrayDict> allParams;

		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref this.symbol);
			s.Serialize("specialized", ref this.specialized);
			s.Serialize("state", ref this.state);
			
			s.SerializeTimestamp("cwinSecsTillOpen", ref this.cwinTimeTillOpen);
			s.SerializeTimestamp("cwinSecsTillClose", ref this.cwinTimeTillClose);

			s.SerializeList("history", ref this.allParams);
		}

		public string GetParam(string key)
		{
			string ret = null;
			// The loop stops at the first entry with a non-null value for key, so earlier entries
			// take precedence; with no match the result is null.
			for(int i = 0; ret == null && i < this.allParams.Count; i++)
			{
				if(allParams[i][key] != null)
				{
					ret = allParams[i][key].ToString();
				}
			}

			return ret;
		}
	}

	public class EntitlementInfo : ISerializable
	{
		List<Entitlement> granted;
		List<Entitlement> claimed;

		public event System.Action OnEntitlementsUpdated;

		public System.Collections.Generic.HashSet<string> GetOwned()
		{
			// A key that is both granted and claimed appears once in the union.
			HashSet<string> ret = GetGranted();
			ret.UnionWith(GetClaimed());
			return ret;
		}

		public List<Entitlement> GetOwnedDetailed()
		{
			List<Entitlement> ret = new List<Entitlement>();
			if(this.granted != null)
			{
				// Granted entries come before claimed ones, and unlike in the sets, duplicates are
				// kept.
				ret = new List<Entitlement>(ret.Concat(granted));
			}
			if(this.claimed != null)
			{
				ret = new List<Entitlement>(ret.Concat(claimed));
			}

			return ret;
		}

		public HashSet<string> GetGranted()
		{
			HashSet<string> ret = new HashSet<string>();
			if(this.granted != null)
			{
				for(int i = 0; i < this.granted.Count; i++)
				{
					if(this.granted[i].specialized != null)
					{
						// Example: symbol A with specialized B gives the key A:B.
						ret.Add(this.granted[i].symbol + ":" + this.granted[i].specialized);
					}
					else
					{
						ret.Add(this.granted[i].symbol);
					}
				}
			}

			return ret;
		}

		public HashSet<string> GetClaimed()
		{
			HashSet<string> ret = new HashSet<string>();
			if(this.claimed != null)
			{
				for(int i = 0; i < this.claimed.Count; i++)
				{
					if(this.claimed[i].specialized != null)
					{
						ret.Add(this.claimed[i].symbol + ":" + this.claimed[i].specialized);
					}
					else
					{
						ret.Add(this.claimed[i].symbol);
					}
				}
			}

			return ret;
		}

		public Entitlement FindOwnedDetailed(string symbol)
		{
			List<Entitlement> ownedDetailed = GetOwnedDetailed();
			for(int i = 0; i < ownedDetailed.Count; i++)
			{
				// Matches on symbol alone, ignoring specialized, and returns a granted match
				// before any claimed one.
				if(ownedDetailed[i].symbol == symbol)
				{
					return ownedDetailed[i];
				}
			}
			return null;
		}

		public int CountGranted(string symbol, string specialized)
		{
			int ret = 0;

			if(this.granted != null)
			{
				for(int i = 0; i < this.granted.Count; i++)
				{
					// specialized is compared with ==, so passing null counts only entries without
					// a specialization.
					if(this.granted[i].symbol == symbol && this.granted[i].specialized == specialized)
					{
						ret++;
					}
				}
			}

			return ret;
		}

		public virtual void Serialize(IStreamSerializer s)
		{
			s.SerializeList("granted", ref this.granted);
			s.SerializeList("claimed", ref this.claimed);

			// Raised after both lists have been read.
			if(this.OnEntitlementsUpdated != null)
			{
				this.OnEntitlementsUpdated();
			}
		}
	}
}
