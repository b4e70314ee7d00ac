/*
 * Holds the editable values of one scene (its text, its name, a pending new name and three integer
 * settings) as an INotifyPropertyChanged object, so a bound view sees each change. Every setter
 * stores the value first and then raises PropertyChanged with that property's name; nothing
 * validates or clamps the values.
 */
using System;
using System.ComponentModel;

namespace iep_app
{
    class SceneContext : INotifyPropertyChanged
    {
        private String scene_text = "";
        private String name = "";
        private String new_name = "";
        /// <summary>
        /// The three integer settings start at 6600, 80 and 50 and accept any int, including
        /// negatives, since the setters pass the value straight through.
        /// </summary>
        private int color_temperature = 6600;
        private int brightness = 80;
        private int contrast_ratio = 50;

        public SceneContext()
        {

        }

        public String SceneText
        {
            get
            {
                return this.scene_text;
            }
            set
            {
                this.scene_text = value;
                // PropertyChanged is null while no handler is subscribed, so this check keeps an
                // unbound instance from throwing on assignment.
                if (this.PropertyChanged != null)
                {
                    // The string must match the property name exactly; a misspelled name would
                    // notify listeners of a property that does not exist, and the bound value
                    // would not refresh.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SceneText"));
                }
            }
        }

        public String Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }


        public String NewName
        {
            get
            {
                return this.new_name;
            }
            set
            {
                this.new_name = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("NewName"));
                }
            }
        }

        public int ColorTemperature
        {
            get
            {
                return this.color_temperature;
            }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                this.color_temperature = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ColorTemperature"));
                }
            }
        }

        public int Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Brightness"));
                }
            }
        }


        public int ContrastRatio
        {
            get
            {
                return this.contrast_ratio;
            }
            set
            {
                this.contrast_ratio = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ContrastRatio"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
