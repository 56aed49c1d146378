// Stand-in for the WiX Burn engine's host: it loads the bootstrapper application from a folder through
// BootstrapperCore's factory (BootstrapperCore.config names the assembly), as Burn does, and runs it.
// Usage: BurnHost <folder> [-uninstall] [-quiet|-passive] [PKG_ID=bundled[:installed] ...] [other arguments for the application]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: BurnHost <folder> [-uninstall] [-quiet|-passive] [PKG_ID=bundled[:installed] ...]");
                return 2;
            }
            string folder = Path.GetFullPath(args[0]);
            // Packages and their installed state come from the arguments, whereas Burn reads
            // packages from the bundle and detects them on the machine. For example, A=2.0:1.0
            // bundles 2.0 with 1.0 installed.
            List<BurnPackage> packages = new List<BurnPackage>();
            foreach (string package in args.Skip(1).Where(a => a.Contains("=")))
            {
                string[] parts = package.Split('=', ':');
                packages.Add(new BurnPackage(parts[0], new Version(parts[1]), parts.Length > 2 ? new Version(parts[2]) : null));
            }
            LaunchAction action = args.Contains("-uninstall") ? LaunchAction.Uninstall : LaunchAction.Install;
            Display display = args.Contains("-quiet") ? Display.None : args.Contains("-passive") ? Display.Passive : Display.Full;

            AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config")
            });
            IBootstrapperApplicationFactory factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap(
                "BootstrapperCore", typeof(BootstrapperApplicationFactory).FullName);
            BurnEngine engine = new BurnEngine(packages);
            Command command = BurnEngine.CreateCommand(action, display, string.Join(" ", args.Skip(1).Where(a => !a.Contains("="))));
            engine.Application = factory.Create(engine, ref command);

            engine.Application.OnStartup();
            engine.WaitForQuit(System.Threading.Timeout.InfiniteTimeSpan);
            engine.Application.OnShutdown();
            return engine.ExitCode;
        }
    }
}
