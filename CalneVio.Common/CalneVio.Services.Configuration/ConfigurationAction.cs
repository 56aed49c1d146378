namespace CalneVio.Services.Configuration
{
    public enum ConfigurationAction
    {
        /// <summary>A setting was changed.</summary>
        Set,
        /// <summary>The configuration was saved.</summary>
        Save
    }
}
