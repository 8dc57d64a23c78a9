using System;

namespace Prinonia.Controls
{
    /// <summary>
    /// A <see cref="NotificationItem"/> representing a single notification.
    /// </summary>
    public class TextNotificationItem : NotificationItem
    {
        /// <summary>
        /// Initializes a new instance of <see cref="TextNotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="text">The text.</param>
        /// <param name="count">The number of notifications contained in this instance.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        public TextNotificationItem(NotificationType type, string text, int count, DateTimeOffset timestamp, TimeSpan duration) : base(type, text, count, timestamp, duration)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TextNotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="text">The text.</param>
        /// <param name="count">The number of notifications contained in this instance.</param>
        public TextNotificationItem(NotificationType type, string text, int count) : base(type, text, count)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TextNotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="text">The text.</param>
        public TextNotificationItem(NotificationType type, string text) : base(type, text)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TextNotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="text">The text.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        public TextNotificationItem(NotificationType type, string text, TimeSpan duration) : base(type, text, duration)
        {
        }
    }
}
