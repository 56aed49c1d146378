using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn creates this assembly's BootstrapperApplication through BootstrapperCore's factory.
[assembly: BootstrapperApplication(typeof(Bootstrapper.App))]
