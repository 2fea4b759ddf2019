/*
 * Hosts one device as a WPF user control and routes its input to child controls. OnInitialized
 * creates a Device for the stored id and registers InputDataCallback, which queues each batch onto
 * the control's dispatcher. UpdateInputVisuals then passes each value that has a registered
 * control to UpdateControl. When a control reports a change, the RecordEvent hook runs, followed
 * by LogEvent, which raises RecordToFile with that control's RecordSelected flag. Derived controls
 * fill hidControls through CreateControl or AssociateControl and override the hooks.
 */
using System.Windows.Controls;
using FastControl;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace FASTDeviceTester
{
    public partial class HidDeviceControl : UserControl
    {   
        private Device hidDevice;
        private uint deviceId = Device.INVALID_DEVICE_ID;
        /// <summary>
        /// Maps each capability to its display control. Lookups use input values as keys, so a
        /// value finds its control only when it compares equal to the capability under
        /// DeviceHidEntry equality.
        /// </summary>
        protected Dictionary<DeviceHidEntry, HidUserControl> hidControls = new Dictionary<DeviceHidEntry, HidUserControl>();
        protected UpdateInputVisualsDelegate updateInputVisualsDel;

        private RecordToFileEvent recordToFileHandlers;

        private bool _IsRemoved;
      
        public HidDeviceControl()
        {
        }

        public HidDeviceControl(uint devId)
        {
            // Only this constructor creates the delegate that InputDataCallback dispatches.
            deviceId = devId;
            updateInputVisualsDel = new UpdateInputVisualsDelegate(UpdateInputVisuals);
        }

        protected HidUserControl CreateControl(DeviceCapability cap, HidUserControl control)
        {
            // Axis limits are cast to int for the display, and buttons show the capability's text
            // as their number.
            control.HidAssociatedData = cap;
            if (control is DisplayAxis)
            {
                DisplayAxis axisCtrl = control as DisplayAxis;
                axisCtrl.ValueMin = (int)cap.ValueMin;
                axisCtrl.ValueMax = (int)cap.ValueMax;                
                axisCtrl.LabelAxisName.Content = cap.ToString();
            }
            else if (control is DisplayButton)
                (control as DisplayButton).ButtonNumber.Text = cap.ToString();
            // Dictionary.Add throws on a capability that is already registered, so each capability
            // can have only one control.
            hidControls.Add(cap, control);
            
            return control;
        }

        protected void AssociateControl(DeviceHidEntry hidCapability, HidUserControl hidControl)
        {
            hidControls.Add(hidCapability, hidControl);
        }

        protected override void OnInitialized(EventArgs e)
        {
            
            base.OnInitialized(e);
            // The device is created only at initialization, after the constructor has stored the
            // id. An invalid id gives a device with no capabilities and no registered callback.
            hidDevice = new Device(deviceId);
            hidDevice.InputDataDelegate = new Device.InputDataCallbackDelegate(InputDataCallback);
        }

        protected delegate void UpdateInputVisualsDelegate(DeviceInputValue[] inData);

        protected void InputDataCallback(DeviceInputValue[] inData)
        {
            // BeginInvoke queues the update on the control's dispatcher without waiting. The cast
            // to object keeps the array from being taken as the params argument list, so the
            // delegate receives it whole.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, updateInputVisualsDel, (object)inData);
            
        }

        protected void UpdateInputVisuals(DeviceInputValue[] inData)
        {             
            foreach (DeviceInputValue val in inData)
            {
                // Values without a registered control are skipped.
                if (hidControls.ContainsKey(val))
                {                    
                    UpdateControl(val, hidControls[val]);                    
                }
            }

        }

        protected void UpdateControl(DeviceInputValue val, HidUserControl hidControl)
        {
            // UpdateValue's result decides whether the value counts as an event; only then is it
            // recorded and logged, in that order.
            if (hidControl.UpdateValue(val))
            {
                RecordEvent(val);
                LogEvent(val, hidControl.RecordSelected);
            }
            
        }      

        protected virtual void RecordEvent(DeviceInputValue val)
        {   
        }

        protected virtual void LogEvent(DeviceInputValue val, bool bRecord)
        {
            // With no subscribers, nothing is raised.
            if (recordToFileHandlers != null)
            {
                recordToFileHandlers(this, new LogEventArgs(val, bRecord));
            }
  
        }

        public virtual void ShowEventsOnly(bool bEventsOnly)
        {
        }

        public class LogEventArgs : EventArgs
        {
            public DeviceInputValue InputValue;
            public bool IsRecording;
            public LogEventArgs(DeviceInputValue inVal, bool bRecord)
            {
                this.InputValue = inVal;
                this.IsRecording = bRecord;
            }
        };

        public delegate void RecordToFileEvent(object sender, LogEventArgs e);
        public event RecordToFileEvent RecordToFile
        {
            add { recordToFileHandlers += value; }
            remove { recordToFileHandlers -= value; } 
        }
    
        public bool IsRemoved
        {
            get { return _IsRemoved; }
            set
            {
                if (value == false)
                {
                    _IsRemoved = false;
                }
            }
        }

        /// <summary>
        /// Start/pause input thread
        /// </summary>
        public bool IsMonitoring
        {
            get
            {               
                // Before OnInitialized there is no device, so monitoring reads as false.
                if (hidDevice == null)
                {
                    return false;
                }
                return hidDevice.IsRunning;
            }
            set
            {
                // Starts or stops the device's polling; this needs the device created in
                // OnInitialized.
                hidDevice.IsRunning = value;
            }
        }

        /// <summary>
        /// The current device name.
        /// </summary>
        public string DeviceName
        {
            get
            {
                // Before OnInitialized the name reads N/A.
                if (hidDevice == null)
                {
                    return "N/A";
                }
                else
                {
                    return hidDevice.DeviceName;
                }                
            }
        }

        public uint DeviceId
        {
            get
            {
                return deviceId;
            }
        }

        /// <summary>
        /// The Device associated with this Control.
        /// </summary>
        protected Device AssociatedDevice
        {            
            get
            {               
                return hidDevice;                
            }
        }

        /// <summary>
        /// Returns the list of axes.
        /// </summary>
        public List<DeviceCapability> Axes
        {
            get {return AssociatedDevice.Axes;}
        }

        
        /// <summary>
        /// Returns the list of axes ordered by usage.
        /// </summary>
        public List<DeviceCapability> AxesSorted
        {
            get { return AssociatedDevice.AxesSorted; }
        }


        /// <summary>
        /// Returns the list of buttons.
        /// </summary>
        public List<DeviceCapability> Buttons
        {
            get { return AssociatedDevice.Buttons ;}
        }

        
        /// <summary>
        /// Return the list of hats.
        /// </summary>
        public List<DeviceCapability> Hats
        {
            get { return AssociatedDevice.Hats; }
        }

        /// <summary>
        /// Returns true if current device is virtual.
        /// </summary>
        public bool IsVirtual
        {
            get { return hidDevice.IsVirtual; }
        }

        public bool IsKeyboard
        {
            get { return hidDevice.IsKeyboard; }
        }

        /// <summary>
        /// Overriden to.string method.
        /// </summary>
        /// <returns>the device name</returns>
        public override string ToString()
        {
            return DeviceName;
        }

        /// <summary>
        /// Releases the associated device.
        /// </summary>
        public void CleanUp()
        {
            // Stops polling, detaches the native callback and frees its handle; once the device id
            // is invalid, further calls return at once.
            hidDevice.CleanUp();
        }
    }
}
