using System.Linq;
using CalneVio.Services.Device;
using CalneVio.Common.Commands;
using CalneVio.Common.Models;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// The model to use for device switching on Link 1.2.x.
    /// </summary>
    internal class InternalDeviceSwitchCoordinatorModel : DeviceSwitchCoordinatorModel
    {
        internal delegate void ParticipantAddedDelegate(DeviceSwitchMemberModel participant);

        /// <summary>
        /// The callback that is invoked when a new switching participant is added.
        /// </summary>
        internal ParticipantAddedDelegate OnParticipantAdded;

        internal InternalDeviceSwitchCoordinatorModel(string debugName) : base(debugName)
        {
        }

        /// <summary>
        /// Initializes the switching objects for a switch operation.
        /// </summary>
        /// <param name="sourceDevice">The source device.</param>
        /// <param name="destinationDevice">The destination device.</param>
        internal void Initialize(IDevice sourceDevice, IDevice destinationDevice)
        {
            SourceDevice = sourceDevice;
            DestinationDevice = destinationDevice;

            // Both devices are assigned before the command runs, so whatever receives this
            // coordinator sees them already set.
            ApplicationCommands.EnlistDeviceSwitchingCommand.Execute(this);
        }

        #region Overrides of DeviceSwitchCoordinatorModel

        /// <summary>
        /// Requests a participant to be included in the device switch.
        /// </summary>
        /// <param name="participant">The participant requesting inclusion.</param>
        /// <returns>True if the participaction request is accepted, false otherwise.</returns>
        public override bool RequestParticipation(DeviceSwitchMemberModel participant)
        {
            // The callback fires only for participants the base class accepts.
            if (base.RequestParticipation(participant))
            {
                // The callback is optional; with none assigned, acceptance still returns true.
                if (OnParticipantAdded != null)
                {
                    OnParticipantAdded(participant);
                }
                return true;
            }

            return false;
        }
        #endregion

        #region Methods to get source and destination options

        internal DeviceSwitchOptionViewModel GetSourceDeviceOptions()
        {
            // Takes the first member's options only. This is null when there are no members or
            // when the first member's options are null.
            return Members.Select(member => member.SourceDeviceOptions).FirstOrDefault();
        }

        internal DeviceSwitchOptionViewModel GetDestinationDeviceOptions()
        {
            return Members.Select(member => member.DestinationDeviceOptions).FirstOrDefault();
        }

        #endregion

        #region Methods to change the source and destination devices

        internal void ChangeSourceDevice(IDevice device)
        {
            // Only replaces the property; the enlist command in Initialize is not run again.
            SourceDevice = device;
        }

        internal void ChangeDestinationDevice(IDevice device)
        {
            DestinationDevice = device;
        }

        #endregion
    }
}
