using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Bootstrapper.Tests.TestApplication))]

namespace Bootstrapper.Tests
{
    // The installer's App holds WPF types and can't load here: the tests drive its parts through this one.
    public class TestApplication : BootstrapperApplication
    {
        /// <summary>
        /// Nothing runs here; the tests call the detection and reporting parts themselves.
        /// </summary>
        protected override void Run()
        {
        }
    }
}
