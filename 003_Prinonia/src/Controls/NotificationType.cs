namespace Prinonia.Controls
{
    /// <summary>
    /// The kind of a notification shown by <see cref="NotificationList"/>; the default template colours items by it.
    /// </summary>
    public enum NotificationType
    {
        Info,
        Information,
        Success,
        OK,
        Warning,
        Attention,
        Alert,
        Error,
        Group
    }
}
