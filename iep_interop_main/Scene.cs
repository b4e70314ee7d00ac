/*
 * Plain data holder for one scene's name, ordering, image settings, preset type and count.
 */
using System;

namespace iep_interop_main
{
    public class Scene
    {
        public string name;
        public long order;
        public long color_temperature;
        public long brightness;
        public long contrast_ratio;
        public Int32 preset_type;

        public long count;
    };
}
