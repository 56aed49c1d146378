using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Models
{
    /// <summary>The work of a participant on one device (backup of the old one, restore of the new one).</summary>
    public abstract class DeviceSwitchOperationModel
    {
        protected DeviceSwitchOperationModel()
        {
            OperationProgress = new ProgressViewModel();
        }

        /// <summary>The operation's progress; cancelling it stops the operation.</summary>
        public ProgressViewModel OperationProgress { get; private set; }

        /// <summary>Runs the operation (on a worker thread) and reports what came of it.</summary>
        public abstract DeviceSwitchOperationResult PerformOperation();
    }
}
