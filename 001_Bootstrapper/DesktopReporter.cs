/*
 * Builds a JSON-style report about an install or uninstall run and posts it over HTTP in the
 * background, logging each step to a text file in the temp folder. DoDesktopReporting is the entry
 * point. It builds the report on the caller's thread from the OS version, an id read from the
 * current user's registry and, for each of the four package states present, the planned action,
 * the previous version, the new version from the local machine registry and the engine result from
 * the return-code map. Only the HTTP send runs on a thread-pool thread, and DoDesktopReporting
 * catches every exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Net;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Its inputs are readonly and set once in the constructor, so a report reflects the
    /// return-code map and package state as they stand when DoDesktopReporting builds it.
    /// </summary>
    public class DesktopReporter
    {
        #region | Constructors | 

        /// <summary>
        /// returnCodes maps engine package ids such as PKG_BLEND to their execute result and is
        /// kept by reference, so entries added before DoDesktopReporting runs appear in the report.
        /// packageState may be null, in which case the report holds only the machine fields.
        /// </summary>
        public DesktopReporter(bool isUninstall, Dictionary<string, Result> returnCodes, PackageStateSet packageState)
        {
            m_isUninstall = isUninstall;
            m_retCodes = returnCodes;
            m_packageState = packageState;

            DateTime now = DateTime.Now;
            // Date and time parts are joined without zero padding, so a month of 3 and a minute of
            // 5 appear as 3 and 5. The name has one-second resolution, so reporters created within
            // the same second append to the same file.
            m_logFileName = "galbenixreporting_" + now.Year + "-" + now.Month + "-" + now.Day + "_" + now.Hour + "-" + now.Minute + "-" + now.Second + ".log";
            // The file lives in the current user's temp folder, as returned by Path.GetTempPath.
            m_logFileName = Path.Combine(Path.GetTempPath(), m_logFileName);
        }

        #endregion

        #region | Code | 

        /// <summary>
        /// Opens the file, appends one line and closes it on every call, so nothing stays open
        /// between calls. Any IO exception goes to the caller.
        /// </summary>
        private void Log(string sz)
        {
            using (StreamWriter w = File.AppendText(m_logFileName))
            {
                w.WriteLine("[" + DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString() + "] " + sz);
            }
        }

        /// <summary>
        /// The inner catch logs any failure from building or queueing the report. The outer empty
        /// catch swallows a failure of that Log call itself, so the caller never sees an exception.
        /// </summary>
        public void DoDesktopReporting()
        {
            try
            {
                try
                {
                    DoDesktopReportingInternal();
                }
                catch (Exception e)
                {
                    Log("Unexpected exception: " + e);
                }
            }
            catch
            {
            }
        }

        private void DoDesktopReportingInternal()
        {
            // The report is built here on the caller's thread, so the registry reads and the
            // return-code map are sampled before this method returns. Only the send is deferred.
            string report = BuildDesktopReportingReport();
            // The empty catch keeps any exception from SendReport, including one thrown by its own
            // Log call, out of the thread pool, where an unhandled exception would end the
            // process. Nothing waits for this work item, so it can still be running when the
            // process exits.
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    SendReport(report);
                }
                catch
                {
                }
            });
        }

        private void SendReport(string report)
        {
            try
            {
                // The URL comes from the ReportURL registry value when it is set. Otherwise
                // IsDebug picks the debug or the release address. Each property reopens the
                // registry every time it is read.
                WebRequest wrq = WebRequest.Create(ReportURL ?? (IsDebug ? s_debugURL : s_releaseURL));
                wrq.ContentType = "application/x-www-form-urlencoded";
                wrq.Method = "POST";

                // Create POST data and convert it to a byte array.
                byte[] postBytes = Encoding.ASCII.GetBytes(report);
                // Encoding.ASCII turns every non-ASCII character into '?', so the byte count
                // equals the report's character count. ContentLength has to be set before
                // GetRequestStream is called.
                wrq.ContentLength = postBytes.Length;

                // Write the data to the request stream.
                using (Stream stream = wrq.GetRequestStream())
                {
                    // Disposing the request stream at the end of the using block completes the
                    // request body before GetResponse is called.
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                // Reading response is a huge pain, so I'm going to play it lazy
                // here. If we got an OK back, then I'm just going to treat that
                // as the game, and dump anything else.
                using (HttpWebResponse wrsp = (HttpWebResponse)wrq.GetResponse())
                {
                    // GetResponse raises WebException for error statuses such as 404 or 500, and
                    // the catch below logs those. This check only sees non-200 responses that
                    // don't throw, for example 204.
                    if (wrsp.StatusCode != HttpStatusCode.OK)
                    {
                        Log("ERROR: Could not send installer report -- HTTP status: " + wrsp.StatusCode);
                        // There's not much we can do in this case. Just
                        // dump it.
                    }
                }
            }
            catch (Exception e)
            {
                // Log can throw here too. That exception is caught by the empty catch in the
                // queued work item.
                Log("ERROR: Unexpected exception while sending report -- " + e);
            }
        }

        /// <summary>
        /// Writes one field per line, and every field after the first starts with a comma, so
        /// optional fields can be skipped without breaking the separators. A null value appends
        /// nothing, so a missing id gives "MachineP2PGUID":"".
        /// </summary>
        private string BuildDesktopReportingReport()
        {
            Log("Gathering details...");

            // Stays null if the OS version can't be read, which leaves the MachineOS value empty.
            string machineServerOS = null;
            try
            {
                machineServerOS = Environment.OSVersion.ToString();
            }
            catch (Exception e)
            {
                Log("ERROR: Could not get OS version; message - " + e.Message);
            }

            string ecoId = null;
            // Read from the current user's hive. A missing key, a missing value or a non-string
            // value all leave ecoId null, and the empty catch ignores read errors.
            RegistryKey ecoIdKey = Registry.CurrentUser.OpenSubKey("Software\\ZalroLia\\PeerManager");
            if (ecoIdKey != null)
            {
                try
                {
                    ecoId = ecoIdKey.GetValue("ecoid", null) as string;
                }
                catch
                {
                }
                finally
                {
                    // Closed in finally, so the key is released even when GetValue throws.
                    ecoIdKey.Close();
                }
            }

            // Start building actual JSON text for report
            StringBuilder jsonReport = new StringBuilder();
            // Opens an outer object with a single member whose value is the object filled in
            // below. The final "}}" closes both.
            jsonReport.Append("{\"BlendInstallerReport\":\n{\n");
            jsonReport.Append("\"MachineP2PGUID\":\"");
            jsonReport.Append(ecoId);
            jsonReport.Append("\"\n");
            jsonReport.Append(",\"Timestamp\":\"");
            // Today's local date only, as two-digit month, day and year separated by dashes, with
            // no time of day.
            jsonReport.Append(DateTime.Today.ToString("MM-dd-yy"));
            jsonReport.Append("\"\n");
            jsonReport.Append(",\"MachineOS\":\"");
            jsonReport.Append(machineServerOS);
            jsonReport.Append("\"\n");

            // Do Blend package stuff
            if (m_packageState != null && m_packageState.PkgBlend != null)
            {
                // Uninstall overrides the package state, so every present package is reported as
                // remove. Otherwise OutOfDate maps to update, NotInstalled to newInstall, and any
                // other state to noChange.
                string operation;
                if (m_isUninstall)
                    operation = "remove";
                else if (m_packageState.PkgBlend.Operation == PackageState.OperationType.OutOfDate)
                    operation = "update";
                else if (m_packageState.PkgBlend.Operation == PackageState.OperationType.NotInstalled)
                    operation = "newInstall";
                else
                    operation = "noChange";

                // Taken from the package state rather than the registry. The field is omitted when
                // InstalledVersion is null.
                string prevVersion = null;
                if (m_packageState.PkgBlend.InstalledVersion != null)
                    prevVersion = m_packageState.PkgBlend.InstalledVersion.ToString();

                // Read in the new version directly, since we can't easily upate the PackageState setup...
                string newVersion = null;
                // Read from the local machine hive when the report is built. When this is called
                // from the apply-complete handler, the value is whatever the key holds after the
                // engine ran. If the key is gone, for example after an uninstall, the field is
                // left out.
                RegistryKey newVersionKey = Registry.LocalMachine.OpenSubKey(s_blendInstallationKeyName);
                if (newVersionKey != null)
                {
                    try
                    {
                        newVersion = newVersionKey.GetValue("Version", null) as string;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        newVersionKey.Close();
                    }
                }

                // Package fields are written in this order: new version, previous version, action,
                // return code. Each is written only when it has a value.
                if (newVersion != null)
                {
                    jsonReport.Append(",\"BlendInstallerNewVersion\":\"");
                    jsonReport.Append(newVersion);
                    jsonReport.Append("\"\n");
                }

                if (prevVersion != null)
                {
                    jsonReport.Append(",\"BlendInstallerPreviousVersion\":\"");
                    jsonReport.Append(prevVersion);
                    jsonReport.Append("\"\n");
                }

                if (operation != null)
                {
                    jsonReport.Append(",\"BlendInstallerAction\":\"");
                    jsonReport.Append(operation);
                    jsonReport.Append("\"\n");
                }

                // ContainsKey guards the indexer, which would throw for a package id with no
                // recorded result. The value is written with the enum's ToString, which gives the
                // member name.
                if (m_retCodes.ContainsKey("PKG_BLEND"))
                {
                    jsonReport.Append(",\"BlendInstallerRetCode\":\"");
                    jsonReport.Append(m_retCodes["PKG_BLEND"].ToString());
                    jsonReport.Append("\"\n");
                }
            }

            // The Link, Drivers and CommunicationManager blocks repeat the same steps, each with
            // its own registry key, field prefix and package id.
            if (m_packageState != null && m_packageState.PkgLink != null)
            {
                string operation = null;
                if (m_isUninstall)
                {
                    operation = "remove";
                }
                else
                {
                    if (m_packageState.PkgLink.Operation == PackageState.OperationType.OutOfDate)
                        operation = "update";
                    else if (m_packageState.PkgLink.Operation == PackageState.OperationType.NotInstalled)
                        operation = "newInstall";
                    else
                        operation = "noChange";
                }

                string prevVersion = null;
                if (m_packageState.PkgLink != null && m_packageState.PkgLink.InstalledVersion != null)
                {
                    prevVersion = m_packageState.PkgLink.InstalledVersion.ToString();
                }

                // Read in the new version directly, since we can't easily upate the PackageState setup...
                string newVersion = null;
                RegistryKey newVersionKey = Registry.LocalMachine.OpenSubKey(s_desktopInstallationKeyName);
                if (newVersionKey != null)
                {
                    try
                    {
                        newVersion = newVersionKey.GetValue("Version", null) as string;
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        newVersionKey.Close();
                    }
                }

                if (newVersion != null)
                {
                    jsonReport.Append(",\"LinkInstallerNewVersion\":\"");
                    jsonReport.Append(newVersion);
                    jsonReport.Append("\"\n");
                }

                if (prevVersion != null)
                {
                    jsonReport.Append(",\"LinkInstallerPreviousVersion\":\"");
                    jsonReport.Append(prevVersion);
                    jsonReport.Append("\"\n");
                }

                if (operation != null)
                {
                    jsonReport.Append(",\"LinkInstallerAction\":\"");
                    jsonReport.Append(operation);
                    jsonReport.Append("\"\n");
                }

                if (m_retCodes.ContainsKey("PKG_LINK"))
                {
                    jsonReport.Append(",\"LinkInstallerRetCode\":\"");
                    jsonReport.Append(m_retCodes["PKG_LINK"].ToString());
                    jsonReport.Append("\"\n");
                }
            }

            if (m_packageState != null && m_packageState.PkgDrivers != null)
            {
                string operation = null;
                if (m_isUninstall)
                {
                    operation = "remove";
                }
                else
                {
                    if (m_packageState.PkgDrivers.Operation == PackageState.OperationType.OutOfDate)
                        operation = "update";
                    else if (m_packageState.PkgDrivers.Operation == PackageState.OperationType.NotInstalled)
                        operation = "newInstall";
                    else
                        operation = "noChange";
                }

                string prevVersion = null;
                if (m_packageState.PkgDrivers != null && m_packageState.PkgDrivers.InstalledVersion != null)
                {
                    prevVersion = m_packageState.PkgDrivers.InstalledVersion.ToString();
                }

                // Read in the new version directly, since we can't easily upate the PackageState setup...
                string newVersion = null;
                RegistryKey newVersionKey = Registry.LocalMachine.OpenSubKey(s_driverInstallationKeyName);
                if (newVersionKey != null)
                {
                    try
                    {
                        newVersion = newVersionKey.GetValue("Version", null) as string;
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        newVersionKey.Close();
                    }
                }

                if (newVersion != null)
                {
                    jsonReport.Append(",\"DriversInstallerNewVersion\":\"");
                    jsonReport.Append(newVersion);
                    jsonReport.Append("\"\n");
                }

                if (prevVersion != null)
                {
                    jsonReport.Append(",\"DriversInstallerPreviousVersion\":\"");
                    jsonReport.Append(prevVersion);
                    jsonReport.Append("\"\n");
                }

                if (operation != null)
                {
                    jsonReport.Append(",\"DriversInstallerAction\":\"");
                    jsonReport.Append(operation);
                    jsonReport.Append("\"\n");
                }

                // At most one drivers return code is written. PKG_DRIVERS32 is used when both ids
                // have a result.
                if (m_retCodes.ContainsKey("PKG_DRIVERS32"))        // Note: depends bootstrapper is always 32-bit
                {
                    jsonReport.Append(",\"DriversInstallerRetCode\":\"");
                    jsonReport.Append(m_retCodes["PKG_DRIVERS32"].ToString());
                    jsonReport.Append("\"\n");
                }
                else if (m_retCodes.ContainsKey("PKG_DRIVERS"))        // Note: depends bootstrapper is always 32-bit
                {
                    jsonReport.Append(",\"DriversInstallerRetCode\":\"");
                    jsonReport.Append(m_retCodes["PKG_DRIVERS"].ToString());
                    jsonReport.Append("\"\n");
                }

            }

            // The communication package is reported under the P2P field prefix, with package id
            // PKG_COMM.
            if (m_packageState != null && m_packageState.PkgCommunicationManager != null)
            {
                string operation = null;
                if (m_isUninstall)
                {
                    operation = "remove";
                }
                else
                {
                    if (m_packageState.PkgCommunicationManager.Operation == PackageState.OperationType.OutOfDate)
                        operation = "update";
                    else if (m_packageState.PkgCommunicationManager.Operation == PackageState.OperationType.NotInstalled)
                        operation = "newInstall";
                    else
                        operation = "noChange";
                }

                string prevVersion = null;
                if (m_packageState.PkgCommunicationManager != null && m_packageState.PkgCommunicationManager.InstalledVersion != null)
                {
                    prevVersion = m_packageState.PkgCommunicationManager.InstalledVersion.ToString();
                }

                // Read in the new version directly, since we can't easily upate the PackageState setup...
                string newVersion = null;
                RegistryKey newVersionKey = Registry.LocalMachine.OpenSubKey(s_commInstallationKeyName);
                if (newVersionKey != null)
                {
                    try
                    {
                        newVersion = newVersionKey.GetValue("Version", null) as string;
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        newVersionKey.Close();
                    }
                }

                if (newVersion != null)
                {
                    jsonReport.Append(",\"P2PInstallerNewVersion\":\"");
                    jsonReport.Append(newVersion);
                    jsonReport.Append("\"\n");
                }

                if (prevVersion != null)
                {
                    jsonReport.Append(",\"P2PInstallerPreviousVersion\":\"");
                    jsonReport.Append(prevVersion);
                    jsonReport.Append("\"\n");
                }

                if (operation != null)
                {
                    jsonReport.Append(",\"P2PInstallerAction\":\"");
                    jsonReport.Append(operation);
                    jsonReport.Append("\"\n");
                }

                if (m_retCodes.ContainsKey("PKG_COMM"))
                {
                    jsonReport.Append(",\"P2PInstallerRetCode\":\"");
                    jsonReport.Append(m_retCodes["PKG_COMM"].ToString());
                    jsonReport.Append("\"\n");
                }

            }

            // Closes the inner object, then the outer one.
            jsonReport.Append("}}");

            string report = jsonReport.ToString();
            // The full report text is also written to the log file, so the log holds the same data
            // as the request body.
            Log("Report: \n" + report);

            return report;
        }

        #endregion

        #region | Properties |

        /// <summary>
        /// Reads a debug value from the local machine hive on every access. The int cast throws if
        /// the value is missing or isn't a DWORD, and the catch then leaves debug at 0. A DWORD of
        /// 1 gives true, while a string "1" gives false.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                int debug = 0;
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ZalroLia");
                if (key != null)
                {
                    try
                    {
                        debug = (int)key.GetValue("debug");
                    }
                    catch { }
                    finally { key.Close(); }
                }

                return debug != 0;
            }
        }

        /// <summary>
        /// Where the report goes instead of the reporting server, when the ReportURL value is set.
        /// </summary>
        public static string ReportURL
        {
            get
            {
                // A null key is allowed in a using statement, so a missing key returns null
                // without throwing. A non-string value also gives null, which makes SendReport
                // fall back to the built-in addresses.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ZalroLia"))
                {
                    return key == null ? null : key.GetValue("ReportURL") as string;
                }
            }
        }

        #endregion

        #region | Variables | 

        /// <summary>
        /// Full path in the temp folder, fixed by the constructor and used by every Log call.
        /// </summary>
        readonly string m_logFileName;

        readonly bool m_isUninstall;
        /// <summary>
        /// Shared with the creator, which keys it by engine package id.
        /// </summary>
        readonly Dictionary<string, Result> m_retCodes;
        readonly PackageStateSet m_packageState;

        /// <summary>
        /// Used only when ReportURL is unset; IsDebug picks which one.
        /// </summary>
        private static string s_releaseURL = "https://reports.example/blend";
        private static string s_debugURL = "http://reports-debug.example/blend/";

        /// <summary>
        /// Local machine keys whose Version value supplies the new version of each package.
        /// </summary>
        private static string s_blendInstallationKeyName = "Software\\ZalroLia\\Common\\Installations\\Blend";
        private static string s_desktopInstallationKeyName = "Software\\ZalroLia\\Common\\Installations\\Desktop 10";
        private static string s_driverInstallationKeyName = "Software\\ZalroLia\\Common\\Installations\\Driver";
        private static string s_commInstallationKeyName = "Software\\ZalroLia\\Common\\Installations\\CommunicationManager";

        #endregion
    }
}
