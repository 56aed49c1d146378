/*
 * Groups operation sub-tabs under one category header for a device. A category shows a splat when
 * any of its sub-tabs does. Sub-tabs call InvalidateShowSplat, so ShowSplatChanged reaches
 * listeners such as the device tab, which then recomputes its icon.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    public class DeviceCategoryTabViewModel : ViewModelBase
    {
        public DeviceViewContentController ViewContentController
        {
            get; private set;
        }

        public OperationTabCategory Category { get; private set; }
        public string Header { get; private set; }
        public ObservableCollection<DeviceOperationTabViewModel> SubTabs { get; private set; }
        public event EventHandler ShowSplatChanged;

        public DeviceCategoryTabViewModel(DeviceViewContentController dvcc, OperationTabCategory category, string header)
        {
            ViewContentController = dvcc;
            Category = category;
            SubTabs = new ObservableCollection<DeviceOperationTabViewModel>();
            Header = header;
        }
                                                               
        /// <summary>
        /// Stops at the first sub-tab that reports a splat; an empty category gives false.
        /// </summary>
        public bool ShouldShowSplatRecursive()
        {
            foreach (var immediateTab in SubTabs)
            {
                if(immediateTab.ShouldShowSplatRecursive())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Carries no state of its own: listeners must call ShouldShowSplatRecursive again to learn
        /// the new value.
        /// </summary>
        public void InvalidateShowSplat()
        {
            Eventer.Raise(this, ShowSplatChanged);
        }

    }
}
