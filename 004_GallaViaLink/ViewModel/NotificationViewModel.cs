using System;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// View model for a notification message
    /// </summary>    
    public class NotificationViewModel : ViewModelBase    
    {
        ///<summary>
        /// The notification message
        ///</summary>
        public INotificationMessage Object { get; private set; }

        ///<summary>
        /// The short formated date the notification was shown
        ///</summary>
        public string TimeStampDate
        {
            get
            {
                // Both this and TimeStampTime format with the current culture, so the text varies
                // by locale.
                return Object.TimeStamp.ToShortDateString();
            }
        }

        ///<summary>
        /// The short formated time the notification was shown
        ///</summary>
        public string TimeStampTime
        {
            get
            {
                return Object.TimeStamp.ToShortTimeString();
            }
        }

        ///<summary>
        /// A formatted time and source string
        ///</summary>
        public string TimestampAndDeviceHeader
        {
            get
            {
                // Time comes before date. The device name is appended only when Target is an
                // IDevice, giving "time - date - name".
                string nameString = TimeStampTime + " - " + TimeStampDate;

                IDevice device = Object.Target as IDevice;
                if (device != null)
                {
                    nameString += " - " + device.FriendlyName;
                }

                return nameString;
            }
        }

        ///<summary>
        /// True if the notification message contains extra deatils.
        ///</summary>
        public bool HasDetails
        {
            get
            {
                // Subclasses of DetailedNotificationMessage also count as having details.
                return Object is DetailedNotificationMessage;
            }
        }

        /// <summary>
        /// Returns the message if it is different from the title.
        /// </summary>
        public string SimpleDetailMessage
        {
            get
            {
                // Strings compare by value here. Returning null hides a message that only repeats
                // the title.
                if (Object.Message != Object.Title)
                {
                    return Object.Message;
                }

                return null;
            }
        }

        ///<summary>
        /// Constructor
        ///</summary>
        public NotificationViewModel(INotificationMessage msg)
        {
            // There is no null check, yet every getter dereferences Object, so msg must not be
            // null.
            Object = msg;
        }
    }
}
