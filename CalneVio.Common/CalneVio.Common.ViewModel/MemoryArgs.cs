/*
 * Carries a storage reading in bytes, which MemoryController passes on to
 * MemoryViewModel.SetMemory.
 */
using System;

namespace CalneVio.Common.ViewModel
{
    /// <summary>A device's storage: total and free bytes.</summary>
    public class MemoryArgs : EventArgs
    {
        public MemoryArgs(long totalBytes, long freeBytes)
        {
            TotalBytes = totalBytes;
            FreeBytes = freeBytes;
        }

        public long TotalBytes { get; private set; }
        public long FreeBytes { get; private set; }
    }
}
