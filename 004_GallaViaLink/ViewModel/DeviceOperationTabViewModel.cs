/*
 * Wraps one IDeviceOperationTab as a selectable sub-tab under a category. Its splat state is read
 * from the wrapped object, and the object's ShowSplatChanged is forwarded to the parent category,
 * which re-raises it up to the device tab. Setting IsSelected only asks the controller to select
 * this tab; the stored flag and its notifications change through SetSelected.
 */
using System;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    public class DeviceOperationTabViewModel : ViewModelBase
    {
        private bool _isSelected;
        private DeviceCategoryTabViewModel _parent;

        public DeviceViewContentController ViewContentController
        {
            get; private set;
        }

        public IDeviceOperationTab Object { get; private set; }

        public bool ShouldExpand { get { return _isSelected;} }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                ViewContentController.RequestOperationTabSelection(this);

                if (_isSelected == value)
                {
                    return;
                }

                OnPropertyChanged("IsSelected");
                OnPropertyChanged("ShouldExpand");
            }
        }
        
        public DeviceOperationTabViewModel(DeviceViewContentController dvcc, IDeviceOperationTab obj)
        {
            ViewContentController = dvcc;
            Object = obj;
            // The handler reads _parent when the event fires rather than now, which lets the
            // three-argument constructor assign the parent after this body has run.
            Object.ShowSplatChanged += (s, e) => { _parent.InvalidateShowSplat(); };
        }

        public DeviceOperationTabViewModel(DeviceViewContentController dvcc, DeviceCategoryTabViewModel parentTab, IDeviceOperationTab obj) : this(dvcc, obj)
        {
            _parent = parentTab;
        }

        public bool ShouldShowSplatRecursive()
        {
            if(Object.ShowSplat)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ShouldExpand mirrors the selection flag, so both properties are notified together
        /// whenever it is stored.
        /// </summary>
        internal void SetSelected(bool selected)
        {
            _isSelected = selected;
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("ShouldExpand");
        }

        private void NotifyChildSelectedChanged()
        {
            OnPropertyChanged("ShouldExpand");
        }
    }
}
