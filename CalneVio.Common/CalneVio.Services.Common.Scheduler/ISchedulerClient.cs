namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>Something that schedules work, as the scheduler names it.</summary>
    public interface ISchedulerClient
    {
        string Name { get; }
        string Status { get; }
    }
}
