// Stand-in for IVC.NotifyBox: a notification bubble shown over an area of the screen for a while.
// No user sees a screen here: Show writes the notification to the console and returns at once.
using System;

namespace IVC.NotifyBox.ViewModel.Enums
{
    public enum NotificationIcon { Warning, Error }

    public enum NotificationDuration { ShortDuration, Medium, Long }
}

namespace IVC.NotifyBox
{
    using IVC.NotifyBox.ViewModel.Enums;

    /// <summary>One notification as it is shown.</summary>
    public class Notification
    {
        public Notification(string title, string message, NotificationIcon icon, NotificationDuration duration, System.Drawing.Rectangle area)
        {
            Title = title;
            Message = message;
            Icon = icon;
            Duration = duration;
            Area = area;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public NotificationIcon Icon { get; private set; }
        public NotificationDuration Duration { get; private set; }
        public System.Drawing.Rectangle Area { get; private set; }

        public override string ToString()
        {
            return "[NotifyBox " + Icon + ", " + Duration + "] " + Title + ": " + Message.Replace("\n", " ").Replace("\t", " ");
        }
    }
}

namespace IVC.NotifyBox.Controls
{
    using IVC.NotifyBox.ViewModel.Enums;

    public static class NotifyBox
    {
        /// <summary>Shows the notification over the area given; does not wait for it.</summary>
        public static void Show(string title, string message, NotificationIcon icon, NotificationDuration duration, System.Drawing.Rectangle area)
        {
            Console.WriteLine(new Notification(title, message, icon, duration, area));
        }
    }
}
