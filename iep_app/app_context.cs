/*
 * Holds colour-temperature limits read from the interop layer, plus a generic value paired with a
 * change flag.
 */
using iep_interop_main;
using System;

namespace iep_app
{
    class StaticContext
    {
        public int min_color_temp { get; set; }
        public int max_color_temp { get; set; }
        public int default_color_temp { get; set; }
        public TimeSpan max_trans_dura { get; set; }
        public void ReadStaticInfo(IepInterOpSetting iep_setting)
        {
            this.min_color_temp = IepFunction.GetMinColorTemperature();
            this.max_color_temp = IepFunction.GetMaxColorTemperature();
            this.default_color_temp = 6600;
            // The setting object must not be null. The duration comes from it, while the
            // temperature limits come from IepFunction.
            this.max_trans_dura = iep_setting.GetMaxTransitionDuration();
        }
    }
    class DynamicValue<T>
        where T : new()
    {
        public T value;
        /// <summary>
        /// Starts false and nothing here sets it, so callers must raise and clear it themselves.
        /// </summary>
        public bool is_changed;

        public DynamicValue()
        {
            // The new() constraint means value starts default-constructed rather than null.
            this.value = new T();
            this.is_changed = false;
        }
    }
}
