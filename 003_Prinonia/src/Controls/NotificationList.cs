/*
 * A WPF control that holds notifications in an observable collection and shows, hides or expires
 * them through a one-second dispatcher timer. AddNotification either increments the last item when
 * the new text repeats it, or appends a new text item and then tries to fold a repeating pair into
 * a group item. When the list goes from empty to non-empty, it raises HasNotificationsAvailable,
 * switches to the "Visible" state and starts the timer. Each tick drops expired items, and once
 * the list empties it switches to "Invisible" and stops the timer. Loaded and Unloaded start and
 * stop the same timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Prinonia.Controls
{
    /// <summary>
    /// Lists <see cref="NotificationItem"/>s, supporting grouping of identical notifications.
    /// </summary>
    [TemplateVisualState(Name = "Initial", GroupName = "VisibilityStates")]
    [TemplateVisualState(Name = "Visible", GroupName = "VisibilityStates")]
    [TemplateVisualState(Name = "Invisible", GroupName = "VisibilityStates")]
    public class NotificationList : Control
    {
        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(NotificationList), new PropertyMetadata(null));

        /// <summary>
        /// The key is internal, so code outside this assembly can read the collection through
        /// NotificationsProperty but cannot replace it.
        /// </summary>
        internal static readonly DependencyPropertyKey NotificationsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Notifications), typeof(ObservableCollection<NotificationItem>), typeof(NotificationList), new FrameworkPropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="Notifications"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NotificationsProperty = NotificationsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="HasNotificationsAvailable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasNotificationsAvailableProperty = DependencyProperty.Register(nameof(HasNotificationsAvailable), typeof(bool), typeof(NotificationList), new PropertyMetadata(false));

        private DispatcherTimer _internalTimer;

        static NotificationList()
        {
            // Points the default style key at this type, so the control picks up the style defined
            // for NotificationList.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationList), new FrameworkPropertyMetadata(typeof(NotificationList)));
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display each item.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Contains the notifications added with <see cref="AddNotification"/>.
        /// </summary>
        public ObservableCollection<NotificationItem> Notifications => (ObservableCollection<NotificationItem>)GetValue(NotificationsProperty);

        /// <summary>
        /// Gets whether there are notifications available to be displayed.
        /// </summary>
        public bool HasNotificationsAvailable
        {
            get { return (bool)GetValue(HasNotificationsAvailableProperty); }
            set { SetValue(HasNotificationsAvailableProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationList"/>.
        /// </summary>
        public NotificationList()
        {
            SetValue(NotificationsPropertyKey, new ObservableCollection<NotificationItem>());

            // Ticks every second at Background priority on the dispatcher that was current when
            // the control was built.
            _internalTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, Callback, Dispatcher.CurrentDispatcher);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // Design-time samples use a 365-day duration so the timer never expires them in
                // the designer.
                AddNotification(NotificationType.Info, "An example notification", TimeSpan.FromDays(365));
                AddNotification(NotificationType.Warning, "Watch out, something unexpected happened", TimeSpan.FromDays(365));
                AddNotification(NotificationType.Error, "Uh oh! This is not good!", TimeSpan.FromDays(365));
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                VisualStateManager.GoToState(this, "Initial", true);
            }
            // Items added before the control loaded have not been ticking, so the timer is started
            // here.
            if (Notifications.Count > 0)
            {
                _internalTimer.Start();
            }
        }

        private void Callback(object sender, EventArgs e)
        {
            // Expiry pauses while the pointer is over the list, so nothing disappears under the
            // user.
            if (IsMouseOver) return;
            List<int> indexesToRemove = new List<int>();
            for (int i = 0; i < Notifications.Count; i++)
            {
                // Lifetime runs from LastReceived, so each duplicate or group repeat pushes the
                // expiry forward.
                if (Notifications[i].LastReceived.Add(Notifications[i].Duration) < DateTimeOffset.Now)
                {
                    indexesToRemove.Add(i);
                }
            }
            // Removes from the highest index down, so the indexes still to be removed keep
            // pointing at the right items.
            for (int i = indexesToRemove.Count - 1; i >= 0; i--)
            {
                Notifications.RemoveAt(indexesToRemove[i]);
            }
            if (Notifications.Count == 0)
            {
                HasNotificationsAvailable = false;
                VisualStateManager.GoToState(this, "Invisible", true);
                _internalTimer.Stop();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _internalTimer.Stop();
        }

        /// <summary>
        /// Only text items can match: the type must be equal and the text equal under an invariant,
        /// case-insensitive comparison.
        /// </summary>
        private bool SameNotification(NotificationItem notification, NotificationType type, string text)
        {
            if (notification.NotificationType != type) return false;
            return notification is TextNotificationItem && ((string)notification.Content).Equals(text, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool SameNotification(NotificationItem notification, NotificationItem other)
        {
            if (notification.NotificationType != other.NotificationType) return false;
            return notification is TextNotificationItem && ((string)notification.Content).Equals((string)other.Content, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Adds a new notification to this instance.
        /// </summary>
        /// <param name="type">The type of notification.</param>
        /// <param name="text">The text.</param>
        /// <param name="duration">The duration for which this notification will be displayed.</param>
        public void AddNotification(NotificationType type, string text, TimeSpan duration)
        {
            // An empty list short-circuits the duplicate check below, so the last element is never
            // read from an empty collection.
            bool resetTimer = Notifications.Count == 0;
            if (resetTimer || !SameNotification(Notifications[Notifications.Count - 1], type, text))
            {
                Notifications.Add(new TextNotificationItem(type, text, duration));
                if (Notifications.Count >= 3)
                {
                    NotificationItem notification1 = Notifications[Notifications.Count - 2];
                    NotificationItem notification2 = Notifications[Notifications.Count - 1];
                    // Example: with [G(A,B), A] in the list, adding B gives notification1 = A and
                    // notification2 = B, which match G's members. The two trailing items are
                    // removed and G is incremented.
                    if (Notifications[Notifications.Count - 3].NotificationType == NotificationType.Group)
                    {
                        GroupNotificationItem group = (GroupNotificationItem)Notifications[Notifications.Count - 3];
                        if (SameNotification(notification2, group.GroupedNotifications[1]) && SameNotification(notification1, group.GroupedNotifications[0]))
                        {
                            Notifications.RemoveAt(Notifications.Count - 1);
                            Notifications.RemoveAt(Notifications.Count - 1);
                            group.Increment();
                        }
                    }
                    else if (Notifications.Count >= 4 && SameNotification(notification2, Notifications[Notifications.Count - 3]) && SameNotification(notification1, Notifications[Notifications.Count - 4]))
                    {
                        Notifications.RemoveAt(Notifications.Count - 1);
                        Notifications.RemoveAt(Notifications.Count - 1);
                        Notifications.RemoveAt(Notifications.Count - 1);
                        Notifications.RemoveAt(Notifications.Count - 1);
                        // The group lives as long as the longer of its two members, taken in whole
                        // seconds of TotalSeconds.
                        TimeSpan groupDuration = TimeSpan.FromSeconds(Math.Max(notification1.Duration.TotalSeconds, notification2.Duration.TotalSeconds));
                        // The group is stamped with the later item's LastReceived, so its expiry
                        // continues from the last received member.
                        Notifications.Add(new GroupNotificationItem(notification1, notification2, notification2.LastReceived, groupDuration));
                    }
                }
            }
            else
            {
                // A repeat of the last item raises its count and LastReceived, and takes the new
                // duration in place of the old one.
                Notifications[Notifications.Count - 1].Increment();
                Notifications[Notifications.Count - 1].Duration = duration;
            }
            // Only the transition from empty changes the visual state and starts the timer; later
            // additions rely on the timer already running.
            if (resetTimer)
            {
                HasNotificationsAvailable = true;
                VisualStateManager.GoToState(this, "Visible", true);
                _internalTimer.Start();
            }
        }
    }
}
