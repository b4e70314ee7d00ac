/*
 * Internal enum with three states: Initializing, Reading and Setting.
 */
namespace iep_app
{
    internal enum DynamicContextState
    {
        Initializing,
        Reading,
        Setting
    }
}
