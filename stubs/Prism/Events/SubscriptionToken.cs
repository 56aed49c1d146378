// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Identifies a subscription, to unsubscribe it.</summary>
    public class SubscriptionToken
    {
    }
}
