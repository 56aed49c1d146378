using System.IO;

namespace CalneVio.Common.Constants
{
    public static class AutoLaunchConstants
    {
        /// <summary>The launch agent's list of the programs it starts when a device connects.</summary>
        public static readonly string AutoLaunchConfigFile = Path.Combine(ConstantFolders.ApplicationData.NativePath, "AutoLaunch.xml");
    }
}
