using System;
using System.Windows.Threading;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Controls a view model from the thread that created it.
    /// </summary>
    public abstract class ControllerBase
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        protected ControllerBase(object viewModel)
        {
            ViewModel = viewModel;
        }

        protected object ViewModel { get; private set; }

        /// <summary>
        /// Runs the handler on the controller's thread: at once when called there, queued otherwise.
        /// </summary>
        protected void InvokeHandler(Action handler, DispatcherPriority priority)
        {
            if (_dispatcher.CheckAccess())
            {
                handler();
            }
            else
            {
                _dispatcher.BeginInvoke(priority, handler);
            }
        }
    }
}
