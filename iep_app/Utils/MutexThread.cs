/*
 * Runs a lock callback and an unlock callback on one long-lived background thread, so both always
 * execute on that same thread whichever thread calls lock_mutex or unlock_mutex. A caller sets
 * do_lock, signals action_sema and blocks on result_sema. The worker reads the flag, runs the
 * matching callback and signals back, so each call returns only after its callback has finished.
 */
using System.Threading;

namespace iep_app.Utils
{
    public class MutexThread
    {
        private readonly object action_locker = new object();
        private readonly object locker = new object();
        private bool do_lock;
        /// <summary>
        /// Both semaphores start empty and allow at most one count, so requests must not overlap. A
        /// caller must have returned before another call begins.
        /// </summary>
        private SemaphoreSlim action_sema = new SemaphoreSlim(0, 1);
        private SemaphoreSlim result_sema = new SemaphoreSlim(0, 1);
        private Thread work_thread;
        private bool lock_result;

        public MutexThread(System.Func<bool> lock_action, System.Action unlock_action)
        {
            work_thread = new Thread(() =>
            {
                // The loop never exits. The thread lives as long as the process does, and
                // IsBackground lets the process end without it.
                while (true)
                {
                    action_sema.Wait();
                    bool cur_do_lock;
                    lock (action_locker)
                    {
                        cur_do_lock = do_lock;
                    }
                    if (cur_do_lock)
                    {
                        lock (locker)
                        {
                            // The result is stored under locker so the caller's read in lock_mutex
                            // sees the value written by this thread.
                            lock_result = lock_action();
                        }
                    }
                    else
                    {
                        unlock_action();
                    }
                    result_sema.Release();
                }
            });
            work_thread.IsBackground = true;
            work_thread.Start();
        }
        public bool lock_mutex()
        {
            lock (action_locker)
            {
                do_lock = true;
            }
            action_sema.Release();
            // Blocks until the worker has run lock_action, which is what makes this call
            // synchronous.
            result_sema.Wait();
            lock (locker)
            {
                return lock_result;
            }
        }
        public void unlock_mutex()
        {
            lock (action_locker)
            {
                do_lock = false;
            }
            action_sema.Release();
            // Waits for unlock_action to finish, so after this returns the release has already
            // happened on the worker thread.
            result_sema.Wait();
        }
    }
}
