using System.Threading;

namespace BulletinBoard
{
    /// <summary>
    /// Wrapper class for the single instance mutex
    /// </summary>
    static class SingleMutex
    {
        private static Mutex _mutex;

        public static bool IsFirstInstance(string mutexName)
        {
            _mutex = new Mutex(false, mutexName);
            // With a zero timeout WaitOne returns at once; false means another thread or process
            // already owns the named mutex.
            if (_mutex.WaitOne(0, false) == false)
            {
                return false;
            }

            return true;
        }

        public static void Release()
        {
            if (_mutex != null)
            {
                // ReleaseMutex must run on the thread that acquired the mutex, after
                // IsFirstInstance returned true.
                _mutex.ReleaseMutex();
                _mutex = null;
            }
        }
    }
}
