/*
 * Reads a Windows Installer package's ProductCode through msi.dll and starts msiexec to install a
 * package with a verbose log. QueryProductCode opens the package without looking at what the
 * machine has installed, reads the property into a fixed buffer, and closes the handle whatever
 * the read returns. LaunchInstaller does not wait for msiexec or see how it ends.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace CalneVio.Services.Native
{
    /// <summary>Windows Installer packages: their product code, and their installation.</summary>
    public static class WindowsInstaller
    {
        private const uint ERROR_SUCCESS = 0;

        /// <summary>The package's ProductCode property, or null when it can't be read.</summary>
        public static string QueryProductCode(string packagePath)
        {
            IntPtr product;
            // A non-zero result means the package was not opened, so there is no handle to close.
            if (MsiOpenPackageExW(packagePath, 1 /* MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE */, out product) != ERROR_SUCCESS)
            {
                return null;
            }
            try
            {
                // The size is counted in characters; a braced GUID is 38, and any longer value
                // makes the call fail, giving null.
                uint size = 64;
                StringBuilder value = new StringBuilder((int)size);
                return MsiGetProductPropertyW(product, "ProductCode", value, ref size) == ERROR_SUCCESS ? value.ToString() : null;
            }
            finally
            {
                MsiCloseHandle(product);
            }
        }

        /// <summary>Starts msiexec on the package with verbose logging; false when it can't start.</summary>
        public static bool LaunchInstaller(string packagePath, string logFilePath)
        {
            try
            {
                // The quotes keep paths with spaces as single arguments; true means only that
                // msiexec started.
                Process.Start(new ProcessStartInfo("msiexec.exe", string.Format("/i \"{0}\" /l*v \"{1}\"", packagePath, logFilePath)) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenPackageExW(string szPackagePath, uint dwOptions, out IntPtr hProduct);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductPropertyW(IntPtr hProduct, string szProperty, StringBuilder lpValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);
    }
}
