using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// Releases the COM objects handed to ManageLifetime when it is disposed, in the reverse order
    /// they were added. Objects that are not COM objects are left to the garbage collector.
    /// </summary>
    public class ComReleaser : IDisposable
    {
        private readonly List<object> _objects = new List<object>();
        private bool _disposed;

        public void ManageLifetime(object o)
        {
            if (o != null)
                _objects.Add(o);
        }

        /// <summary>
        /// Releases all references to a COM object at once.
        /// </summary>
        public static void ReleaseCOMObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                while (Marshal.ReleaseComObject(o) > 0) { }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            for (int i = _objects.Count - 1; i >= 0; i--)
                ReleaseCOMObject(_objects[i]);
            _objects.Clear();
            GC.SuppressFinalize(this);
        }
    }
}
