/*
 * Checks that cancelling the cannot-exit notice calls its dismiss action and raises OnFinished
 * once, while Abort raises OnFinished again without dismissing.
 */
using CalneVio.Shell.Dialogs;
using Xunit;

namespace CalneVio.Shell.Tests
{
    public class ExitFlowTests
    {
        [Fact]
        public void CancellingTheCannotExitNoticeDismissesItAndAbortingFinishesIt()
        {
            int dismissed = 0, finished = 0;
            var notice = new DesktopCannotExitViewModel("A backup is running", () => dismissed++);
            notice.OnFinished += (s, e) => finished++;

            notice.OnCancel.Execute(null);
            Assert.Equal(1, dismissed);
            Assert.Equal(1, finished);

            notice.Abort();
            Assert.Equal(1, dismissed);
            Assert.Equal(2, finished);
        }
    }
}
