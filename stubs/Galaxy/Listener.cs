// Stands in for the Galaxy helper Helpers.Listener, which makes and disposes the SDK's listeners.
using System;

namespace Helpers
{
    public static class Listener
    {
        /// <summary>
        /// Makes the listener if there is none yet.
        /// </summary>
        public static void Create<T>(ref T listener) where T : class, new()
        {
            if (listener == null)
                listener = new T();
        }

        /// <summary>
        /// Disposes the listener, if any, and clears the reference.
        /// </summary>
        public static void Dispose<T>(ref T listener) where T : class, IDisposable
        {
            if (listener != null)
                listener.Dispose();
            listener = null;
        }
    }
}
