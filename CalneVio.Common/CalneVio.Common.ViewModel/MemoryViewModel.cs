/*
 * Holds a storage reading and derives the used bytes and the used fraction from it. SetMemory is
 * the only way to change the figures.
 */
namespace CalneVio.Common.ViewModel
{
    /// <summary>The memory bar of a device: total, used and free storage.</summary>
    public class MemoryViewModel : ViewModelBase
    {
        private bool _isVisible;
        private long _totalBytes;
        private long _freeBytes;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
        }

        public long FreeBytes
        {
            get { return _freeBytes; }
        }

        public long UsedBytes
        {
            get { return _totalBytes - _freeBytes; }
        }

        /// <summary>From 0 to 1.</summary>
        public double UsedFraction
        {
            // 1000 total and 250 free give 750 used and 0.75. A total of 0 or less gives 0 instead
            // of dividing by zero.
            get { return _totalBytes <= 0 ? 0 : (double)UsedBytes / _totalBytes; }
        }

        public void SetMemory(long totalBytes, long freeBytes)
        {
            _totalBytes = totalBytes;
            _freeBytes = freeBytes;
            // All four are raised because the derived values change with every reading.
            OnPropertyChanged("TotalBytes");
            OnPropertyChanged("FreeBytes");
            OnPropertyChanged("UsedBytes");
            OnPropertyChanged("UsedFraction");
        }
    }
}
