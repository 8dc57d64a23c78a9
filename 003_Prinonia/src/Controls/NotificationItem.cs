using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prinonia.Controls.Annotations;

namespace Prinonia.Controls
{
    /// <summary>
    /// The base class for all notification items.
    /// </summary>
    public abstract class NotificationItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="content">The content.</param>
        /// <param name="count">The number of notifications contained in this instance.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        protected NotificationItem(NotificationType type, object content, int count, DateTimeOffset timestamp, TimeSpan duration)
        {
            NotificationType = type;
            Content = content;
            // Zero or a negative count is stored as 1. HasDuplicates is not derived from this
            // count; only Increment sets it.
            Count = Math.Max(1, count);
            // A new item starts with its first and last receipt at the same moment.
            FirstReceived = timestamp;
            LastReceived = timestamp;
            Duration = duration;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="content">The content.</param>
        /// <param name="count">The number of notifications contained in this instance.</param>
        protected NotificationItem(NotificationType type, object content, int count) : this(type, content, count, DateTimeOffset.Now, TimeSpan.FromSeconds(3))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="content">The content.</param>
        protected NotificationItem(NotificationType type, object content) : this(type, content, 1, DateTimeOffset.Now, TimeSpan.FromSeconds(3))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationItem"/>.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="content">The content.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        protected NotificationItem(NotificationType type, object content, TimeSpan duration) : this(type, content, 1, DateTimeOffset.Now, duration)
        {
        }

        /// <summary>
        /// Gets the notification type.
        /// </summary>
        public NotificationType NotificationType { get; }

        /// <summary>
        /// Get the notification content.
        /// </summary>
        public object Content { get; }

        /// <summary>
        /// Gets the number of notifications contained in this instance.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the date and time this notification was received for the first time.
        /// </summary>
        public DateTimeOffset FirstReceived { get; }

        /// <summary>
        /// Gets the date and time this notification was received for the last time.
        /// </summary>
        public DateTimeOffset LastReceived { get; private set; }

        /// <summary>
        /// Gets the duration for which this notification will be displayed.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets whether this notification has received one or more duplicates.
        /// </summary>
        public bool HasDuplicates { get; private set; }

        /// <summary>
        /// Increments this <see cref="NotificationItem"/> when receiving a new duplicate notification.
        /// </summary>
        /// <remarks>You should not need to call this yourself, it's done by <see cref="NotificationList"/> automatically.</remarks>
        public void Increment()
        {
            // NotificationList measures expiry from LastReceived, so refreshing it here restarts
            // the display time on every duplicate.
            LastReceived = DateTimeOffset.Now;
            Count += 1;
            // HasDuplicates changes only once, from false to true. Its change is raised only on
            // that transition; after it, Count is at least 2.
            if (!HasDuplicates)
            {
                HasDuplicates = Count > 1;
                OnPropertyChanged(nameof(HasDuplicates));
            }
            // Count and LastReceived are raised on every call so that bound views show the new
            // total and time.
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(LastReceived));
        }

        /// <inheritdoc />
        public override string ToString() => $"{Content} (x{Count}, received: {LastReceived})";

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with the specified parameters.
        /// </summary>
        /// <param name="propertyName">The name of the property to trigger the event for. Defaults to the calling property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
