using Microsoft.Practices.Prism.Events;

namespace CalneVio.Common.Events
{
    /// <summary>Published on the UI thread once the application has started.</summary>
    public class ApplicationInitializedEvent : CompositePresentationEvent<VoidType>
    {
    }
}
