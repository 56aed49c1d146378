namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows.Input;
   using Torrora.Common.Utilities;
   using Torrora.Common.Utilities.Events;
   using CalneVio.Common;
   using CalneVio.Common.Models;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.Device;

   /// <summary>
   /// View model for data migration operation error
   /// </summary>
   internal class DeviceOperationErrorViewModel : ViewModelBase
   {
      #region Events

      /// <summary>
      /// OnRetry
      /// </summary>
      public event EventHandler OnRetry;

      #endregion

      #region Properties

      /// <summary>
      /// Gets if the operation has errors that need to be reported
      /// </summary>
      public bool HasErrors
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets the error caption text
      /// </summary>
      public string ErrorCaptionText
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets the error messages
      /// </summary>
      public List<String> ErrorMessages
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets the command to take to retry the desired operation
      /// </summary>
      public ICommand RetryCommand
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets if the operation remains possible
      /// </summary>
      public bool CanRetry
      {
         get;
         private set;
      }

      #endregion

      #region Constructor

      /// <summary>
      /// DeviceOperationErrorViewModel
      /// </summary>
      /// <param name="isRestore">True if backup/restore is needed</param>
      public DeviceOperationErrorViewModel(bool isRestore)
      {
         // isRestore only picks the caption. It is fixed at construction, and Reset leaves it
         // unchanged.
         if (isRestore)
         {
            this.ErrorCaptionText = CalneVio.Shell.Resources.Language.DeviceSwitchRestoreErrorCaptionText;
         }
         else
         {
            this.ErrorCaptionText = CalneVio.Shell.Resources.Language.DeviceSwitchErrorCaptionText;
         }
      }

      #endregion

      #region Public

      /// <summary>
      /// Reset to empty
      /// </summary>
      public void Reset()
      {
         // After Reset, ErrorMessages is null and RetryCommand is newly created. Before the first
         // Reset, RetryCommand is null. CanRetry keeps its last value.
         this.HasErrors = false;
         this.ErrorMessages = null;
         this.RetryCommand = new CommandBase(p => {
            Eventer.Raise(this, OnRetry);
         });
      }

      /// <summary>
      /// Set the data migration operation results
      /// </summary>
      /// <param name="operationResults">List of results from data migration operation</param>
      /// <param name="canRetry">Set to false if the operation is impossible going forward</param>
      public void SetOperationResults(List<DeviceSwitchOperationResult> operationResults, bool canRetry = true)
      {
         // CanRetry is stored even when results are null, so a caller can turn off retry without
         // reporting any errors.
         this.CanRetry = canRetry;

         // Null results clear the errors instead of throwing. An empty list gives an empty,
         // non-null message list, and only items of type Error contribute messages.
         if (operationResults == null)
         {
            this.HasErrors = false;
            this.ErrorMessages = null;
         }
         else
         {
            /* 
             * Get all of the error operation results
             */
            this.ErrorMessages = operationResults
               .SelectMany(or => or.Items, (or, item) => new { or, item })
               .Where(a => (a.item.Type == DeviceSwitchOperationResult.ItemType.Error))
               .Select(a => a.item.Message).ToList<String>();

            /* Set error status */
            this.HasErrors = this.ErrorMessages.Count > 0;
         }
      }

      #endregion
   }
}
