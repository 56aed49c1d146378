namespace CalneVio.Shell.Interfaces
{
    /// <summary>
    /// A token that keeps the whole UI locked for one device operation.
    /// </summary>
    public interface IGlobalOperationUILock
    {
    }
}
