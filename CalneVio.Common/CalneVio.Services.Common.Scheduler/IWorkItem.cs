using Torrora.Common.Utilities;

namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>A piece of work that a scheduler runs.</summary>
    public interface IWorkItem
    {
        string Name { get; }
        WorkType Type { get; }

        /// <summary>The work's progress, or null.</summary>
        INotifyProgress Progress { get; }

        bool IsCompleted { get; }
        bool IsCancelled { get; }

        void Execute();
        void Cancel();
    }
}
