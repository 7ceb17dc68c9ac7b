// Stand-in for IVC.NotifyBox: a notification bubble shown over an area of the screen for a while.
// No user sees a screen here: Show writes the notification to the console and returns at once.
using System;

namespace IVC.NotifyBox.ViewModel.Enums
{
    public enum NotificationIcon { Warning, Error }

    public enum NotificationDuration { ShortDuration, Medium, Long }
}

namespace IVC.NotifyBox.Controls
{
    using IVC.NotifyBox.ViewModel.Enums;

    public static class NotifyBox
    {
        /// <summary>Shows the notification over the area given; does not wait for it.</summary>
        public static void Show(string title, string message, NotificationIcon icon, NotificationDuration duration, System.Drawing.Rectangle area)
        {
            Console.WriteLine("[NotifyBox " + icon + ", " + duration + "] " + title + ": " + message.Replace("\n", " ").Replace("\t", " "));
        }
    }
}
