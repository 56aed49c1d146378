namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   using System;
   using System.Windows;
   using System.Windows.Input;
   using Unity;
   using Torrora.Common.Utilities;
   using Torrora.Common.Utilities.Events;
   using CalneVio.Common;
   using CalneVio.Common.Commands;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.Device;
   using CalneVio.Services.Device.Events;

   /// <summary>
   /// This must stay a valid version string, because it is parsed with new Version each time Get
   /// Started is checked and a bad value would throw there.
   /// </summary>
   public class LegacyDeviceSupportVersion
   {
      // legacy devices are only supported for Desktop 5.0 and up
      public static readonly string MinVersion = @"5.0.0.0";
   }

   /// <summary>
   /// View model for legacy device lander card
   /// </summary>
   public class LegacyDeviceLanderViewModel : DeviceWizardLanderViewModel
   {
      private IDevice _device = null;

      #region Properties

      /// <summary>
      /// Gets the wizard "Get Started" command
      /// </summary>
      public ICommand WizardGetStartedCommand { get; private set; }

      /// <summary>
      /// Gets the wizard "Cancel" command
      /// </summary>
      public ICommand WizardCanceledCommand { get; private set; }

      public ICommand StartDownloadCommand { get; private set; }

      public IDevice CurrentDevice
      {
         get
         {
            return _device;
         }
      }
      #endregion

      #region Constructor

      /// <summary>
      /// LegacyDeviceLanderViewModel
      /// </summary>
      public LegacyDeviceLanderViewModel(IDevice device)
      {
         _device = device;

         // Get Started is enabled only when the device is online and its GallaViaAppsVersion is at
         // least MinVersion.
         WizardGetStartedCommand = new CommandBase(p =>
         {
            /* Launch Wizard */
            MainWindowViewModel MWVM = App.Resolver.Resolve<MainWindowViewModel>();

            DeviceSwitchWizardViewModel vm = new DeviceSwitchWizardViewModel(DeviceSwitchWizardViewModel.WizardSubType.LegacyDeviceMigration);
            // The wizard's completion is re-raised as this card's OnFinished, with this card as
            // sender.
            vm.OnFinished += (sender, args) =>
            {
               Eventer.Raise(this, OnFinished);
            };
            vm.Initialize(_device, null);
            vm.LaunchWizard();
         },
         p =>
         {
            // Check to make sure the Desktop connects to (or rather, see) the older device.
            if (device.IsOnline) // this is checking NSM's view of the device connection (and version)
            {
               // If the Desktop sees the legacy device, then 
               // are we running the correct version of App World?
               // If so, we can proceed with migration.
               Version deviceBBWVersion;
               // TryParse fails on anything other than two to four dotted numbers. A failure
               // leaves the version null, which disables Get Started.
               if (!Version.TryParse(device.GallaViaAppsVersion, out deviceBBWVersion))
               {
                  LogService.Logger.WarnFormat(@"Device GallaViaAppsVersion is either invalid or of an unsupported daily build: {0}", device.GallaViaAppsVersion);
                  deviceBBWVersion = null;
               }

               Version bbwVersionRequired = new Version(LegacyDeviceSupportVersion.MinVersion);

               if ((deviceBBWVersion == null) || 
                   (deviceBBWVersion < bbwVersionRequired))
               {
                  return false;
               }

               return true;
            }

            return false;
         });

         WizardCanceledCommand = new CommandBase(p =>
         {
            Eventer.Raise(this, OnFinished);
         });

         StartDownloadCommand = new CommandBase(p =>
         {
            System.Diagnostics.Process.Start("http://downloads.example/desktop");
         });

         var eventAggregator = DesktopApplication.Resolver.Resolve<Microsoft.Practices.Prism.Events.IEventAggregator>();
         // The handler raises PropertyChanged, so it is delivered on the UI thread.
         eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributeChangedEventHandler, Microsoft.Practices.Prism.Events.ThreadOption.UIThread);
      }

      #endregion

      #region Utility

      /// <summary>
      /// DeviceAttributeChangedEventHandler
      /// </summary>
      /// <param name="attributeChange"></param>
      internal void DeviceAttributeChangedEventHandler(IDeviceAttributeChangedEventData attributeChange)
      {
         // Events for other devices are ignored.
         if (!attributeChange.Device.Equals(_device))
         {
            return;
         }

         if (attributeChange.ChangedAttribute != DeviceAttributeChangeItem.GallaViaAppsVersion)
         {
            return;
         }

         // The device we are monitoring has changed.
         OnPropertyChanged("CurrentDevice");
      }

      #endregion
   }
}
