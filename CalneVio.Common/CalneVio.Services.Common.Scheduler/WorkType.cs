/*
 * The kinds of work an item reports through its Type property.
 */
namespace CalneVio.Services.Common.Scheduler
{
    public enum WorkType
    {
        Execute,
        DeviceOperationMetadataRefresh
    }
}
