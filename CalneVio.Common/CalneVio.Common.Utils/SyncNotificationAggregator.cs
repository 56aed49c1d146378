/*
 * Merges the progress messages of concurrent syncs into a single notification. Notify records each
 * message under a key, or drops it once complete, and then Show replaces the notification on
 * display with one built from every recorded sync. The handle that Notify returns drops that sync
 * again. The dictionary and the shown notification change only under one lock on the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities.Notification;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Collapses sync progress notifications into one: the notifier shows a single notification with the
    /// titles of the syncs running and their average progress, replaced as each reports; a sync that
    /// completes leaves it.
    /// </summary>
    public class SyncNotificationAggregator
    {
        /// <summary>
        /// Holds the latest unfinished message for each sync, keyed by its Target or else its
        /// Title. A later message with the same key replaces the earlier one.
        /// </summary>
        private readonly Dictionary<object, SyncProgressNotificationMessage> _syncs = new Dictionary<object, SyncProgressNotificationMessage>();
        private NotificationHandle _shown;

        public INotifier Notifier { get; set; }

        public NotificationHandle Notify(INotificationMessage message)
        {
            // Only sync messages are accepted; any other message type makes this cast throw.
            SyncProgressNotificationMessage sync = (SyncProgressNotificationMessage)message;
            object key = sync.Target ?? sync.Title ?? string.Empty;
            lock (_syncs)
            {
                if (sync.IsComplete)
                {
                    _syncs.Remove(key);
                }
                else
                {
                    _syncs[key] = sync;
                }
                Show();
            }
            // Clearing the handle removes the sync even if it never reported completion.
            return new NotificationHandle(() =>
            {
                lock (_syncs)
                {
                    _syncs.Remove(key);
                    Show();
                }
            });
        }

        private void Show()
        {
            if (_shown != null)
            {
                _shown.Clear();
                _shown = null;
            }
            if (_syncs.Count == 0 || Notifier == null)
            {
                return;
            }
            // Two syncs titled Music and Photos give the title "Music, Photos", with their
            // messages on separate lines. A Target is passed on only while exactly one sync is
            // listed.
            _shown = Notifier.Notify(new NotificationMessage
            {
                Id = NotificationId.SyncProgress,
                Title = string.Join(", ", _syncs.Values.Select(s => s.Title)),
                Message = string.Join("\n", _syncs.Values.Select(s => s.Message)),
                Severity = NotificationSeverity.Informational,
                Target = _syncs.Count == 1 ? _syncs.Values.First().Target : null
            });
        }
    }
}
