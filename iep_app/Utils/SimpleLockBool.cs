/*
 * Wraps a bool that is read under a private lock, with implicit conversions both ways so that
 * fields of this type can be tested and assigned like plain bools.
 */
namespace iep_app.Utils
{
    public class SimpleLockBool
    {
        private readonly object lockObject = new object();
        private bool internal_value;

        public SimpleLockBool()
        {
            lock (lockObject)
            {
                internal_value = false;
            }
        }

        public SimpleLockBool(bool value)
        {
            lock (lockObject)
            {
                internal_value = value;
            }
        }

        public static implicit operator bool(SimpleLockBool sl)
        {
            lock (sl.lockObject)
            {
                return sl.internal_value;
            }
        }

        /// <summary>
        /// Each assignment of a bool creates a new instance. A field assignment replaces the
        /// reference rather than changing the held value under the lock.
        /// </summary>
        public static implicit operator SimpleLockBool(bool t)
        {
            return new SimpleLockBool(t);
        }
    }
}
