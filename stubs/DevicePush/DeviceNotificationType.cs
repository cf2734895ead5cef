// Stand-in for the DevicePush notification plug-in (see README): the kinds of device notification.
namespace DevicePush
{
    public enum DeviceNotificationType { Local, Remote }
}
