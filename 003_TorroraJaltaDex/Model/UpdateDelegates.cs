/*
 * Declares callback signatures for reporting install progress, install completion and an available
 * update, each passing one argument object.
 */
using CalneVio.Common;
using Torrora.Common.Utilities;

namespace CalneVio.AutoUpdate.Model
{
    public delegate void InstallProgressDelegate(InstallProgress progress);
    public delegate void InstallCompleteDelegate(InstallCompleteArgs args);
    public delegate void UpdateAvailableDelegate(UpdateInfo updateInfo);

}
