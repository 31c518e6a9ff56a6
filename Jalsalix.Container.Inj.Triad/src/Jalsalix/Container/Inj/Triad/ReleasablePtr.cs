/*
 * Holds a non-zero COM interface pointer and drops one reference on it through Marshal.Release, on
 * Dispose or otherwise from the finalizer; only the first call releases.
 */
using System;
using System.Runtime.InteropServices;
using Jalsalix.Utility;

namespace Jalsalix.Container.Inj.Triad
{
    public class ReleasablePtr : IDisposable
    {
        private bool disposedValue;
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(ReleasablePtr));

        public IntPtr Value { get; private set; }

        public ReleasablePtr(IntPtr value)
        {
            // A zero pointer is rejected here.
            if (value == IntPtr.Zero)
                throw new ArgumentNullException("value");
            this.Value = value;
        }

        ~ReleasablePtr()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The release has been done, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    Marshal.Release(Value);
                    Value = IntPtr.Zero;
                }
                catch(Exception ex)
                {
                    // A failed release is logged, not thrown, and the object is still marked
                    // disposed, so it is never retried.
                    logger.LogError("Dispose", "Failed to release pointer", null, ex);
                }

                disposedValue = true;
            }
        }
    }
}
