/*
 * Requests up to max location players, five by default, from "location/players/{max}" through
 * NetMsg.SendAndGetLast, passing false as its second argument.
 */
namespace TalreRia
{
	internal static class LocationMessage {
		private static NetMsg.CallbackDelegate playersDelegate;
		private static NetMsg.CallbackDelegate playersError;
		
		public static void GetLocationPlayers(int max = 5)
		{
			NetMsg.SendAndGetLast( string.Format("location/players/{0}", max.ToString()), false, response=>
			{
								
			}, response=>
			{
				
			} );
		}
	}

}
