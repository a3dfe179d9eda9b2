using System;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Utilities
{
    public static class CancellationExtensions
    {
        /// <summary>
        /// Throws a TaskCanceledException when the token is cancelled or its source is disposed
        /// </summary>
        public static void ThrowIfCanceledOrDisposed(this CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            try
            {
                // the wait handle of a disposed source throws
                _ = ct.WaitHandle;
            }
            catch (ObjectDisposedException)
            {
                throw new TaskCanceledException();
            }
        }

        public static bool IsCanceled(this CancellationToken ct)
        {
            return ct.IsCancellationRequested;
        }

        /// <summary>
        /// Cancels the source and ignores an already disposed one
        /// </summary>
        public static void SafeCancel(this CancellationTokenSource cts)
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // already disposed
            }
        }
    }
}
