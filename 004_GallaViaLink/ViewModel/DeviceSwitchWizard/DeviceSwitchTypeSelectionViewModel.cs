namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   using CalneVio.Common.ViewModel;

   /// <summary>
   /// View model for device switch type selection card
   /// </summary>
   internal class DeviceSwitchTypeSelectionViewModel : ViewModelBase
   {
      #region Properties

      /// <summary>
      /// Gets and sets whether transfer from this device is desired
      /// </summary>
      public bool TransferFromDevice
      {
         get
         {
            return _transferFromDevice;
         }
         set
         {
            // Assigning the current value returns early, so no change notification fires for a set
            // that changes nothing.
            if (_transferFromDevice == value)
            {
               return;
            }

            _transferFromDevice = value;

            OnPropertyChanged("TransferFromDevice");
         }
      }
      /// <summary>
      /// Defaults to transferring from this device until the user picks otherwise.
      /// </summary>
      private bool _transferFromDevice = true;

      #endregion

      #region Constructor

      /// <summary>
      /// DeviceSwitchTypeSelectionViewModel
      /// </summary>
      public DeviceSwitchTypeSelectionViewModel()
      {
      }

      #endregion
   }
}
