using System;
using System.Threading;

namespace Zaltenor.Toys
{
    /// <summary>
    /// Holds a machine-wide named mutex while it lives, so that the program's running copies do not
    /// build or write shared settings at the same time.
    /// </summary>
    public class GlobalLocker : IDisposable
    {
        private readonly Mutex _mutex;
        private bool _owned;

        public GlobalLocker() : this("Zaltenor.Toys.GlobalLocker") { }

        public GlobalLocker(string name)
        {
            _mutex = new Mutex(false, name);
            try
            {
                _owned = _mutex.WaitOne(TimeSpan.FromSeconds(30));
            }
            catch (AbandonedMutexException)
            {
                _owned = true;
            }
        }

        public void Dispose()
        {
            if (_owned)
                _mutex.ReleaseMutex();
            _owned = false;
            _mutex.Dispose();
        }
    }
}
