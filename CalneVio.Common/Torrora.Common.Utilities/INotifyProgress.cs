using System.ComponentModel;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// The progress of running work, which a caller may cancel.
    /// </summary>
    public interface INotifyProgress : INotifyPropertyChanged
    {
        /// <summary>From 0 to 1.</summary>
        double ProgressPercentage { get; set; }
        string Description { get; set; }
        string DescriptionBody { get; set; }
        string Details { get; set; }
        string ToastDescription { get; set; }
        bool CanBeCancelled { get; }
        bool IsCancelled { get; }

        /// <summary>Asks the work to stop; it sees IsCancelled.</summary>
        void Cancel(object sender);
    }
}
