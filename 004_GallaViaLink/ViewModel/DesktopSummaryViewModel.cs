using System;
using System.Reflection;
using Unity;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Shell.Model;

namespace CalneVio.Shell.ViewModel
{
   /// <summary>
   /// Desktop name and version. The name is read from and written to the ApplicationOptions section
   /// of the user configuration.
   /// </summary>
   internal class DesktopSummaryViewModel : ApplicationContentViewModel
   {
      #region Properties

      private ConfigurationManager ConfigManager { get; set; }

      public Version Version
      {
         get { return Assembly.GetExecutingAssembly().GetName().Version; }
      }

      /// <summary>
      /// Command to update Desktop Name
      /// </summary>
      public CommandBase ChangeDesktopNameCommand { get; private set; }

      private string _desktopName = null;
      public string DesktopName
      {
         get { return _desktopName; }
         set
         {
            // Every non-null name is trimmed and null is stored as is. PropertyChanged fires on
            // every set, even when the value is unchanged.
            _desktopName = value == null ? value : value.Trim();
            OnPropertyChanged("DesktopName");
         }
      }

      public string DesktopVersion
      {
         get;
         private set;
      }

      /// <summary>
      /// Sets whether this view should be visible.
      /// </summary>
      public void ShowView(bool show)
      {
         IsVisible = show;
      }

      private bool _isVisible = false;
      public bool IsVisible
      {
         get
         {
            return _isVisible;
         }
         private set
         {
            _isVisible = value;
            OnPropertyChanged("IsVisible");
         }
      }

      #endregion

      internal DesktopSummaryViewModel()
      {
         // Configuration Settings
         ConfigManager = DesktopApplication.Resolver.Resolve<ConfigurationService>().ConfigurationManager;

         // Saving writes the field, so the name is stored in its trimmed form.
         ChangeDesktopNameCommand = new CommandBase(_ =>
         {
            SaveSettings();
         });

         VersionInfo desktopVersion = new VersionInfo(Assembly.GetExecutingAssembly().GetName().Version.ToString());
         // Formats the condensed form of the executing assembly's version into the localized
         // version text.
         this.DesktopVersion = String.Format(CalneVio.Shell.Resources.Language.VersionFormat, desktopVersion.CondensedVersion());

         // load settings
         RefreshSettings();
      }

      /// <summary>
      /// Reload settings not bound immediately
      /// </summary>
      public void RefreshSettings()
      {
         // Creates the section and an empty DesktopName setting when they are absent.
         var desktopSection = ConfigManager.LoadOrCreateConfigurationSection(ConfigManager.UserConfiguration, "ApplicationOptions");
         var desktopNameKey = ConfigManager.LoadOrCreateConfigurationSetting(desktopSection, "DesktopName", string.Empty);
         DesktopName = desktopNameKey.GetValue<string>();
      }

      /// <summary>
      /// Save settings after change 
      /// Bound to appropriate control Command (for the time being)
      /// for now, saving setting since last RefreshSettings() couldn't be trusted from within reset prompt context
      /// a bit undesirable, but safe
      /// </summary>
      public void SaveSettings()
      {
         var desktopSection     = ConfigManager.LoadOrCreateConfigurationSection(ConfigManager.UserConfiguration, "ApplicationOptions");
         var desktopNameKey     = ConfigManager.LoadOrCreateConfigurationSetting(desktopSection, "DesktopName", string.Empty);
         desktopNameKey.SetValue(_desktopName);
         desktopNameKey.Commit();
      }

      /// <summary>
      /// Encapsulate settings validation prior to committal
      /// </summary>
      public bool ValidateSettings()
      {
         // The setter trims whitespace-only names to empty, so they fail too.
         return !string.IsNullOrEmpty(this.DesktopName);
      }
   }
}
