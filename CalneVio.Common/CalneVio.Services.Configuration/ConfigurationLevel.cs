namespace CalneVio.Services.Configuration
{
    /// <summary>Whose configuration a setting is in.</summary>
    public enum ConfigurationLevel
    {
        User,
        Device
    }
}
