namespace CalneVio.Common.Handlers
{
    /// <summary>
    /// Decides what a drop target does with dropped data.
    /// </summary>
    public interface IDropTargetHandler
    {
        bool CanDrop(object data);

        void Drop(object data);
    }
}
