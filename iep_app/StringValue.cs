/*
 * Wraps one string, empty by default, and compares instances by their contents rather than by
 * reference.
 */
namespace iep_app
{
    internal class StringValue
    {
        
        private string value;
        public StringValue()
        {
            value = string.Empty;
        }
        public StringValue(string other)
        {
            value = other;
        }
        public bool IsEqual(StringValue other)
        {
            // String == compares characters ordinally, so two null values count as equal, but a
            // null argument throws.
            return this.value == other.value;
        }
        public string GetString()
        {
            return value;
        }
    }
}
