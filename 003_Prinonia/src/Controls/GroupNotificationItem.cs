using System;
using System.Collections.Generic;

namespace Prinonia.Controls
{
    /// <summary>
    /// A notification item that aggregates multiple notifications.
    /// </summary>
    public class GroupNotificationItem : NotificationItem
    {
        /// <summary>
        /// Initializes a new instance of <see cref="GroupNotificationItem"/>.
        /// </summary>
        /// <param name="notification1">The first notification in the group.</param>
        /// <param name="notification2">The second notification in the group.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        public GroupNotificationItem(NotificationItem notification1, NotificationItem notification2, DateTimeOffset timestamp, TimeSpan duration) : base(NotificationType.Group, new List<NotificationItem> { notification1, notification2 }, 2, timestamp, duration)
        {
        }

        /// <summary>
        /// The notifications contained in this group.
        /// </summary>
        public List<NotificationItem> GroupedNotifications => (List<NotificationItem>) Content;
    }
}
