/*
 * Content that tracks whether it is the shown one. Activate and Deactivate change IsActive only
 * when the state actually changes, so repeated calls raise nothing. Each raises its property
 * change before its event.
 */
using System;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Content that an application shows in a layout: activated when shown, deactivated when replaced.
    /// </summary>
    public class ApplicationContentViewModel : ViewModelBase
    {
        public ApplicationContentViewModel()
            : this(ChargeRequirement.None)
        {
        }

        public ApplicationContentViewModel(ChargeRequirement chargeRequirement)
        {
            ChargeRequirement = chargeRequirement;
            // Stays -1 unless the device constructor sets an ordinal.
            DeviceOrdinal = -1;
        }

        /// <param name="deviceOrdinal">the position of the device the content belongs to</param>
        public ApplicationContentViewModel(int deviceOrdinal)
            : this(ChargeRequirement.None)
        {
            DeviceOrdinal = deviceOrdinal;
        }

        public ChargeRequirement ChargeRequirement { get; private set; }
        public int DeviceOrdinal { get; private set; }
        public bool IsActive { get; private set; }

        public event EventHandler ApplicationContentActivated;
        public event EventHandler ApplicationContentDeactivated;

        public void Activate()
        {
            if (IsActive)
            {
                return;
            }
            // The state is set before the event fires, so handlers already see IsActive as true.
            IsActive = true;
            OnPropertyChanged("IsActive");
            // The handler is copied first, so a handler removed by another thread between the
            // check and the call cannot leave it null.
            EventHandler handler = ApplicationContentActivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }
            IsActive = false;
            OnPropertyChanged("IsActive");
            EventHandler handler = ApplicationContentDeactivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
