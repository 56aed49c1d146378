using System;
using System.Collections.Generic;

namespace CalneVio.Common.Utils
{
    /// <summary>A list that disposes its items when it is disposed.</summary>
    public class DisposableList<T> : List<T>, IDisposable where T : IDisposable
    {
        public DisposableList(IEnumerable<T> items)
            : base(items)
        {
        }

        public void Dispose()
        {
            foreach (T item in this)
            {
                item.Dispose();
            }
            Clear();
        }
    }
}
