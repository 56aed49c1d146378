/*
 * Starts a component upgrade by building the upgrade wizard view model from the component name and
 * installer URL and calling LaunchWizard on it. Returns true after that call returns, and returns
 * false without doing anything when the URL is null or empty.
 */
using System.Windows;
using CalneVio.Services.Interfaces;
using CalneVio.Shell.ViewModel.ComponentUpgradeWizard;

namespace CalneVio.Shell.Services
{
    /// <summary>
    /// Class for upgrading a component
    /// </summary>
    internal class ComponentUpgradeService : IComponentUpgradeService
    {
        public bool UpgradeComponent(string componentName, string installerUrl)
        {
            if (!string.IsNullOrEmpty(installerUrl))
            {
                ComponentUpgradeWizardViewModel upgradeComponent = new ComponentUpgradeWizardViewModel(componentName, installerUrl);
                upgradeComponent.LaunchWizard();
                return true;
            }

            // Invalid URL
            return false;
        }
    }
}
