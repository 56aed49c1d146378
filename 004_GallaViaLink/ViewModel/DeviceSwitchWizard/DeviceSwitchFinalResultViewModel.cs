using System.Linq;
using CalneVio.Services.Device;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Resources;
using System.Collections.Generic;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// The view model for DeviceSwitchFinalResultView.
    /// </summary>
    internal class DeviceSwitchFinalResultViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Gets the list of successful messages.
        /// </summary>
        public List<string> SuccessfulMessages
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the list of warning messages.
        /// </summary>
        public List<string> WarningMessages
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the footnote string for migration.
        /// </summary>
        public string MigrationFootnoteString
        {
            get;
            private set;
        }

        #endregion

        #region Properties

        private bool _isMigration;
        /// <summary>
        /// Gets a value indicating whether this result is a migration.
        /// </summary>
        public bool IsMigration
        {
            get
            {
                return _isMigration;
            }
            set
            {
                // Notify only on an actual change, so setting the same value raises no
                // PropertyChanged.
                if (_isMigration != value)
                {
                    _isMigration = value;
                    OnPropertyChanged("IsMigration");
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the destination device.
        /// </summary>
        /// <param name="device">The destination device.</param>
        public void SetDestinationDevice(IDevice device)
        {
            // A null device leaves the footnote as it was, which is null if never set. The text
            // itself does not depend on which device is passed.
            if (device != null)
            {
                MigrationFootnoteString = Language.DeviceMigrationFootnote;
                // The private setter raises no notification, so the view is told here.
                OnPropertyChanged("MigrationFootnoteString");
            }
        }

        /// <summary>
        /// Sets the operation results.
        /// </summary>
        /// <param name="operationResults">The operation results.</param>
        public void SetOperationResults(List<DeviceSwitchOperationResult> operationResults)
        {
            // A null list keeps the previous message lists and raises no notification.
            if (operationResults == null)
            {
                return;
            }

            // Flattens every item of every result, keeping result order and then item order. For
            // example, results with items [Successful, Warning] and [Successful] give two
            // successful messages and one warning. Items of other types are dropped.
            SuccessfulMessages = (from or in operationResults
                                  from item in or.Items
                                  select new { or, item } into a
                                  where a.item.Type == DeviceSwitchOperationResult.ItemType.Successful
                                  select a.item.Message).ToList();
            WarningMessages = (from or in operationResults
                               from item in or.Items
                               select new { or, item } into a
                               where a.item.Type == DeviceSwitchOperationResult.ItemType.Warning
                               select a.item.Message).ToList();

            // Both lists are new instances and the auto-properties do not notify, so each is
            // announced here.
            OnPropertyChanged("SuccessfulMessages");
            OnPropertyChanged("WarningMessages");
        }

        #endregion
    }
}
