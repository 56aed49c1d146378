// Stand-in for the WiX Burn engine (IBootstrapperEngine): variables, log, and detect, plan and apply that
// raise the bootstrapper application's callbacks for the packages it is given, one operation at a time
// on the engine's own thread, as Burn does. Installing a package records its bundled version as installed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class BurnEngine : MarshalByRefObject, IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_USEREXIT = unchecked((int)0x80070642);

        private readonly List<BurnPackage> _packages;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Dictionary<string, RequestState> _plan = new Dictionary<string, RequestState>();
        private readonly ManualResetEventSlim _quit = new ManualResetEventSlim();

        public BurnEngine(IEnumerable<BurnPackage> packages)
        {
            _packages = packages.ToList();
            Thread engine = new Thread(() => { foreach (Action work in _work.GetConsumingEnumerable()) work(); }) { IsBackground = true, Name = "Engine" };
            engine.Start();
        }

        public IBootstrapperApplication Application { get; set; }
        public int ExitCode { get; private set; }
        public List<string> LogLines = new List<string>();

        public IEnumerable<BurnPackage> Packages
        {
            get { return _packages; }
        }

        /// <summary>The command line Burn hands to the application.</summary>
        public static Command CreateCommand(LaunchAction action, Display display, string commandLine)
        {
            object command = new Command();
            Set(command, "action", action);
            Set(command, "display", display);
            Set(command, "restart", Restart.Prompt);
            Set(command, "wzCommandLine", commandLine);
            return (Command)command;
        }

        private static void Set(object command, string field, object value)
        {
            typeof(Command).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, value);
        }

        public bool WaitForQuit(TimeSpan timeout)
        {
            return _quit.Wait(timeout);
        }

        public void Detect(IntPtr hwndParent)
        {
            _work.Add(() =>
            {
                Application.OnDetectBegin(_packages.Any(p => p.InstalledVersion != null), _packages.Count);
                foreach (BurnPackage package in _packages)
                {
                    Application.OnDetectPackageBegin(package.Id);
                    PackageState state = package.InstalledVersion == null ? PackageState.Absent : PackageState.Present;
                    if (package.InstalledVersion != null && package.InstalledVersion != package.BundledVersion)
                    {
                        // Another version is installed: a related package that this one upgrades or would downgrade.
                        state = PackageState.Absent;
                        Application.OnDetectRelatedMsiPackage(package.Id, package.ProductCode, true, Engine.VersionToLong(package.InstalledVersion),
                            package.InstalledVersion < package.BundledVersion ? RelatedOperation.MajorUpgrade : RelatedOperation.Downgrade);
                    }
                    Application.OnDetectPackageComplete(package.Id, 0, state);
                }
                Application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            _work.Add(() =>
            {
                _plan.Clear();
                Application.OnPlanBegin(_packages.Count);
                foreach (BurnPackage package in _packages)
                {
                    RequestState requested = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present;
                    Application.OnPlanPackageBegin(package.Id, ref requested);
                    _plan[package.Id] = requested;
                    ActionState execute = requested == RequestState.Absent ? (package.InstalledVersion != null ? ActionState.Uninstall : ActionState.None)
                        : package.InstalledVersion == package.BundledVersion ? ActionState.None : ActionState.Install;
                    Application.OnPlanPackageComplete(package.Id, 0, package.InstalledVersion != null ? PackageState.Present : PackageState.Absent, requested, execute, ActionState.None);
                }
                Application.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            _work.Add(() =>
            {
                int status = 0;
                Application.OnApplyBegin();
                Application.OnCacheBegin();
                // Caching raises only these two callbacks, without the per-package acquire and
                // verify callbacks Burn raises.
                Application.OnCacheComplete(0);
                Application.OnExecuteBegin(_plan.Count);
                int done = 0;
                foreach (BurnPackage package in _packages.Where(p => _plan.ContainsKey(p.Id)))
                {
                    bool remove = _plan[package.Id] == RequestState.Absent;
                    Application.OnExecutePackageBegin(package.Id, true);
                    if (Application.OnExecuteMsiMessage(package.Id, InstallMessage.ActionStart, 0, (remove ? "Removing " : "Installing ") + package.Id, 0, new string[0], 0) == Result.Cancel
                        || Application.OnExecuteProgress(package.Id, 100, ++done * 100 / _plan.Count) == Result.Cancel)
                    {
                        status = E_USEREXIT;
                        Application.OnExecutePackageComplete(package.Id, status, ApplyRestart.None, 0);
                        break;
                    }
                    package.InstalledVersion = remove ? null : package.BundledVersion;
                    Application.OnExecutePackageComplete(package.Id, 0, ApplyRestart.None, 0);
                }
                Application.OnExecuteComplete(status);
                Application.OnApplyComplete(status, ApplyRestart.None);
            });
        }

        public void Quit(int dwExitCode)
        {
            ExitCode = dwExitCode;
            _quit.Set();
        }

        public void Log(LogLevel level, string wzMessage)
        {
            lock (LogLines)
            {
                LogLines.Add(wzMessage);
            }
            // Every message is kept and printed whatever its level; Burn writes it to the bundle's
            // log file.
            Console.WriteLine("[{0}] {1}", level, wzMessage);
        }

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = _packages.Count;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            object value;
            lock (_variables)
            {
                _variables.TryGetValue(wzVariable, out value);
            }
            long number = 0;
            pllValue = value is long ? (long)value : value is string && long.TryParse((string)value, out number) ? number : 0;
            return value == null ? E_NOTFOUND : 0;
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value;
            lock (_variables)
            {
                _variables.TryGetValue(wzVariable, out value);
            }
            if (value == null)
            {
                return E_NOTFOUND;
            }
            string text = value.ToString();
            if (pcchValue <= text.Length)
            {
                pcchValue = text.Length + 1;
                return E_MOREDATA;
            }
            char[] chars = (text + "\0").ToCharArray();
            Marshal.Copy(chars, 0, wzValue, chars.Length);
            pcchValue = text.Length;
            return 0;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            object value;
            lock (_variables)
            {
                _variables.TryGetValue(wzVariable, out value);
            }
            pqwValue = value is long ? (long)value : 0;
            return value == null ? E_NOTFOUND : 0;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            lock (_variables)
            {
                _variables[wzVariable] = llValue;
            }
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            lock (_variables)
            {
                _variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
            }
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            SetVariableNumeric(wzVariable, qwValue);
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string formatted = wzIn;
            lock (_variables)
            {
                foreach (KeyValuePair<string, object> variable in _variables)
                {
                    // Replaces only [name] for variables set through this engine. Burn's formatter
                    // also resolves built-in variables and escapes such as [\[], which
                    // EscapeString produces here but this method leaves as they are.
                    formatted = formatted.Replace("[" + variable.Key + "]", variable.Value.ToString());
                }
            }
            return Copy(formatted, wzOut, ref pcchOut);
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return Copy(wzIn.Replace("[", "[\\[]").Replace("]", "[\\]]"), wzOut, ref pcchOut);
        }

        private static int Copy(string text, StringBuilder output, ref int capacity)
        {
            if (capacity <= text.Length)
            {
                capacity = text.Length + 1;
                return E_MOREDATA;
            }
            output.Clear().Append(text);
            capacity = text.Length;
            return 0;
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            long number;
            // Treats the whole condition as one variable name and is true only when that
            // variable's numeric value is non-zero. Burn parses a full condition language with
            // operators such as AND, OR, NOT and comparisons.
            pf = GetVariableNumeric(wzCondition.Trim(), out number) == 0 && number != 0;
        }

        public int Elevate(IntPtr hwndParent)
        {
            // Reports success without launching an elevated engine process, as Burn would.
            return 0;
        }

        public void CloseSplashScreen()
        {
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            // Burn starts the executable approved under this id instead of throwing.
            throw new NotSupportedException("The stand-in engine has no approved executables.");
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            pnResult = 0;
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            pnResult = 0;
        }

        /// <summary>
        /// This method and the two after it ignore their arguments; Burn keeps the given source or
        /// update for later acquisition.
        /// </summary>
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
        }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
