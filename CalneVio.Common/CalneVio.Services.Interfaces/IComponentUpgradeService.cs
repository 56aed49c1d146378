namespace CalneVio.Services.Interfaces
{
    /// <summary>Upgrades a component of the suite from an installer at a URL.</summary>
    public interface IComponentUpgradeService
    {
        bool UpgradeComponent(string componentName, string installerUrl);
    }
}
