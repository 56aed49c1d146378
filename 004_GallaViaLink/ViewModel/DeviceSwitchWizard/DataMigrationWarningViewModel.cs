namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   using CalneVio.Common.ViewModel;

   /// <summary>
   /// View model for data migration warning card
   /// </summary>
   internal class DataMigrationWarningViewModel : ViewModelBase
   {
      #region Constructor

      /// <summary>
      /// DataMigrationWarningViewModel
      /// </summary>
      public DataMigrationWarningViewModel()
      {
      }

      #endregion
   }
}
