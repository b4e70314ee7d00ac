/*
 * Exposes one bindable double, ControlWidth, starting at 56, and raises PropertyChanged with that
 * property's name on every assignment.
 */
using System;
using System.ComponentModel;

namespace iep_app
{
    class SimpleSceneContext : INotifyPropertyChanged
    {
        private double control_width = 56;
        public SimpleSceneContext()
        {

        }

        public Double ControlWidth
        {
            get
            {
                return this.control_width;
            }
            set
            {
                this.control_width = value;
                // Skipped when nothing is subscribed, since the event field is then null.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ControlWidth"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
