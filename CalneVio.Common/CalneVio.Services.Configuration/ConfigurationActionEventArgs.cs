/*
 * Event data naming the configuration action taken; the value is fixed at construction.
 */
using System;

namespace CalneVio.Services.Configuration
{
    public class ConfigurationActionEventArgs : EventArgs
    {
        public ConfigurationActionEventArgs(ConfigurationAction action)
        {
            Action = action;
        }

        public ConfigurationAction Action { get; private set; }
    }
}
