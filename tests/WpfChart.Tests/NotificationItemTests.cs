/*
 * Tests how TextNotificationItem counts repeated notifications and which property changes it
 * raises.
 */
using System;
using System.Collections.Generic;
using Prinonia.Controls;
using Xunit;

namespace WpfChart.Tests
{
    public class NotificationItemTests
    {
        [Fact]
        public void IncrementCountsDuplicatesAndRaisesHasDuplicatesOnce()
        {
            var item = new TextNotificationItem(NotificationType.Warning, "Sensor off", 0, DateTimeOffset.Now.AddSeconds(-5), TimeSpan.FromSeconds(3));
            Assert.Equal(1, item.Count);
            DateTimeOffset first = item.LastReceived;

            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            item.Increment();
            item.Increment();

            Assert.Equal(3, item.Count);
            Assert.True(item.HasDuplicates);
            Assert.True(item.LastReceived > first);
            // HasDuplicates is raised only on the first Increment, when Count goes from 1 to 2.
            // Every Increment then raises Count followed by LastReceived.
            Assert.Equal(new[] { "HasDuplicates", "Count", "LastReceived", "Count", "LastReceived" }, raised);
        }
    }
}
