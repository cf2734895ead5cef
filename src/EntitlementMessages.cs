
/// <summary>
/// Asks for an entitlement refresh through SendAndGetLast with null callbacks.
/// </summary>
public static class EntitlementMessages
{
	public static void RefreshEntitlements()
	{
		NetMsg.SendAndGetLast( "entitlement/refresh", false, null, null );			
	}
}
