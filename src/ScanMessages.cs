/// <summary>
/// Posts a scan of dispute disputeId, ordinary or premium, to scan/do_scan or scan/do_premium_scan;
/// both send only its id.
/// </summary>
public static class ScanMessages
{
	public static void DoScan( int disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "scan/do_scan", success, error, "id", disputeId.ToString() );
	}

	public static void DoPremiumScan( int disputeId, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Post( "scan/do_premium_scan", success, error, "id", disputeId.ToString() );
	}
}
