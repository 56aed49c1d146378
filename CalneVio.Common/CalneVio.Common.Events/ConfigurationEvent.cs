using CalneVio.Services.Configuration;
using Microsoft.Practices.Prism.Events;

namespace CalneVio.Common.Events
{
    /// <summary>Published when the configuration changes or is saved.</summary>
    public class ConfigurationEvent : CompositePresentationEvent<ConfigurationActionEventArgs>
    {
    }
}
