// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events); see stubs/Prism in the README.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Where a subscriber is called.</summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }
}
