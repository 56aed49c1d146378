namespace CalneVio.Shell.ViewModel
{
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Linq;
   using System.Windows;
   using System.Windows.Input;
   using CalneVio.Common;
   using CalneVio.Common.Models;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.Device;

   /// <summary>
   /// ViewModel for the device navigation control
   /// </summary>
   public class DeviceNavigationViewModel : ViewModelBase
   {
      private double _deviceTabListHeight;
      private string _deviceOverflowButtonLabel;

      #region Properties

      public CaltaNoViewModel MBBVM { get; private set; }

      public ObservableCollection<DeviceViewContentController> CroppedDevicesList { get; private set; }

      public ObservableCollection<DeviceViewContentController> CurrentDevicesList { get; private set; }

      public ObservableCollection<DeviceViewContentController> CurrentDesktopsList { get; private set; }

      /// <summary>
      /// Indicates whether the device connect tip should be shown.
      /// </summary>
      public bool ShowDeviceConnectTip
      {
         get
         {
            // A null or empty device list shows the tip. Desktops are kept in a separate list and
            // never count.
            return CurrentDevicesList == null || CurrentDevicesList.Count == 0;
         }
      }

      /// <summary>
      /// Indicates whether the device overflow button should be shown.
      /// </summary>
      public bool ShowDeviceOverflowButton
      {
         get
         {
            // True when some devices did not fit in the height and were left out of
            // CroppedDevicesList.
            return CurrentDevicesList.Count > CroppedDevicesList.Count;
         }
      }

      /// <summary>
      /// The height of the list of device tabs. Used for determining the number of device tabs that can be shown.
      /// </summary>
      public double DeviceTabListHeight
      {
         set
         {
            // There is no getter. The height is only pushed in from the view, and an unchanged
            // value skips the full reorder.
            if (_deviceTabListHeight == value)
            {
               return;
            }

            _deviceTabListHeight = value;

            UpdateDeviceOrder();
         }
      }

      /// <summary>
      /// Gets and sets the label shown on the device overflow button
      /// </summary>
      public string DeviceOverflowButtonLabel
      {
         get
         {
            return _deviceOverflowButtonLabel; 
         }
         set
         {
            if (_deviceOverflowButtonLabel == value)
            {
               return;
            }

            _deviceOverflowButtonLabel = value;

            OnPropertyChanged("DeviceOverflowButtonLabel");
         }
      }

      public ICommand SelectAdditionalDeviceCommand { get; private set; }

      public ICommand ShowOverflowDeviceSelectionCommand { get; private set; }

      #endregion

      #region Constructor

      public DeviceNavigationViewModel(CaltaNoViewModel mbbvm)
      {
         MBBVM = mbbvm;

         CroppedDevicesList = new ObservableCollection<DeviceViewContentController>();
         CurrentDevicesList = new ObservableCollection<DeviceViewContentController>();
         CurrentDesktopsList = new ObservableCollection<DeviceViewContentController>();

         SelectAdditionalDeviceCommand = new CommandBase(p =>
         {
            DeviceViewContentController device = p as DeviceViewContentController;
            if (device == null)
            {
               return;
            }

            MBBVM.RequestTabSelection(device.TabModel, true);
         });

         ShowOverflowDeviceSelectionCommand = new CommandBase(p =>
         {
            SelectOverflowDeviceViewModel vm = new SelectOverflowDeviceViewModel(this);
            // A cancelled dialog selects nothing.
            if (!vm.ShowDialog())
            {
               return;
            }

            SelectAdditionalDeviceCommand.Execute(vm.SelectedDevice);
         });
      }
      #endregion

      #region Events

      internal void AddDesktop(DeviceViewContentController vm)
      {
         CurrentDesktopsList.Add(vm);
      }

      /// <summary>
      /// Handles the necessary updates when a device is added to the UI.
      /// </summary>
      /// <param name="vm">View model of the device tab to be added.</param>
      internal void AddDevice(DeviceViewContentController vm)
      {
         CurrentDevicesList.Add(vm);
         // ShowDeviceConnectTip is computed, so its change has to be raised by hand.
         OnPropertyChanged("ShowDeviceConnectTip");

         // These subscriptions let attach, connect and expand changes reorder the tabs.
         // RemoveDesktopOrDevice detaches them.
         vm.Device.PropertyChanged += OnDevicePropertyChanged;
         vm.TabModel.PropertyChanged += OnDeviceTabPropertyChanged;

         // Have to call UpdateDeviceOrder using BeginInvoke because this method can be call from an event handler that is not on the UI thread.
         Application.Current.Dispatcher.BeginInvoke(new System.Action(UpdateDeviceOrder));
      }


      private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "IsAttached" || e.PropertyName == "IsConnected")
         {
            // Have to call UpdateDeviceOrder using BeginInvoke to make sure all the variables have been updated on their respective threads.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(UpdateDeviceOrder));
         }
      }

      private void OnDeviceTabPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "ShowOperationTabs")
         {
            // Have to call UpdateDeviceOrder using BeginInvoke to make sure all the variables have been updated on their respective threads.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(UpdateDeviceOrder));
         }
      }

      internal void RemoveDesktopOrDevice(DeviceViewContentController vm)
      {
         // The item may sit in either list, so it is removed from both. Removing an absent item
         // does nothing.
         CurrentDevicesList.Remove(vm);
         CurrentDesktopsList.Remove(vm);

         // Runs synchronously. It drops the removed tab from CroppedDevicesList, because that tab
         // no longer appears in CurrentDevicesList.
         UpdateDeviceOrder();

         OnPropertyChanged("ShowDeviceConnectTip");

         // Desktops added through AddDesktop were never subscribed, so only entries with a Device
         // are unsubscribed.
         if (vm.Device != null)
         {
            vm.Device.PropertyChanged -= OnDevicePropertyChanged;
            vm.TabModel.PropertyChanged -= OnDeviceTabPropertyChanged;
         }
      }

      internal void PinTab(DeviceViewContentController vm)
      {
         // A tab that is already visible keeps its place.
         if (CroppedDevicesList.Contains(vm))
         {
            return;
         }

         // The tab moves to the front of both lists, so it is visible even when it does not fit
         // the height.
         CurrentDevicesList.Remove(vm);
         CurrentDevicesList.Insert(0, vm);
         CroppedDevicesList.Insert(0, vm);
      }

      #endregion

      #region Utility Methods

      internal void UpdateDeviceOrder()
      {
        // Despite the name, this holds the index of the last placed device, and -1 means none. A
        // selected tab at index 0 stays there, and attached devices follow it.
        int firstUnpinnedDeviceIndex = -1;
        if (CurrentDevicesList.Count > 0)
        {
           // Device at index 0 is always pinned. So we check that first.
           if (CurrentDevicesList[0].TabModel.IsSelected)
           {
              // index 0 has already been pinned, so it will also be the index of the last pinned index.
              firstUnpinnedDeviceIndex = 0;
           }
        }

        int i;
        DeviceViewContentController deviceVM;
        // Stable partition: attached devices move forward in their existing order and detached
        // ones follow. With nothing selected, [A detached, B attached, C detached, D attached]
        // becomes [B, D, A, C].
        for (i = firstUnpinnedDeviceIndex + 1; i < CurrentDevicesList.Count; i++)
        {
           deviceVM = CurrentDevicesList[i];
           if (deviceVM.Device.IsAttached)
           {
              // We move the VM upto the next unpinned index
              if (i != firstUnpinnedDeviceIndex + 1)
              {
                 // Moving an item to a lower index leaves the next unvisited item at i + 1, so the
                 // loop skips nothing.
                 CurrentDevicesList.RemoveAt(i);
                 CurrentDevicesList.Insert(firstUnpinnedDeviceIndex + 1, deviceVM);
              }
              firstUnpinnedDeviceIndex++;
           }
        }

        // Determine how many device tabs can be shown
        int numberOfTabsToShow = 0;
        double height = _deviceTabListHeight;
        for (i = 0; i < CurrentDevicesList.Count; i++)
        {
           // Each tab takes 57 units, or 280 when its operation tabs are expanded. With height 400
           // and tabs [expanded, collapsed, collapsed]: 400 - 280 = 120, 120 - 57 = 63, 63 - 57 =
           // 6, so 3 tabs show.
           double itemHeight = 57;
           if (CurrentDevicesList[i].TabModel.ShowOperationTabs)
           {
              itemHeight = 280;
           }

           // Stops at the first tab that does not fit, even if a later, smaller tab would.
           if (height < itemHeight)
           {
              break;
           }

           height -= itemHeight;
           numberOfTabsToShow++;
        }

        // At least one tab is always shown. This also happens when CurrentDevicesList is empty.
        // Debug.Fail only acts in debug builds.
        if (numberOfTabsToShow < 1)
        {
           Debug.Fail(@"The height available for device tabs cannot show even one device tab. We need a minimum of 1 device tab.");

           numberOfTabsToShow = 1;
        }

        // Edits CroppedDevicesList in place until it equals the first numberOfTabsToShow items of
        // CurrentDevicesList. Both counts are re-read on every pass, and i-- after RemoveAt
        // revisits the same index.
        for (i = 0; i < CroppedDevicesList.Count || i < CurrentDevicesList.Count; i++)
        {
           if (i >= numberOfTabsToShow)
           {
              // The height available for device tabs is enough to display numberOfTabsToShow tabs
              if (i >= CroppedDevicesList.Count)
              {
                 // The CroppedDevicesList has enough tabs to show more than what we need
                 break;
              }

              // There are too many tabs in CroppedDevicesList. So we remove the extra ones.
              CroppedDevicesList.RemoveAt(i--);

              continue;
           }

           if (i >= CurrentDevicesList.Count)
           {
              // The height available is enough to display more tabs, but we don't have enough available.
              CroppedDevicesList.RemoveAt(i--);

              continue;
           }

           if (i >= CroppedDevicesList.Count)
           {
              // The height available is enough to show a few more tabs, and we have more available.
              // So we add them.
              CroppedDevicesList.Add(CurrentDevicesList[i]);

              continue;
           }

           if (CroppedDevicesList[i] != CurrentDevicesList[i])
           {
              // There is a tab which will be shown but isn't there.
              // So we remove/insert it from/to the list according to where the CurrentDevicesList has it.

              int index = CurrentDevicesList.IndexOf(CroppedDevicesList[i]);
              // An index below i means the item was already matched earlier or is gone, so it is
              // dropped. Otherwise the missing item is inserted before it and compared again on
              // the next pass.
              if (index < 0 || index < i)
              {
                 // Either the tab has been removed or shouldn't be shown yet, so remove it.
                 CroppedDevicesList.RemoveAt(i--);
              }
              else
              {
                 // The tab needs to be shown, but in another position so move it there.
                 CroppedDevicesList.Insert(i, CurrentDevicesList[i]);
              }
           }
        }

         // Make sure that the currently selected tab is shown.
         DeviceViewContentController vm = CurrentDevicesList.FirstOrDefault(x => x.TabModel.IsSelected);
         // The selected tab is forced visible through PinTab. CroppedDevicesList can then hold
         // more tabs than numberOfTabsToShow.
         if (vm != null && !CroppedDevicesList.Contains(vm))
         {
           PinTab(vm);
         }

         // Update extra devices button
         DeviceOverflowButtonLabel = string.Format(CalneVio.Shell.Resources.Language.DeviceOverflowButton, CurrentDevicesList.Count - CroppedDevicesList.Count);
         // ShowDeviceOverflowButton is computed, so it is re-raised after every reorder.
         OnPropertyChanged("ShowDeviceOverflowButton");
      }

      #endregion
   }
}
