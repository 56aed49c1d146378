/*
 * Empty view model with nothing beyond its base class; the attribute silences the analysis warning
 * about uninstantiated internal classes.
 */
using CalneVio.Common.ViewModel;
using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class SimCardWarningViewModel : ViewModelBase
    {
        public SimCardWarningViewModel()
        {
        }
    }
}
