using System;
using System.Collections.Generic;
using CalneVio.Services.Device;

namespace CalneVio.Common.Models
{
    /// <summary>
    /// A device switch: its old (source) and new (destination) devices, and the participants that enlisted.
    /// </summary>
    public class DeviceSwitchCoordinatorModel : IDisposable
    {
        private readonly List<DeviceSwitchMemberModel> _members = new List<DeviceSwitchMemberModel>();

        public DeviceSwitchCoordinatorModel(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public IDevice SourceDevice { get; protected set; }
        public IDevice DestinationDevice { get; protected set; }

        public IEnumerable<DeviceSwitchMemberModel> Members
        {
            get { return _members.ToArray(); }
        }

        /// <summary>A participant enlists; false when it can't (it enlisted already, or lacks an operation).</summary>
        public virtual bool RequestParticipation(DeviceSwitchMemberModel participant)
        {
            if (participant == null || _members.Contains(participant)
                || participant.SourceDeviceOperationModel == null || participant.DestinationDeviceOperationModel == null)
            {
                return false;
            }
            _members.Add(participant);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            _members.Clear();
        }
    }
}
