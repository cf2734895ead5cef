/*
 * Thin wrappers over NetMsg for notification routes: the subscriber details call forwards the
 * caller's callbacks, while the chat refresh uses SendAndGetLast with empty callbacks, discarding
 * both reply and error.
 */
using TalreRia;

internal static class NotificationChatMessages {
    public static void SubscriberDetails (NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
    {
        NetMsg.Send ("notification/subscriber_details", false, success, error);        
    }

    public static void RefreshChatInfo ()
    {
       NetMsg.SendAndGetLast ("notification/refresh_chat", false, (NetMsg.Response response) => { }, (NetMsg.Response response) => { });        
    }
}
