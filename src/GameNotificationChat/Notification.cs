/*
 * Routes server push notices by their context string to the client action each one needs, and
 * schedules local reminders for the monthly card. ProcessReceived compares msg.context against the
 * constants one by one and runs only the first branch that matches. Most branches hand off to
 * refresh calls on other message classes. Some check the parameter count first and only log an
 * error when it is wrong, and several build popups whose text comes from the notice or from server
 * config. UpdateMonthlyCardNotifications clears the two reminder ids, asks the server for the card
 * windows and reschedules at most one reminder of each kind.
 */
using TalreRia;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GameNotificationChat
{
/// <summary>
/// Static entry points with no state of their own: ProcessReceived handles each delivered notice,
/// ProcessError handles failure text, and UpdateMonthlyCardNotifications can also be called
/// directly.
/// </summary>
public static class Notification
{
    /// <summary>
    /// Context strings sent by the server. A notice reaches a branch only when its context compares
    /// equal to one of these, so changing a value stops that notice from being handled.
    /// </summary>
    public const String NoteTypeMailboxUpdate = "MAILBOX.UPDATE";
	public const String NoteTypeFleetUpdate = "FLEET.UPDATE";
	public const String NoteTypeFleetBattleUpdate = "FLEET.UPDATE.BATTLE";
	public const String NoteTypeFleetBattleFriendlyUpdate = "FLEET.UPDATE.BATTLE.FRIENDLY";
	public const String NoteTypeEntitlementUpdate = "ENTITLEMENT.UPDATE";
	public const String NoteTypeGameItemIssued = "GAME_ITEM.ISSUED";
    public const String NoteTypeGameRewardIssued = "GAME_REWARD.ISSUED";
	public const String NoteTypeLocationChanged = "DBENGINE.LOCATIONUPDATE";
	public const String NoteTypeFriendChanged = "DBENGINE.FRIENDUPDATE";
    public const String NoteTypeTutorialCommands = "TUTORIAL.CMDS";
    public const String NoteTypeCommerceProvision = "COMMERCE.PROVISION";
    public const String NoteTypeTest = "TEST.NOTIFICATION";
    public const String NoteTypeSystemMsg = "DBENGINE.SYSTEM.MSG";
    public const String NoteTypeRelegationSoonMsg = "DBENGINE.LEAGUE.RELSOON";
    public const String NoteTypePvpLost = "STT.PVPLOST";
    public const String NoteTypeMontlyCardUpdate = "STT.MONTHLYCARD.UPDATE";
    public const String NoteTypeCampaign = "DBENGINE.CAMPAIGN.MSG";
    public const String NoteTypeRestartOnResume = "DBENGINE.RESTARTONRESUME";
    public const String NoteTypeRestartNow = "DBENGINE.RESTARTNOW";

    public static void ProcessReceived(MonoBehaviour owner, NotificationMsg msg)
    {
		// A notice without a context is dropped silently, and so is one whose context matches none
		// of the branches below.
		if (msg.context != null)
		{
            if (string.Compare(msg.context, NoteTypeMailboxUpdate) == 0)
            {
                // Only the counts are refreshed; the notice's message and parameters are not read.
                MailboxMessages.RefreshCounts();
            }
            else if (string.Compare(msg.context, NoteTypeTutorialCommands) == 0)
            {
                // Tutorial commands need at least one parameter. The full message, the key and the
                // whole parameter array are passed on together to the TutorialManager instance.
                if (msg.messageParams != null && msg.messageParams.Length > 0)
                {
                    SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.ReceiveCommands(msg.messageFull, msg.messageKey, msg.messageParams);
                }
                else
                {
                    Debug.LogError("GameChat - " + NoteTypeTutorialCommands + " Error: Bad Message Params: " + msg.messageParams);
                }
            }
            else if (string.Compare(msg.context, NoteTypeGameRewardIssued) == 0)
            {
                // Currency is refreshed first, and inventory only inside its success callback, so
                // the two requests run in sequence. A failed currency refresh leaves inventory
                // unrefreshed, and both failure callbacks ignore the response.
                CommerceMessages.RefreshPlayerCurrency(
                    (NetMsg.Response r) =>
                    {
                        // after currency refresh, refresh inventory
                        CommerceMessages.RefreshPlayerInventory(
                        (NetMsg.Response r2) =>
                        {
                            // Nothing really
                        },
                        (NetMsg.Response r2) =>
                        {
                            // Nothing really
                        }
                        );
                        // Nothing really
                    },
                    (NetMsg.Response r) =>
                    {
                        // Nothing really
                    });
            }
            else if (string.Compare(msg.context, NoteTypeCommerceProvision) == 0)
            {
                // Send RMT response here
                TalreRia.CommerceInfo.RMTComplete();
            }
            else if (string.Compare(msg.context, NoteTypeFleetBattleUpdate) == 0)
            {
                // A battle update must carry exactly one parameter, which is passed through
                // unchanged; zero parameters, or two or more, only log an error.
                if (msg.messageParams != null && msg.messageParams.Length == 1)
                {
                    Fleet.FleetInfo.NotifyFleetBattle(msg.messageParams[0]);
                }
                else
                {
                    Debug.LogError("GameChat - " + NoteTypeFleetBattleUpdate + " Error: Bad Message Params: " + msg.messageParams);
                }
            }
            else if (string.Compare(msg.context, NoteTypeFleetBattleFriendlyUpdate) == 0)
            {
                // A friendly battle update must carry exactly two parameters, which are passed on
                // in the order received.
                if (msg.messageParams != null && msg.messageParams.Length == 2)
                {
                    Fleet.FleetInfo.NotifyFleetBattleFriendly(msg.messageParams[0], msg.messageParams[1]);
                }
                else
                {
                    Debug.LogError("GameChat - " + NoteTypeFleetBattleFriendlyUpdate + " Error: Bad Message Params: " + msg.messageParams);
                }
            }
            else if (string.Compare(msg.context, NoteTypeFleetUpdate) == 0)
            {
                // Refresh Fleet
                FleetMessages.RefreshFleet();
            }
            else if (string.Compare(msg.context, NoteTypeEntitlementUpdate) == 0)
            {
                // Entitlements are fetched again in full; nothing from the notice is used.
                EntitlementMessages.RefreshEntitlements();
            }
            else if (string.Compare(msg.context, NoteTypeGameItemIssued) == 0)
            {
                // This is the same currency-then-inventory chain as for a reward notice, so item
                // and reward notices have the same effect on the client.
                CommerceMessages.RefreshPlayerCurrency(
                    (NetMsg.Response r) =>
                    {
                        // after currency refresh, refresh inventory
                        CommerceMessages.RefreshPlayerInventory(
                        (NetMsg.Response r2) =>
                        {
                            // Nothing really
                        },
                        (NetMsg.Response r2) =>
                        {
                            // Nothing really
                        }
                        );
                        // Nothing really
                    },
                    (NetMsg.Response r) =>
                    {
                        // Nothing really
                    });
            }
			else if (msg.context == NoteTypeLocationChanged)
			{
				// The location player list is requested again; the notice's message and parameters
				// are not read.
				LocationMessage.GetLocationPlayers(5);
			}
			else if (msg.context == NoteTypeFriendChanged)
			{
				// A friend change refreshes the friends-and-blocked lists and then the location
				// players. The location request is not chained to the friends callback, so it is
				// issued whatever the friends reply turns out to be.
				FriendMessages.GetFriendsAndBlocked(
				response => 
				{
					// Should be nothing to do here, the GetFriendsAndBlocked function will issue the event when needed
				},
				response => 
				{
					// Nothing really
				}
				);

				LocationMessage.GetLocationPlayers(5);
			}

            else if (string.Compare(msg.context, NoteTypeTest) == 0)
            {
                // This branch is a timing probe. It prepends 10,000 dots and then 10,000 copies of
                // the digit 1 to the message, logs how long that took and discards the result.
                DateTime start = DateTime.Now;

                UnityEngine.Debug.Log(String.Format("Begin TEST processing {0}", start));

                StringBuilder sb = new StringBuilder(msg.messageFull);

                // Each insert at index 0 shifts the whole buffer, so the work grows with the
                // square of the count.
                for (Int64 i = 0; i < 10000; i++)
                {
                    sb.Insert(0, ".");
                }

                for (Int64 i = 0; i < 10000; i++)
                {
                    sb.Insert(0, 1);
                }

                DateTime end = DateTime.Now;

                TimeSpan span = end - start;

                UnityEngine.Debug.Log(string.Format("End TEST processing, elapsed = {0}", span));
            }
            else if (string.Compare(msg.context, NoteTypeSystemMsg) == 0)
            {
                // The popup body is the raw notice text, while the title is a localized lookup and
                // the button label is a fixed string.
                ConfirmationPopupPanel.Build()
                    .Title(LanguageManager.Get("SystemMessage"))
                    .Message(msg.messageFull)
                    .UseBigConfirm(true)
                    .ConfirmText("Continue")
                    .Show();
            }
            else if (string.Compare(msg.context, NoteTypeCampaign) == 0)
            {
                // The title is read from the parameters as a name followed by its value, and every
                // adjacent pair is checked. For ["subject", "Sale", "id", "7"] the title becomes
                // "Sale". If "subject" appears more than once the last match wins, and with fewer
                // than two parameters the title stays string.Empty.
                string subject = string.Empty;
                if (msg.messageParams != null && msg.messageParams.Length > 1)
                {
                    for (int i = 0; i < msg.messageParams.Length - 1; i++)
                    {
                        string name = msg.messageParams[i];
                        string value = msg.messageParams[i + 1];

                        if (name == "subject")
                        {
                            subject = value;
                        }
                    }
                }

                ConfirmationPopupPanel.Build()
                    .Title(subject)
                    .Message(msg.messageFull)
                    .UseBigConfirm(true)
                    .ConfirmText("Continue")
                    .Show();
            }
            else if (string.Compare(msg.context, NoteTypeRelegationSoonMsg) == 0)
            {
                // The popup is shown only when the server config has an enabled relegation_soon
                // definition. Its message becomes the popup title, and nothing from the notice is
                // used.
                if (ConfigFromServer.Instance.platform.notificationDefs.ContainsKey("relegation_soon"))
                {
                    NotificationDef def = (NotificationDef)ConfigFromServer.Instance.platform.notificationDefs["relegation_soon"];
                    if (def.enabled)
                    {
                        NotificationPopupPanel.Build()
                            .Title(def.message)
                            .Show();
                    }
                }
            }
            else if (string.Compare(msg.context, NoteTypePvpLost) == 0)
            {
                if (ConfigFromServer.Instance.platform.notificationDefs.ContainsKey("pvp_lost_2"))
                {
                    NotificationDef def = (NotificationDef)ConfigFromServer.Instance.platform.notificationDefs["pvp_lost_2"];
                    if (def.enabled)
                    {
                        // The second parameter fills the {0} placeholder of the configured
                        // message, so "Lost to {0}" with parameters ["x", "Rival"] gives the title
                        // "Lost to Rival". The first parameter is not used.
                        if (msg.messageParams == null || msg.messageParams.Length < 2)
                        {
                            Debug.Log("PvP Lost notification is missing parameters");
                        }
                        else
                        {
                            string message = string.Format(def.message, msg.messageParams[1]);
                            NotificationPopupPanel.Build()
                            .Title(message)
                            .Show();
                        }
                    }
                }
            }
            else if (string.Compare(msg.context, NoteTypeMontlyCardUpdate) == 0)
            {
                // Reminders are rescheduled from fresh server data; the notice's own parameters
                // are not read.
                UpdateMonthlyCardNotifications();
            }
            else if (string.Compare(msg.context, NoteTypeRestartNow) == 0)
            {
                // Show popup with OK button
                ConfirmationPopupPanel.Build()
                    .Title(LanguageManager.Get("SystemMessage"))
                    .Message(LanguageManager.Get("RestartRequired"))
                    .UseBigConfirm(true)
                    .ConfirmText("Continue")
                    .OnConfirm(() =>
                    {
                        // Restart game
                        GameInit.ForceRestart(false);
                    })
                    .Show();
            }
            else if (string.Compare(msg.context, NoteTypeRestartOnResume) == 0)
            {
                // The restart is handed to GameInit without any popup. By contrast, the RESTARTNOW
                // branch above shows a popup and calls ForceRestart only once the player confirms.
                GameInit.RestartOnResume();
            }
        }
	}

	/// <summary>
	/// Only logs the error text; nothing is retried and no state changes.
	/// </summary>
	public static void ProcessError(MonoBehaviour owner, String error)
	{
		Debug.Log("GameChat - Notification Error: " + error);
	}

    /// <summary>
    /// The expire and avail reminders are cleared by id on every call, so a repeat call replaces
    /// them rather than adding more. If both definitions are missing or disabled, the call leaves
    /// none scheduled and sends no request.
    /// </summary>
    public static void UpdateMonthlyCardNotifications()
    {
        // Always remove old ones first
        TalreRia.Notification.RemoveScheduledLocalNotification("STT.MONTHLYCARD.EXPIRE");
        TalreRia.Notification.RemoveScheduledLocalNotification("STT.MONTHLYCARD.AVAIL");

        // notifyE drives renewal reminders from monthlycard_expire_1, and notifyC drives
        // daily-claim reminders from monthlycard_avail_1. Each stays null when its key is absent
        // from the config.
        NotificationDef notifyE = null;
        NotificationDef notifyC = null;
        if (ConfigFromServer.Instance.platform.notificationDefs.ContainsKey("monthlycard_expire_1"))
        {
            notifyE = (NotificationDef)ConfigFromServer.Instance.platform.notificationDefs["monthlycard_expire_1"];
        }

        if (ConfigFromServer.Instance.platform.notificationDefs.ContainsKey("monthlycard_avail_1"))
        {
            notifyC = (NotificationDef)ConfigFromServer.Instance.platform.notificationDefs["monthlycard_avail_1"];
        }

        // No notifications if both are disabled
        if ((notifyE != null && notifyE.enabled) || (notifyC != null && notifyC.enabled))
        {
            // We don't want to schedule more than one of each
            int numRenewals = 0;
            // Both counters are captured by the response callback and cap each loop at one
            // reminder. Once a counter is set, later list entries are skipped.
            int numCollects = 0;

            // The request is sent only when at least one definition is enabled. Each definition is
            // checked again inside the callback, so a disabled one schedules nothing.
            NetMsg.Send("notification/monthly_card_info", false,
                response =>
                {
                    // now and both noon values are in local time. The server's open and close
                    // fields are milliseconds since the Unix epoch in UTC and are converted to
                    // local time before every comparison.
                    DateTime now = DateTime.Now;
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                    // The reply is parsed as a JSON object. renewals and dailies must be lists of
                    // objects with integer open and close fields; the casts throw if the shape
                    // differs.
                    Dictionary<string, object> data = MiniJSON.Json.Deserialize(response.rawRequest.text) as Dictionary<string, object>;

                    // These are the fallback targets, noon today and noon tomorrow, used when a
                    // window is already open.
                    DateTime noon = DateTime.Today;
                    noon = noon.AddHours(12);
                    DateTime tomorrowNoon = noon.AddDays(1);

                    // Renewals
                    if (notifyE != null && notifyE.enabled)
                    {
                        var rs = (List<object>)data["renewals"];

                        // Entries are taken in list order. The first one whose close time is still
                        // ahead gets the reminder, and entries that have already closed are
                        // skipped.
                        for (int i = 0; i < rs.Count; i++)
                        {
                            if (numRenewals == 0)
                            {
                                var d = (Dictionary<string, object>)rs[i];
                                Int64 ms = (Int64)d["close"];

                                // Only care about upcoming ones
                                var epochTime = epoch.AddMilliseconds(ms);
                                var t = epochTime.ToLocalTime();
                                if (DateTime.Compare(t, now) > 0)
                                {
                                    ms = (Int64)d["open"];
                                    TimeSpan diff;
                                    var epochTime2 = epoch.AddMilliseconds(ms);
                                    var t2 = epochTime2.ToLocalTime();
                                    // By default the reminder fires when the window opens; for
                                    // example, an opening at 18:00 with now at 15:00 gives a delay
                                    // of 3 hours.
                                    diff = t2 - now;

                                    // If the window is already open, the reminder moves to the
                                    // next noon. At 09:00 that is 3 hours away, at noon today; at
                                    // 15:00 it is 21 hours away, at noon tomorrow.
                                    if (DateTime.Compare(t2, now) < 0)
                                    {
                                        if (DateTime.Compare(now, noon) > 0)
                                        {
                                            // After noon, wait until tomorrow
                                            diff = tomorrowNoon - now;
                                        }
                                        else
                                        {
                                            // Before noon, wait until noon
                                            diff = noon - now;
                                        }
                                    }

                                    // TryNotify is given a delay measured from now, not an
                                    // absolute time.
                                    notifyE.TryNotify(diff);
                                    numRenewals++;
                                }
                            }
                        }
                    }

                    if (notifyC != null && notifyC.enabled)
                    {
                        // Daily claims
                        var ds = (List<object>)data["dailies"];
                        // The dailies list gets the same selection and timing as the renewals
                        // loop, using notifyC.
                        for (int i = 0; i < ds.Count; i++)
                        {
                            if (numCollects == 0)
                            {
                                var d = (Dictionary<string, object>)ds[i];
                                Int64 ms = (Int64)d["close"];

                                // Only care about upcoming ones
                                var epochTime = epoch.AddMilliseconds(ms);
                                var t = epochTime.ToLocalTime();
                                if (DateTime.Compare(t, now) > 0)
                                {
                                    ms = (Int64)d["open"];
                                    TimeSpan diff;
                                    var epochTime2 = epoch.AddMilliseconds(ms);
                                    var t2 = epochTime2.ToLocalTime();
                                    diff = t2 - now;
                                    if (DateTime.Compare(t2, now) < 0)
                                    {
                                        if (DateTime.Compare(now, noon) > 0)
                                        {
                                            // After noon, wait until tomorrow
                                            diff = tomorrowNoon - now;
                                        }
                                        else
                                        {
                                            // Before noon, wait until noon
                                            diff = noon - now;
                                        }
                                    }

                                    notifyC.TryNotify(diff);
                                    numCollects++;
                                }
                            }
                        }
                    }
                },
                response =>
                {
                    // On failure only an error is logged, and the reminders removed at the start
                    // stay removed.
                    Debug.LogError("ERROR - monthly_card_info");
                }
                );
        }
    }
}
}
