namespace CalneVio.Common.ViewModel
{
    /// <summary>Keeps a memory bar up to date with the device's storage.</summary>
    public class MemoryController
    {
        private readonly MemoryViewModel _memoryBar;

        public MemoryController(MemoryViewModel memoryBar)
        {
            _memoryBar = memoryBar;
        }

        public void ShowMemoryBar()
        {
            _memoryBar.IsVisible = true;
        }

        public void OnMemoryChanged(object sender, MemoryArgs memoryArgs)
        {
            _memoryBar.SetMemory(memoryArgs.TotalBytes, memoryArgs.FreeBytes);
        }
    }
}
