/*
 * Plain holder for one device notification: its id, DevicePush type, alert action, tracking id and
 * custom data, all set by the constructor. The custom-data dictionary is kept by reference, so
 * later changes by the caller show through.
 */
using System.Collections.Generic;
using DevicePush;

namespace TalreRia {
    public class DENotification
    {
        public string id;
        public string alertAction;
        public string trackingId;
        public DeviceNotificationType type;
        public Dictionary <string, object> customData;

        public DENotification(string id, DeviceNotificationType type, string alertAction, string trackingId, Dictionary <string, object> customData)
        {
            this.id = id;
            this.type = type;
            this.alertAction = alertAction;
            this.customData = customData;
            this.trackingId = trackingId;
        }
    }
}
