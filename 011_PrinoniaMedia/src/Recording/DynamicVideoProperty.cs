/*
 * Describes one adjustable camera or video setting: its kind, range, step and whether automatic
 * mode is supported. It holds its video source through a weak reference and raises
 * PropertyChanged. Value, IsAuto and ToString call Update before reading their fields.
 */
using System;
using Prinonia.Media.Util;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prinonia.Media.Recording {
    public partial class DynamicVideoProperty : INotifyPropertyChanged {
        /// <summary>
        /// Weak, so this object does not keep the video source alive.
        /// </summary>
        private WeakReference m_videoSource;
        private int m_value;
        private int m_defaultValue;
        private int m_minValue;
        private int m_maxValue;
        private int m_step;
        private bool m_isAuto;
        private bool m_supportsAuto;
        private VideoInputProperty m_videoPropertyType;

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Adding and removing handlers are synchronized on this instance.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            if(PropertyChanged != null) {
                PropertyChanged(this, e);
            }
        }
        #endregion

        #region Read-only properties
        public VideoInputProperty VideoProperty { get { return m_videoPropertyType; } }
        public int DefaultValue { get { return m_defaultValue; } }
        public int Minimum { get { return m_minValue; } }
        public int Maximum { get { return m_maxValue; } }
        public int Step { get { return m_step; } }
        #endregion

        public int Value {
            get {
                Update();
                return m_value;
            }
        }

        public bool SupportsAuto { get { return this.m_supportsAuto; } }

        public bool IsAuto {
            get {
                Update();
                return m_isAuto;
            }
        }

        public override string ToString() {
            Update();
            // Uses the property's Name, as in "Brightness: 128".
            return String.Format("{0}: {1}", m_videoPropertyType, this.m_value);
        }
    }
}
