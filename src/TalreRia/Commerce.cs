/*
 * Defines the store and purchase data that the game exchanges with its server, plus the handler
 * that runs after a real-money payment. Each class reads or writes its fields through an
 * IStreamSerializer, one named key per field, so the key strings must match the server's.
 * CommerceInfo raises an event at the end of every Serialize call. RMTComplete chains a currency
 * refresh, then an inventory refresh, then a popup. The store layout classes read some single
 * objects as lists and keep the element only when the list holds exactly one entry.
 */
using UnityEngine;
using System.Collections.Generic;
using static JsonSerializable;

namespace TalreRia
{
	/// <summary>
	/// Holds the player's layaway items. Anything subscribed to OnLayawaysLoaded is told each time
	/// the list passes through Serialize.
	/// </summary>
	public class CommerceInfo : ISerializable
	{
		public List<CommerceLayaway> layaways = null;

		public event System.Action OnLayawaysLoaded;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("layaways", ref this.layaways);

			// The event fires after every Serialize call, even when the list is null or empty. The
			// null check avoids a NullReferenceException when nothing has subscribed.
			if (OnLayawaysLoaded != null) {
				OnLayawaysLoaded();
			}
		}

		// This function is called from Javascript after payment completion
		public static void RMTComplete()
		{
			// Close the waiting notification
			UIMgr.Instance.FindPanel<LoadingServerPanel>().Close();

			// Need to confirm transaction and get post balance
			CommerceMessages.RefreshPlayerCurrency(delegate (NetMsg.Response response) {
				// The inventory refresh starts only after the currency refresh succeeds. A
				// currency failure therefore skips the inventory step and shows the outer failure
				// popup. An inventory failure shows its own popup, which tags the message with
				// "Method: RPI" so the two failures can be told apart.
				CommerceMessages.RefreshPlayerInventory(delegate (NetMsg.Response response2) {
					// Success notification!
					ConfirmationPopupPanel.Build ()
						.TTitle ("PurchaseSuccessful")
						.TMessage ("PurchaseThankYou")
						.UseBigConfirm (true)
						.OnConfirm (delegate() {
							// Confirming and cancelling both run the same chain-state check, so
							// the next popups continue however the player dismisses this one.
							Account.Instance.character.PerformChainStateCheckForPopops ();
						})
						.OnCancel (delegate() {
							Account.Instance.character.PerformChainStateCheckForPopops ();
						})
						.Show ();
				}, delegate (NetMsg.Response response2) {
					// Inventory refresh failed, show fail message
					ConfirmationPopupPanel.Build ()
							.TTitle ("PurchaseFailed")
							.TMessage ("PurchaseFailureUnknown", "\n\nDBID:" + Account.Instance.dbid + "\nTime:" + System.DateTime.Now + "\nMethod: RPI")
							.UseBigConfirm (true)
							.Show ();
				});
			},
			delegate (NetMsg.Response response) {
				// Fail notification!
				ConfirmationPopupPanel.Build ()
					.TTitle ("PurchaseFailed")
					.TMessage ("PurchaseFailureUnknown", "\n\nDBID:" + Account.Instance.dbid + "\n\nTime:" + System.DateTime.Now)
					.UseBigConfirm (true)
					.Show ();
			});
		}
	}

	/// <summary>
	/// One layaway entry as sent by the server. Count starts at 0 until Serialize sets it.
	/// </summary>
	public class CommerceLayaway : ISerializable
	{
		public string archetype;//item
		public string symbol;
		public int count = 0;

		public string name;
		public ImageRef icon;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("archetype", ref this.archetype);

			s.Serialize("symbol", ref this.symbol);

			s.Serialize("count", ref this.count);

			s.Serialize("name", ref this.name);
			s.Serialize("icon", ref this.icon);
		}
	}

	public class CommerceDirect : ISerializable
	{
		// reward type
		public string archetype;
		public string symbol;
		public int count = 0;

		public string name;
		public ImageRef icon;
		public OpenPack openPack = null;

		public void Serialize(IStreamSerializer s)
		{
			// openPack is created only when Serialize returns true and archetype equals "pack".
			// The pack then reads its own keys from this same serializer, at the same level as
			// archetype. For any other archetype, openPack keeps its previous value, which is null
			// on a new instance.
			if ( s.Serialize("archetype", ref this.archetype) && this.archetype == "pack" )
			{
				this.openPack = new OpenPack();
				this.openPack.Serialize(s);
			}

			s.Serialize("symbol", ref this.symbol);

			s.Serialize("count", ref this.count);

			s.Serialize("name", ref this.name);
			s.Serialize("icon", ref this.icon);
		}
	}

	public class PurchaseFailResponse: ISerializable
	{
		public int ecode;	// Error code

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("ecode", ref this.ecode);
		}
	}

	/// <summary>
	/// A successful purchase returns two lists: the direct entries and the layaway entries.
	/// </summary>
	public class PurchaseSuccessResponse: ISerializable
	{
		public List<CommerceDirect> direct;
		public List<CommerceLayaway> layaway;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("direct", ref direct);
			s.SerializeList("layaway", ref layaway);
		}
	}

	public sealed class CommerceConfig : ISerializable
	{
		public List<StoreFronts> storeFronts;
		public List<CurrencyBundle> currencyBundles;
		public List<string> filteredBundles = null;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("store_fronts", ref this.storeFronts);
			s.SerializeList("currency_bundles", ref this.currencyBundles);
			s.SerializeList("filtered_bundles", ref this.filteredBundles);
		}

		/// <summary>
		/// Sets the symbol on every store front whose name matches exactly, so duplicate names all
		/// change. If nothing matches, the list is left as it was. storeFronts must be loaded
		/// first, or the loop throws a NullReferenceException.
		/// </summary>
		public void ReplaceStorefront(string name, string symbol)
		{
			for ( int i = 0; i < this.storeFronts.Count; i ++ )
			{
				if ( this.storeFronts[i].name == name )
				{
					this.storeFronts[i].symbol = symbol;
				}
			}
		}

		/// <summary>
		/// Returns the first bundle in list order that is adequate for the amount, or null if none
		/// is. For example, with bundles obtaining 100 and 500 and a request of 300, the 500 bundle
		/// is returned. List order therefore decides which bundle wins when several qualify.
		/// </summary>
		public CurrencyBundle FirstAdequateBundle(int dilithiumAmount)
		{
			return currencyBundles.Find( delegate (CurrencyBundle b ) {
				return b.AdequateDilithium(dilithiumAmount);
			});
		}
	}

	public sealed class StoreLayout : ISerializable
	{
		public string symbol;
		public List<StoreLayoutGrid> grids;

		public bool refreshable;

		/// <summary>
		/// The server sends refresh guards as a list of grid contents; only the offer inside the
		/// single entry is kept here.
		/// </summary>
		public Offer refreshGuard; // This will be null if there is no restriction

		private List<StoreLayoutGridContent> refresh_guard_raw = null;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref this.symbol);
			s.Serialize("refreshable", ref this.refreshable);

			s.SerializeList("grids", ref this.grids);

			// Hack to serialize Refresh Guards into a real Offer, since this is what we need here
			s.SerializeList("refresh_guards", ref refresh_guard_raw);
			// refreshGuard is set only when exactly one guard arrives. With zero or several guards
			// it is not assigned, so a value from an earlier Serialize call would remain.
			if ((refresh_guard_raw != null) && (refresh_guard_raw.Count == 1)) {
				refreshGuard = refresh_guard_raw[0].offer;
			}
		}
	}

	public sealed class StoreLayoutPrereq : ISerializable
	{
		public string failMessage = null;

		public void Serialize( IStreamSerializer s)
		{
			s.Serialize("fail_msg", ref this.failMessage);
		}
	}

	public sealed class FeaturedOffer : ISerializable
	{
		public StoreLayoutGridContent offer;
		public Offer status;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("offer", ref this.offer);
			s.Serialize("status", ref this.status);
		}
	}


	/// <summary>
	/// One tile of store content. It is used as grid content, as a refresh guard wrapper and inside
	/// FeaturedOffer.
	/// </summary>
	public sealed class StoreLayoutGridContent : ISerializable
	{
		public string symbol;
		public string action_type;
		public ImageRef image;
		public ImageRef image_2;
		public ImageRef image_3;
		public string title;
		public string title_2;
		public string subtitle; // Currency or currency_bundle
		public string subtitle_2; // Currency or currency_bundle
		public string info;
		public string bonus_text;
		public string bonus_text_2;
		public string bonus_text_3;
		public string bonus_text_4;
		public bool locked;
		public StoreLayoutPrereq lock_prereq;
		public ItemBundle bundle;

		public Offer offer;
		public Reward gameItem;

		public CurrencyAmount cost = null;

		/// <summary>
		/// The -1 default is also the value left when the count key is never written.
		/// </summary>
		public int amount = -1; // only if Reward is displayed, showing how many of item is displayed. default is infinite

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.Serialize("type", ref action_type);

			s.Serialize("image", ref image);
			s.Serialize("image_2", ref image_2);
			s.Serialize("image_3", ref image_3);

			s.Serialize("title", ref title);
			s.Serialize("title_2", ref title_2);
			s.Serialize("subtitle", ref subtitle); // Currency or currency_bundle
			s.Serialize("subtitle_2", ref subtitle_2);// Currency or currency_bundle
			s.Serialize("info", ref info);

			s.Serialize("bonus_text", ref bonus_text);
			s.Serialize("bonus_text_2", ref bonus_text_2);
			s.Serialize("bonus_text_3", ref bonus_text_3);
			s.Serialize("bonus_text_4", ref bonus_text_4);

			s.Serialize("item_bundle", ref bundle);
			s.Serialize("offer", ref offer);
			s.Serialize("game_item", ref gameItem);

			s.Serialize("locked", ref locked);
			s.Serialize("cost", ref cost);
			// The wire key "count" fills the field named amount.
			s.Serialize("count", ref amount);
			// lock_prereq is read only when locked is true. locked must therefore be serialized
			// before this line, and an unlocked tile keeps lock_prereq at null.
			if (locked) {
				s.Serialize("lock_prereq", ref lock_prereq);
			}
		}
	}

	public sealed class StoreLayoutGrid : ISerializable
	{
		public string format;
		public StoreClickAction primary_click_action;
		public StoreClickAction secondary_click_action;

		public string primary_click_text;
		public string secondary_click_text;

		public StoreLayoutGridContent primary_content;
		public StoreLayoutGridContent secondary_content;

		/// <summary>
		/// Raw lists from the wire; primary_content and secondary_content are taken from them.
		/// </summary>
		private List<StoreLayoutGridContent> primary_content_raw = null;
		private List<StoreLayoutGridContent> secondary_content_raw = null;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("format", ref this.format);
			s.Serialize("primary_click_action", ref this.primary_click_action);
			s.Serialize("primary_click_text", ref this.primary_click_text);
			s.Serialize("secondary_click_action", ref this.secondary_click_action);
			s.Serialize("secondary_click_text", ref this.secondary_click_text);

			s.SerializeList("primary_content", ref primary_content_raw);
			s.SerializeList("secondary_content", ref secondary_content_raw);

			// Each content field takes the lone element only when its list has exactly one entry.
			// An empty list, a longer list or a missing list leaves the field unassigned.
			if ((primary_content_raw != null) && (primary_content_raw.Count == 1)) {
				primary_content = primary_content_raw[0];
			}
			if ((secondary_content_raw != null) && (secondary_content_raw.Count == 1)) {
				secondary_content = secondary_content_raw[0];
			}
		}
	}

	public sealed class StoreClickAction : ISerializable
	{
		public string action;
		public string target;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("action", ref this.action);
			s.Serialize("target", ref this.target);
		}
	}

	public sealed class StoreFronts : ISerializable
	{
		public string name;
		public string symbol;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("name", ref this.name);
			s.Serialize("symbol", ref this.symbol);
		}
	}

	public sealed class ItemBundle : ISerializable
	{
		public float discount;
		public CurrencyAmount cost;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("discount_amount", ref this.discount);
			s.Serialize("cost", ref this.cost);
		}
	}

	public sealed class Offer : ISerializable
	{
		public string currency_bundle;
		public CurrencyAmount cost;

		// All of these are integers,
		// -1 is infinite ("unlimited")
		// anything else is limit
		public int purchase_limit = -1; // The number of times this item may be purchased by any player
		public int view_limit = -1; // The number of times this item may be seen by any player
		public int purchase_avail = -1; // The number of times this item may be purchased by THIS player
		public int view_avail = -1; // The number of times this item may be seen by THIS player

		public Timestamp timeSecondsRemain;
		public Reward gameItem;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("currency_bundle", ref currency_bundle);
			s.Serialize("cost", ref cost);
			s.Serialize("purchase_limit", ref purchase_limit);
			s.Serialize("view_limit", ref view_limit);
			s.Serialize("purchase_avail", ref purchase_avail);
			s.Serialize("view_avail", ref view_avail);
			s.Serialize("game_item", ref gameItem);
			s.SerializeTimestamp("seconds_remain", ref timeSecondsRemain);
		}
	}

	public sealed class CurrencyBundle : ISerializable
	{
		public string symbol;
		public CurrencyAmount[] obtain;

		public string bluesnap_contract_sandbox;
		public string bluesnap_contract_production;
		public string productid_ios_sandbox;
		public string productid_ios_production;
		public string productid_am_production;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.SerializeArray("obtain", ref obtain);
			s.Serialize("bluesnap_contract_sandbox", ref bluesnap_contract_sandbox);
			s.Serialize("bluesnap_contract_production", ref bluesnap_contract_production);
			s.Serialize("productid_ios_sandbox", ref productid_ios_sandbox);
			s.Serialize("productid_ios_production", ref productid_ios_production);
			s.Serialize("productid_am_production", ref productid_am_production);
		}

		/// <summary>
		/// Returns true when any obtain entry has currency "premium_purchasable" and an amount at
		/// or above the request. With obtain holding premium_purchasable 500, a request of 300
		/// gives true and 600 gives false. Entries of other currencies never count. Array.Find
		/// throws if obtain is null.
		/// </summary>
		public bool AdequateDilithium(int amount)
		{
			return ( null != System.Array.Find(obtain, delegate (CurrencyAmount ca) {
				return ( ca.currency_type == "premium_purchasable" && ca.amount >= amount );
			}) );
		}
	}

	public sealed class CurrencyAmount : ISerializable
	{
		public string currency_type; // So far: real_money, faction_reputation, pvp_reputation, researcher, dilithium
		public int amount;

		/// <summary>
		/// A new instance starts with amount 0 and currency type "Nonpremium" before Serialize
		/// fills it.
		/// </summary>
		public CurrencyAmount() {
			amount = 0;
			currency_type = "Nonpremium";
		}

		public void Serialize(IStreamSerializer s)
		{
			// The wire key "currency" maps to currency_type, which AdequateDilithium compares
			// against "premium_purchasable".
			s.Serialize("currency", ref currency_type);
			s.Serialize("amount", ref amount);
		}
	}
}
