/// <summary>
/// Reads, with Get, the loot preview for a purchase symbol and an item symbol, sending count as a
/// string.
/// </summary>
public static class LootMessages
{
	public static void GetDaboPreviewLoot( string purchaseSymbol, string itemSymbol, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Get( "loot/get_dabo_preview_loot", success, error, "purchase_symbol", purchaseSymbol, "item_symbol", itemSymbol, "count", count.ToString() );
	}
}
