/*
 * Checks that the embedded dialog manager merges several observable collections into one dialog
 * list, keeps that list in step when an item is replaced or a collection is cleared, and marks the
 * last dialog as top-most. Collections keep the order in which they were added.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CalneVio.Common.Dialogs;
using CalneVio.Shell.Dialogs;
using CalneVio.Shell.ViewModel;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class DialogTests
    {
        [Fact]
        public void TheEmbeddedDialogsFollowAReplacedOrClearedCollection()
        {
            var manager = new DesktopEmbeddedDialogManager();
            var dialogs = new ObservableCollection<DesktopEmbeddedViewModelBase>();
            var other = new ObservableCollection<DesktopEmbeddedViewModelBase> { new DesktopCannotExitViewModel("Syncing", () => { }) };
            manager.AddDialogCollection(other);
            manager.AddDialogCollection(dialogs);
            var first = new DesktopCannotExitViewModel("A backup is running", () => { });
            var second = new DesktopCannotExitViewModel("A restore is running", () => { });

            dialogs.Add(first);
            // Replacing by index swaps the content in place, so the first dialog never shows up in
            // the merged list.
            dialogs[0] = second;
            Assert.Equal(new[] { other[0], second }, manager.DialogCollection.Select(d => d.Content));
            Assert.True(manager.DialogCollection.Last().IsTopMost);

            dialogs.Clear();
            // Clearing one collection removes only its own dialogs.
            Assert.Equal(new[] { other[0] }, manager.DialogCollection.Select(d => d.Content));
        }
    }
}
