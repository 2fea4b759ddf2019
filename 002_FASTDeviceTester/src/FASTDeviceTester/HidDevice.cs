/*
 * Holds a display device together with a name and an image so it can be shown in bound views, and
 * raises PropertyChanged when the name or image changes so those views refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FASTDeviceTester
{
    public class HidDevice : INotifyPropertyChanged
    {
        private ImageSource _checked;
        private string _deviceName;
        private DisplayDevice _device;

        /// <summary>
        /// Leaves the name, image and device null until they are set through the properties.
        /// </summary>
        public HidDevice()
        {}

        /// <summary>
        /// Copies the device's name once, so changing Device later does not update DeviceName; a
        /// null dev throws here.
        /// </summary>
        public HidDevice(ImageSource img, DisplayDevice dev)
        {
            _deviceName = dev.DeviceName;
            _checked = img;
            _device = dev;
        }


        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        public ImageSource Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                NotifyPropertyChanged("Checked");
            }
        }

        /// <summary>
        /// Assigning Device raises no PropertyChanged, unlike DeviceName and Checked.
        /// </summary>
        public DisplayDevice Device
        {
        	get 
        	{
        		return _device;
        		}
            set
            {
                _device = value;
            }
        }



        // Declare the PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;

        // NotifyPropertyChanged will raise the PropertyChanged event
        // for the given property name.
        public void NotifyPropertyChanged(string propertyName)
        {
            // The event is null while no handler is subscribed, so raising it without this check
            // would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
      
    }
}
