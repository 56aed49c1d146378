// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events); see stubs/Prism in the README.
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>An event of the aggregator.</summary>
    public abstract class EventBase
    {
        /// <summary>The dispatcher of the thread that created the aggregator, for UI-thread subscribers.</summary>
        internal Dispatcher UIDispatcher { get; set; }
    }
}
