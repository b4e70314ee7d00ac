namespace iep_interop_main
{
    /// <summary>
    /// Holds no state and has no members beyond the default constructor.
    /// </summary>
    public class Log
    {
        public Log()
        {
        }
    }
}
