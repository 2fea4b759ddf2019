using System;
using System.Runtime.InteropServices;
using WinForms = System.Windows.Forms;
using System.Collections.Generic;
using FastControl;

namespace FASTDeviceTester
{
    partial class HidDeviceControl
    {
        #region Inner classes
        /// <summary>
        /// Class storing device data and handling logic for device. 
        /// This class uses more complex interop to use aspects of framework 
        /// for callbacks from C#;
        /// </summary>
        public class Device
        {
            /// <summary>
            /// Marks a Device with no native device behind it; CleanUp does nothing while the id
            /// has this value.
            /// </summary>
            public const uint INVALID_DEVICE_ID = 0xffffffff;
            public delegate void InputDataCallbackDelegate(DeviceInputValue[] inputData);

            public InputDataCallbackDelegate InputDataDelegate;

            private DeviceCapability[] devCapabilities;
            private uint _deviceId = INVALID_DEVICE_ID;
            private string _deviceName;
            private bool _bIsVirtual;

            private TmHidRaw.TmHRReadDeviceValuesDelegate delegateValues;
            private GCHandle TmHRValuesCallbackhandle;
            private bool _bPolling;

            /// <summary>
            /// Get this device id.
            /// </summary>
            public uint DeviceID
            {
              get {return _deviceId;}
            }

            /// <summary>
            /// Get the current device name. 
            /// </summary>
            public string DeviceName
            {
                get { return _deviceName;}
            }    

            /// <summary>
            /// Get number of buttons.
            /// </summary>
            public int ButtonsNumber
            {
                get { return Buttons.Count; }
            }

            /// <summary>
            /// Get number of axes.
            /// </summary>
            public int AxesNumber
            {
                get { return Axes.Count; }
            }

            /// <summary>
            /// Get number of hats
            /// </summary>
            public int HatsNumber
            {
                get { return Hats.Count; }
            }

            /// <summary>
            /// Get a list of hats (POV controls).
            /// </summary>
            public List<DeviceCapability> Hats
            {
                get
                {
                    List<DeviceCapability> dl = new List<DeviceCapability>();
                    if (devCapabilities == null)
                    {
                        return dl;
                    }
                    foreach (DeviceCapability d in devCapabilities)
                    {
                        if (d.IsHat == true)
                        {
                            dl.Add(d);
                        }
                    }
                    return dl;
                }
            }

            /// <summary>
            /// Get a list of buttons.  
            /// </summary>
            public List<DeviceCapability> Buttons
            {
                get
                {
                    List<DeviceCapability> dl = new List<DeviceCapability>();
                    if (devCapabilities == null)
                    {
                        return dl;
                    }
                    foreach (DeviceCapability d in devCapabilities)
                    {
                        if (d.IsButton == true)
                        {
                            dl.Add(d);
                        }
                    }
                    return dl;
                }
            }            

            /// <summary>
            /// Get a list of axes.
            /// </summary>
            public List<DeviceCapability> Axes
            {
                get
                {
                    List<DeviceCapability> dl = new List<DeviceCapability>();
                    if (devCapabilities == null)
                    {
                        return dl;
                    }
                    foreach (DeviceCapability d in devCapabilities)
                    {
                        if (d.IsAxis == true)
                        {
                            dl.Add(d);
                        }
                    }
                    return dl;
                }
            }

            /// <summary>
            /// Get a list of axes sorted by Usage ID.
            /// </summary>
            public List<DeviceCapability> AxesSorted
            {
                get
                {
                    List<DeviceCapability> devCaps = Axes;
                    devCaps.Sort();
                    // Axes builds a new list on every call, so sorting it here leaves the device's
                    // capability array unchanged.
                    return devCaps;
                }
            }

            /// <summary>
            /// Start/Pause the Input thread.
            /// </summary>
            public bool IsRunning
            {
                get { return GetInputThreadState(); }
                set
                {
                    if (value && !IsRunning)
                    {
                        StartInputThread();
                    }
                    if (!value && IsRunning)
                    {
                        StopInputThread();
                    }
                }
            }

            public bool IsVirtual
            {
                get { return _bIsVirtual;}
            }

            private bool _IsKeyboard;

            public bool IsKeyboard
            {
                get { return _IsKeyboard; }
            }

            /// <summary>
            /// Get an instance of HID Device.
            /// </summary>
            /// <param name="deviceId"></param>
            public Device(uint deviceId)
            {
                _deviceId = INVALID_DEVICE_ID;
                if (deviceId == INVALID_DEVICE_ID)
                {
                    return;
                }
                _deviceId = deviceId;
                _bIsVirtual = TmHidRaw.TmHRIsDeviceVirtualEx(deviceId);
                GetDeviceCapabilities();
                // _deviceName is set only for a valid id; for INVALID_DEVICE_ID it stays null.
                TmHidRaw.TmHRGetDeviceNameEx(_deviceId, out _deviceName);
                delegateValues = TmHRReadValuesCallback;
                // The handle keeps the delegate passed to native code from being collected while
                // it is registered as a callback.
                TmHRValuesCallbackhandle = GCHandle.Alloc(delegateValues);
                TmHidRaw.TmHRSetReadDeviceValuesCallback(deviceId, delegateValues, IntPtr.Zero);
                // A device with no axes, no hats and at least 255 buttons is treated as a
                // keyboard.
                if (AxesNumber == 0 && HatsNumber == 0 && ButtonsNumber >= 255)
                {
                    _IsKeyboard = true;
                }
            }

            /// <summary>
            /// A finalizer runs on the finalizer thread, and CleanUp makes native calls from there
            /// too.
            /// </summary>
            ~Device()
            {
                CleanUp();
            }

            public void CleanUp()
            {
                if (_deviceId == INVALID_DEVICE_ID)
                {
                    return;
                }
                // Polling is stopped and the callback unregistered before the GC handle is freed,
                // so native code is not left holding a delegate that may be collected.
                IsRunning = false;
                TmHidRaw.TmHRSetReadDeviceValuesCallback(_deviceId, null, IntPtr.Zero);
                // Setting the id to INVALID_DEVICE_ID first makes a second CleanUp call, including
                // one from the finalizer, return early and not free the handle twice.
                _deviceId = INVALID_DEVICE_ID;
                TmHRValuesCallbackhandle.Free();
            }
            /// <summary>
            /// Load device capabilities for current device.
            /// </summary>
            /// <returns>Teminate code.</returns>
            private uint GetDeviceCapabilities()
            {
                uint status = TmHidRaw.TmHRGetDeviceCapabilitiesEx(_deviceId, out devCapabilities);
                return status;
            }

            /// <summary>
            /// Managed C# delegate for value callback
            /// </summary>
            /// <param name="param"></param>
            /// <param name="data"></param>
            /// <param name="numElements"></param>
            /// <returns></returns>
            private int TmHRReadValuesCallback(IntPtr param, IntPtr data, UInt32 numElements)
            {
                DeviceInputValue[] devValuesManaged = new DeviceInputValue[numElements];
                DateTime now = DateTime.Now;
                IntPtr tmpParam = data;
                for (int i = 0; i < (int)numElements; i++)
                {
                    DeviceValuesStructure dvs = new DeviceValuesStructure();
                    Marshal.PtrToStructure(tmpParam, dvs);
                    devValuesManaged[i] = new DeviceInputValue(dvs, now);
                    tmpParam += Marshal.SizeOf(dvs);
                }

                if (InputDataDelegate != null)
                {
                    InputDataDelegate(devValuesManaged);
                }

                return 0;
            }

            /// <summary>
            /// Method for starting the input thread.
            /// </summary>
            /// <returns>Teminate code.</returns>            
            private uint StartInputThread()
            {                
                // The callback is registered again before polling is switched on.
                TmHidRaw.TmHRSetReadDeviceValuesCallback(_deviceId, delegateValues, IntPtr.Zero);
                _bPolling = true;
                return TmHidRaw.TmHRSetPolling(_deviceId, 1);
            }

            /// <summary>
            /// Method for stopping the input thread.
            /// </summary>
            /// <returns>Teminate code.</returns>
            private uint StopInputThread()
            {
                _bPolling = false;
                return TmHidRaw.TmHRSetPolling(_deviceId, 0);
            }

            /// <summary>
            /// Get a bool value indicating wether or not the input thread is still running.
            /// </summary>
            /// <returns></returns>
            private bool GetInputThreadState()
            {
                // Polling is on from StartInputThread until StopInputThread.
                return _bPolling;
            }
        }
        #endregion
    }
}
