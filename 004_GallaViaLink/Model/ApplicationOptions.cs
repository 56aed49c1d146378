/*
 * Keeps the shell's user options in step across three stores: settings in the user configuration's
 * "ApplicationOptions" section, per-user registry values for auto-launch and auto-update, and a
 * launch-agent entry for starting on device connect. The constructor resolves the configuration
 * services, registers the auto-download commands, then calls LoadSettings, which opens or creates
 * every entry while saves are suppressed, runs RefreshSettings to correct the desktop name, and
 * ends with one real SaveSettings. Property setters write their backing entry and call
 * SaveSettings, which runs on the dispatcher thread, commits and writes the configuration, and
 * publishes a Save event. A changed desktop name is also pushed to the peer manager and to
 * connected devices.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using Interop.PeerManagerLib;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using Microsoft.Win32;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;
using CalneVio.Services.Native.LaunchAgent;

namespace CalneVio.Shell.Model
{
    public class ApplicationOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Used both as the getter's result when the registry entry is missing and as the value
        /// written by LoadSettings when no AutoLaunch value exists yet.
        /// </summary>
        private const bool AutoLaunchDefault = false;
        #region Data members

        private readonly ConfigurationEvent _configEvent;
        private readonly ConfigurationManager _configManager;
        private readonly ConfigurationService _configService;
        /// <summary>
        /// Counter, not a flag, so suppressed sections can nest; SaveSettings does nothing while it
        /// is above zero. It is changed only through Interlocked calls.
        /// </summary>
        private int _suppressSave;

        /// <summary>
        /// Working copy of the name shown to the user; it is copied into _desktopNameSetting only
        /// by SaveSettings.
        /// </summary>
        private string _desktopName;
        private ConfigurationSetting _desktopNameSetting;
        /// <summary>
        /// Two entries back auto-launch: this one stores "True"/"False" in the application's own
        /// key, and _autoLaunchRunRegEntry holds the command line under the Windows Run key.
        /// </summary>
        private RegistryEntry _autoLaunchRegEntry;
        private RegistryEntry _autoLaunchRunRegEntry;
        private RegistryEntry _autoUpdateEnabledRegEntry;
        private ConfigurationSetting _minimizeToTray;
        private ConfigurationSetting _launchDesktopOnDeviceConnect;
        #endregion
        #region Properties

        public string DesktopName
        {
            get
            {
                return _desktopName;
            }
            set
            {
                // value.Trim() means a null value throws here rather than being stored.
                string tempValue = value.Trim();

                //correct the value if needed.
                tempValue = DisplayNameValidation.CorrectDesktopDisplayName(tempValue, _desktopName);

                // no change made, so return out
                if (tempValue == _desktopName)
                {
                    return;
                }

                _desktopName = tempValue;
                OnPropertyChanged("DesktopName");

                SaveSettings();
            }
        }

        /// <summary>
        /// Reads the stored string through Convert.ToBoolean, so the value must be "True" or
        /// "False" (any letter case).
        /// </summary>
        public bool AutoLaunch
        {
            get
            {
                if (_autoLaunchRegEntry == null)
                {
                    return AutoLaunchDefault;
                }
                return Convert.ToBoolean(_autoLaunchRegEntry.GetValue<string>());
            }
            set
            {
                if (_autoLaunchRegEntry == null)
                {
                    return;
                }
                // Unlike AutoUpdateEnabled there is no check for an unchanged value, so every
                // assignment rewrites both registry entries.
                SetAutoLaunchRegistryEntries(value);

                OnPropertyChanged("AutoLaunch");

                SaveSettings();
            }
        }

        private void SetAutoLaunchRegistryEntries(bool autoLaunchEnabled)
        {
            if (_autoLaunchRegEntry == null)
            {
                return;
            }

            // The flag is saved first, so it is persisted even if the Run-key steps below fail.
            _autoLaunchRegEntry.SetValue<string>(Convert.ToString(autoLaunchEnabled));
            _autoLaunchRegEntry.Save();

            if (autoLaunchEnabled)
            {
                // The path of the running executable becomes the Run command. For a path
                // C:\Apps\My App\app.exe the stored value is "C:\Apps\My App\app.exe" /minimize,
                // with the quotes kept so the space does not split the path.
                string appPath = Process.GetCurrentProcess().MainModule.FileName;
                //Use "" around the file name to escape spaces... support it.
                string value = String.Format("\"{0}\" {1}", appPath, "/minimize");
                _autoLaunchRunRegEntry.SetValue(value);
                _autoLaunchRunRegEntry.Save();
            }
            else
            {
                // Disabling removes the Run value entirely rather than storing an empty command.
                _autoLaunchRunRegEntry.Delete();
            }
        }

        public event EventHandler AutoUpdateEnabledChanged;
        public bool AutoUpdateEnabled
        {
            get
            {
                if (_autoUpdateEnabledRegEntry == null)
                {
                    // With no registry entry, auto-update is reported as enabled.
                    return Convert.ToBoolean("True");
                }

                return Convert.ToBoolean(_autoUpdateEnabledRegEntry.GetValue<string>());
            }
            set
            {
                if (_autoUpdateEnabledRegEntry == null)
                {
                    return;
                }

                // This equality check is what ends the command loop: the
                // AutoDownloadSoftwareUpdatesValueChanged command executed below is registered in
                // the constructor to set this same property, so the second pass finds value ==
                // oldValue and returns.
                var oldValue = Convert.ToBoolean(_autoUpdateEnabledRegEntry.GetValue<string>());
                if (value == oldValue)
                {
                    return;
                }

                // The registry entry is only given the new value here; SaveSettings writes it to
                // the registry.
                _autoUpdateEnabledRegEntry.SetValue<string>(Convert.ToString(value));
                OnPropertyChanged("AutoUpdateEnabled");

                SaveSettings();
                Eventer.Raise(this, AutoUpdateEnabledChanged);


                //Broadcast the fact that the AutoDownloadSoftwareUpdates has been changed so that
                //the About tab can react
                InternalCommands.AutoDownloadSoftwareUpdatesValueChanged.Execute(new InternalCommands.AutoDownloadSoftwareUpdatesParam { Enabled = value });
            }
        }

        public bool IsInternalUser
        {
            // True when the internal-logs key is present under the desktop policy base; no state
            // of this class is involved.
            get { return RegistryManager.DesktopPolicyBase.InternalLogsKeyExists; }
        }


        public bool MinimizeToTray
        {
            get
            {
                if (_minimizeToTray == null)
                {
                    return false;
                }
                // Falls back to false when the stored setting has no value.
                return _minimizeToTray.GetValue<bool>(false);
            }
            set
            {
                if (_minimizeToTray == null)
                {
                    return;
                }
                _minimizeToTray.SetValue<bool>(value);
                OnPropertyChanged("MinimizeToTray");

                SaveSettings();
            }
        }

        public bool LaunchDesktopOnDeviceConnect
        {
            get
            {
                if (_launchDesktopOnDeviceConnect == null)
                {
                    return false;
                }
                return _launchDesktopOnDeviceConnect.GetValue<bool>();
            }
            set
            {
                if (_launchDesktopOnDeviceConnect == null)
                {
                    return;
                }
                // No PropertyChanged is raised here; the change reaches the launch agent through
                // SaveSettings, which calls ApplyLaunchOnDeviceConnect.
                _launchDesktopOnDeviceConnect.SetValue<bool>(value);
                
                SaveSettings();
            }
        }

        /// <summary>
        /// Runs on every save, so the launch-agent registration always matches the current setting.
        /// Adding passes (false, true); removing is called with the second argument false and then
        /// true, so both variants are cleared.
        /// </summary>
        private void ApplyLaunchOnDeviceConnect()
        {
            if (LaunchDesktopOnDeviceConnect)
            {
                LaunchAgent.AddApp(AutoLaunchConstants.AutoLaunchConfigFile, false, true);
            }
            else
            {
                LaunchAgent.RemoveApp(AutoLaunchConstants.AutoLaunchConfigFile, false);
                LaunchAgent.RemoveApp(AutoLaunchConstants.AutoLaunchConfigFile, true);
            }
        }
        #endregion

        public ApplicationOptions()
        {
            //set services
            _configService = App.Resolver.Resolve<ConfigurationService>();
            _configEvent =
                App.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();

            _configManager = _configService.ConfigurationManager;

            // The three commands are registered before LoadSettings, so any of them may run during
            // loading. Set and ValueChanged both go through the AutoUpdateEnabled setter; Get
            // writes the current value back into the caller's parameter object.
            InternalCommands.SetAutoDownloadSoftwareUpdates.RegisterCommand(new CommandBase((p) =>
            {
                AutoUpdateEnabled = ((InternalCommands.AutoDownloadSoftwareUpdatesParam)p).Enabled;
            }));

            InternalCommands.GetAutoDownloadSoftwareUpdates.RegisterCommand(new CommandBase((p) =>
            {
                ((InternalCommands.AutoDownloadSoftwareUpdatesParam)p).Enabled = this.AutoUpdateEnabled;
            }));

            InternalCommands.AutoDownloadSoftwareUpdatesValueChanged.RegisterCommand(new CommandBase((p) =>
            {
                AutoUpdateEnabled = ((InternalCommands.AutoDownloadSoftwareUpdatesParam)p).Enabled;
            }));
            LoadSettings();
        }

        #region Settings Configuring

        /// <summary>
        /// Reload the desktop name from the configuration setting, correcting it if needed,
        /// while setting saves are suppressed.
        /// </summary>
        public void RefreshSettings()
        {
            //suppress settings save
            try
            {
                // Suppression keeps the DesktopName setter's own SaveSettings call from saving
                // while the name is only being reloaded.
                Interlocked.Increment(ref _suppressSave);
                //force the settings to be adjusted if needed.
                string oldValue = _desktopName;
                // The stored name is passed as both value and fallback. Assigning through the
                // property also raises PropertyChanged when the corrected name differs from
                // _desktopName.
                DesktopName = DisplayNameValidation.CorrectDesktopDisplayName(_desktopNameSetting.GetValue<string>(), _desktopNameSetting.GetValue<string>());
                if (_desktopName != oldValue)
                {
                    // Change notification is raised here because the suppressed SaveSettings
                    // inside the setter cannot reach its own OnDesktopNameChanged call.
                    OnDesktopNameChanged(oldValue, _desktopName);
                }
            }
            finally
            {
                Interlocked.Decrement(ref _suppressSave);
            }
        }

        /// <summary>
        /// Save the current settings to the registry and invoke the Configuration Service to
        /// save the modified settings in the Options file.
        /// 
        /// This method can be called from any thread; calls from other threads are passed on
        /// to the primary thread associated with the WPF application.
        /// </summary>
        public void SaveSettings()
        {
            // Checked before marshalling, so a suppressed call from a background thread is dropped
            // rather than queued.
            if (_suppressSave > 0)
            {
                LogService.Logger.Info("Setting saves have been suppressed, cannot save settings");
                return;
            }

            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                // The save runs later on the UI thread; the caller gets no result and cannot tell
                // when it finishes.
                Application.Current.Dispatcher.BeginInvoke(new Action(SaveSettings));
                //invoke this on the main thread, ok to return since this is asynchronous
                return;
            }
            Validate.AssertIsTrue<Exception>(Application.Current.Dispatcher.Thread == Thread.CurrentThread);

            // Relies on LoadSettings having created both registry entries and _desktopNameSetting;
            // before that these calls would hit null fields.
            _autoLaunchRegEntry.Save();
            _autoUpdateEnabledRegEntry.Save();
            
            // update the name
            var oldDesktopName = _desktopNameSetting.OriginalValue;
            // A null name is stored as an empty string, and surrounding spaces are removed before
            // committing.
            _desktopNameSetting.SetValue<string>((_desktopName ?? "").Trim());
            _desktopNameSetting.Commit();

            // _desktopName is compared untrimmed, so a name differing only in surrounding spaces
            // also counts as changed.
            if (oldDesktopName != _desktopName)
            {
                OnDesktopNameChanged(oldDesktopName, _desktopName);
            }

            ApplyLaunchOnDeviceConnect();

            // Commit this software configuration to the service model
            _configService.ConfigurationManager.Commit();

            // Serialize the configuration manager's user configuration to disk in the Options file.

            _configService.SaveConfiguration();

            // Notify interested consumers that a configuration save has occurred.
            _configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Save));
        }

        /// <summary>
        /// Force the configuration manager to load the existing configuration from disk in the user
        /// scope. If the configuration does not already exist, this method creates it and persists it.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // Suppression covers the whole setup, because the registry and configuration
                // entries are still null while it runs and SaveSettings would touch them.
                Interlocked.Increment(ref _suppressSave);
                // Load or create the application options section in the user configuration.
                ConfigurationSection emailConfiguration =
                    _configManager.LoadOrCreateConfigurationSection(_configManager.UserConfiguration, "ApplicationOptions");

                //autolaunch			
                _autoLaunchRunRegEntry = new RegistryEntry(
                                     @"Software\Microsoft\Windows\CurrentVersion\Run",
                                     "JaltaDex.exe",
                                     null,
                                     "WindowsAutoLaunch",
                                     Registry.CurrentUser);

                // Created after the Run entry on purpose: the SetAutoLaunchRegistryEntries call
                // below uses _autoLaunchRunRegEntry.
                _autoLaunchRegEntry = new RegistryEntry(
                                      @"Software\ZalroLia\GallaVia 10 Desktop\",
                                      "AutoLaunch",
                                      null,
                                      "AutoLaunch",
                                      Registry.CurrentUser);

                // The first run finds no stored flag, writes the default (false), and through that
                // deletes any existing Run value.
                if (_autoLaunchRegEntry.Value == null)
                {
                    SetAutoLaunchRegistryEntries(AutoLaunchDefault);
                }

                _autoUpdateEnabledRegEntry = new RegistryEntry(
                                   @"Software\ZalroLia\GallaVia 10 Desktop\DesktopAutoUpdate",
                                      "AutoDownload",
                                      "True",
                                      "AutoUpdateEnabled",
                                      Registry.CurrentUser);

                //device configuration section
                _configManager.LoadOrCreateConfigurationSection(_configManager.UserConfiguration,
                                                        "Device");

                // Defaults when absent: MinimizeToTray false, DesktopName the machine name,
                // LaunchDesktopOnDeviceConnect true.
                _minimizeToTray = _configManager.LoadOrCreateConfigurationSetting(emailConfiguration,
                                                        "MinimizeToTray", false);

                _desktopNameSetting = _configManager.LoadOrCreateConfigurationSetting(emailConfiguration,
                                                        "DesktopName", System.Environment.MachineName);
                _launchDesktopOnDeviceConnect = _configManager.LoadOrCreateConfigurationSetting(emailConfiguration,
                                                        "LaunchDesktopOnDeviceConnect", true);
            }
            finally
            {
                // Suppression is released before the calls below; otherwise the SaveSettings at
                // the end would be dropped.
                Interlocked.Decrement(ref _suppressSave);
            }

            // Update properties
            RefreshSettings();

            // First real save: it persists the newly created entries and applies the launch-agent
            // setting.
            SaveSettings();
        }

        /// <summary>
        /// The event is published before the friendly-name update, so listeners hear of the change
        /// even if that update fails.
        /// </summary>
        private void OnDesktopNameChanged(string oldDesktopName, string newDesktopName)
        {
            //notify that the configuration has changed
            _configEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Set));

            //set the TORRORA DMT friendly name
            try
            {
                Type PeerManagerType = Type.GetTypeFromCLSID(new Guid("2B3BD77C-65E8-4EB3-9A1C-948E7C80A01D"));
                // Any failure in creating the COM peer manager or setting the name is logged and
                // swallowed, so the device notification below still goes out.
                IPeerManager manager = new PeerManager();
                manager.SetWorkstationFriendlyName(newDesktopName);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Error occurred setting desktop friendly name.", ex);
            }

            //invoke device manager to notify of desktop friendly name change
            //got to send a fake slot, invalid slots are ignore.  BBM must broadcast this value.
            InternalCommands.DeviceFriendlyNameUpdated.Execute(
                new InternalCommands.DeviceFriendlyNameData(0, newDesktopName));
        }

        #endregion

        #region INotifyPropertyChanged Interface
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            // The delegate is copied to a local first so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion
    }
}
