namespace CalneVio.Common.ViewModel
{
    /// <summary>A device's storage as reported, for the device's page.</summary>
    public class MemoryEventArgs
    {
        public MemoryEventArgs(uint pin, MemoryArgs memoryArgs)
        {
            PIN = pin;
            MemoryArgs = memoryArgs;
        }

        public uint PIN { get; private set; }
        public MemoryArgs MemoryArgs { get; private set; }
    }
}
