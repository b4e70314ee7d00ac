using System;

namespace iep_interop_main
{
    public partial class IepCameraFunction : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares them; they stay null until other code assigns them.
        /// </summary>
        public static unsafe void* configupdatehandler = null;
        public static unsafe void* terminatehandler = null;
        
        public IepCameraFunction()
        {

        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no native handle yet, so both branches have nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
