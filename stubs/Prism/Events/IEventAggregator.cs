// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Hands out one instance of each event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
