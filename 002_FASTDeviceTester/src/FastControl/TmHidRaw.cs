/*
 * Declares the P/Invoke entry points of the native TmHidRaw library and wraps the ones that hand
 * back native memory. Each Ex wrapper calls the raw function and copies the returned strings or
 * records into managed values. For device names, id lists and capabilities, the wrapper then
 * releases the native buffer with TmHRFree. The wrappers treat a native result code of 0 as
 * success.
 */
using System;
using System.Runtime.InteropServices;

namespace FastControl
{
    /// <summary>
    /// Kinds of event passed to the handler registered with TmHRSetNotificationHandler.
    /// </summary>
    public enum TmHRNotifType
    {
        DeviceAdd,
        DeviceRemoved,
        ScriptStateChanged,
    }
 
    /// <summary>
    /// The private externs are called only by the Ex wrappers in this class, which turn native
    /// buffers into managed arrays and strings.
    /// </summary>
    class TmHidRaw
    {
        /// <summary>
        /// The tag is marshaled as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("TmHidRaw", EntryPoint = "TmHRAllocate")]
        public static extern IntPtr TmHRAllocate(UInt32 size, [MarshalAs(UnmanagedType.LPWStr)]string tag); 

        [DllImport("TmHidRaw", EntryPoint = "TmHRFree")]
        public static extern UInt32 TmHRFree(IntPtr adr); 

        [DllImport("TmHidRaw", EntryPoint = "TmHRFreeWithTag")]
        public static extern UInt32 TmHRFreeWithTag(IntPtr adr, [MarshalAs(UnmanagedType.LPWStr)] string tag);

        [DllImport("TmHidRaw", EntryPoint = "TmHRInitialize")]
        public static extern UInt32 TmHRInitialize();

        [DllImport("TmHidRaw", EntryPoint = "TmHRUnInitialize")]
        public static extern UInt32 TmHRUnInitialize();

        [DllImport("TmHidRaw", EntryPoint = "TmHRUpdateHidDevicesList")]
        public static extern UInt32 TmHRUpdateHidDevicesList();

        [DllImport("TmHidRaw", EntryPoint = "TmHRGetDevicesList")]
        unsafe private static extern UInt32 TmHRGetDevicesList(out IntPtr devices, out UInt32 numDevs);

        /// <summary>
        /// A delegate handed to native code must stay referenced on the managed side while it is
        /// registered. Otherwise the garbage collector may collect it while native code still holds
        /// the callback.
        /// </summary>
        public delegate int TmHRNotificationHandlerDelegate(TmHRNotifType notif, UInt32 notifParam, System.IntPtr lParam);

        [DllImport("TmHidRaw", EntryPoint = "TmHRSetNotificationHandler")]
        public static extern UInt32 TmHRSetNotificationHandler(TmHRNotificationHandlerDelegate notif, System.IntPtr lParam);

        [DllImport("TmHidRaw", EntryPoint = "TmHRGetDeviceCapabilities")]
        unsafe private static extern UInt32 TmHRGetDeviceCapabilities(UInt32 deviceId, out IntPtr capab, out UInt32 numCap);

        [DllImport("TmHidRaw", EntryPoint = "TmHRIsDeviceVirtual")]
        unsafe private static extern UInt32 TmHRIsDeviceVirtual(UInt32 devId, out byte bVirtual);

        /// <summary>
        /// Like the notification handler, a delegate registered here must be kept alive by the
        /// caller for as long as the callback can fire.
        /// </summary>
        public delegate int TmHRReadDeviceValuesDelegate(IntPtr param, IntPtr data, UInt32 numElements);
        [DllImport("TmHidRaw", EntryPoint = "TmHRSetReadDeviceValuesCallback")]
        public static extern UInt32 TmHRSetReadDeviceValuesCallback(UInt32 deviceId, TmHRReadDeviceValuesDelegate del, System.IntPtr param);

        [DllImport("TmHidRaw", EntryPoint = "TmHRSetPolling")]
        public static extern UInt32 TmHRSetPolling(UInt32 deviceId, byte bEnabled);

        [DllImport("TmHidRaw", EntryPoint = "TmHRGetDeviceName")]
        unsafe private static extern UInt32 TmHRGetDeviceName(UInt32 deviceId, out IntPtr deviceName);

        [DllImport("TmHidRaw", EntryPoint = "TmHRFilterGetScriptRunning")]
        public static extern UInt32 TmHRFilterGetScriptRunning(out byte bRunning);

        [DllImport("TmHidRaw", EntryPoint = "TmHRFilterGetDevicesList")]
        unsafe private static extern UInt32 TmHRFilterGetDevicesList(out IntPtr devices, out UInt32 numDevs);

        [DllImport("TmHidRaw", EntryPoint = "TmHRDirectInputGetVirtualDevicesList")]
        unsafe private static extern UInt32 TmHRDirectInputGetVirtualDevicesList(out IntPtr devices, out UInt32 numDevs);

        [DllImport("TmHidRaw", EntryPoint = "TmHRDirectInputGetVirtualKeyboardBtnsName")]

        unsafe private static extern UInt32 TmHRDirectInputGetVirtualKeyboardBtnsName(UInt32 btnNumber, out IntPtr btnName);

        /// <summary>
        /// Any non-zero flag counts as virtual. The result code of the native call is not checked.
        /// </summary>
        public static bool TmHRIsDeviceVirtualEx(UInt32 devId)
        {
            byte bVal = 0;
            TmHRIsDeviceVirtual(devId, out bVal);
            return bVal != 0;
        }


        unsafe public static UInt32 TmHRGetDeviceNameEx(UInt32 deviceId, out string deviceName)
        { 
            UInt32 res;
            IntPtr ptrDevName = (IntPtr)null;
            res = TmHRGetDeviceName(deviceId, out ptrDevName);
            // The name is copied as UTF-16 before the native buffer is freed, and this happens
            // even when res is non-zero. A null pointer gives a null name.
            deviceName = Marshal.PtrToStringUni(ptrDevName);
            TmHRFree(ptrDevName);
            return res;
        }

        unsafe public static string TmHRDirectInputGetVirtualKeyboardBtnsNameEx(UInt32 btnNumber)
        {
            UInt32 res;
            IntPtr ptrDevName = (IntPtr)null;
            res = TmHRDirectInputGetVirtualKeyboardBtnsName(btnNumber, out ptrDevName);
            
            // A non-zero result returns an empty string. On success the buffer is read with
            // PtrToStringAuto, which reads UTF-16 on Windows, and it is not passed to TmHRFree.
            if (res != 0) return "";
            string deviceName = Marshal.PtrToStringAuto(ptrDevName);
            return deviceName;
        }

        /// <summary>
        /// The game, filter and virtual device lists come back as native arrays of device indexes,
        /// read by ReadDevicesIds. A failed call gives an empty array.
        /// </summary>
        unsafe public static UInt32 TmHRGetDevicesListEx(out uint[] devicesIds)
        {
            UInt32 res;
            IntPtr ptrDevices = (IntPtr)null;
            UInt32 numDevs = 0;
            res = TmHRGetDevicesList(out ptrDevices, out numDevs);
            devicesIds = ReadDevicesIds(res, ptrDevices, numDevs);
            return res;
        }

        unsafe public static UInt32 TmHRFilterGetDevicesListEx(out uint[] devicesIds)
        {
            UInt32 res;
            IntPtr ptrDevices = (IntPtr)null;
            UInt32 numDevs = 0;
            res = TmHRFilterGetDevicesList(out ptrDevices, out numDevs);
            devicesIds = ReadDevicesIds(res, ptrDevices, numDevs);
            return res;
        }

        unsafe public static UInt32 TmHRDirectInputGetVirtualDevicesListEx(out uint[] devicesIds)
        {
            UInt32 res;
            IntPtr ptrDevices = (IntPtr)null;
            UInt32 numDevs = 0;
            res = TmHRDirectInputGetVirtualDevicesList(out ptrDevices, out numDevs);
            devicesIds = ReadDevicesIds(res, ptrDevices, numDevs);
            return res;
        }

        /// <summary>
        /// Copies numDevs consecutive DeviceIndexStructure records, then releases the native array
        /// with TmHRFree. On a non-zero result nothing is read or freed.
        /// </summary>
        private static uint[] ReadDevicesIds(UInt32 res, IntPtr ptrDevices, UInt32 numDevs)
        {
            // Failure returns an empty array rather than null, so callers can loop over the result
            // without a check.
            if (res != 0) return new uint[0];
            uint[] devicesIds = new uint[numDevs];
            IntPtr ptr = ptrDevices;
            for (int i = 0; i < (int)numDevs; i++)
            {
                DeviceIndexStructure dis = new DeviceIndexStructure();
                // The object overload of PtrToStructure fills the given instance in place, which
                // requires DeviceIndexStructure to be a class with a defined layout.
                Marshal.PtrToStructure(ptr, dis);
                devicesIds[i] = dis.devIndex;
                // Records are contiguous, so the pointer steps by the marshaled size of one
                // record. If a record marshals to 4 bytes, the third one starts at ptrDevices + 8.
                ptr += Marshal.SizeOf(dis);
            }
            // Freed only after every id has been copied out. With a count of 0 the empty array is
            // still released.
            TmHRFree(ptrDevices);
            return devicesIds;
        }

        /// <summary>
        /// Each native DeviceCapabilityStructure becomes a DeviceCapability, then the array is
        /// released with TmHRFree. A failed call gives an empty array and frees nothing.
        /// </summary>
        unsafe public static UInt32 TmHRGetDeviceCapabilitiesEx(UInt32 deviceId, out DeviceCapability[] capabilities)
        {
            UInt32 res;
            IntPtr ptrCapab = (IntPtr)null;
            UInt32 numCap = 0;
            res = TmHRGetDeviceCapabilities(deviceId, out ptrCapab, out numCap);
            if (res != 0)
            {
                capabilities = new DeviceCapability[0];
                return res;
            }
            // A count of 0 gives an empty array, and the native buffer is still passed to TmHRFree
            // below.
            capabilities = new DeviceCapability[numCap];
            IntPtr ptr = ptrCapab;
            for (int i = 0; i < (int)numCap; i++)
            {
                DeviceCapabilityStructure dcs = new DeviceCapabilityStructure();
                Marshal.PtrToStructure(ptr, dcs);
                capabilities[i] = new DeviceCapability(dcs);
                // Steps by one marshaled record, as in ReadDevicesIds.
                ptr += Marshal.SizeOf(dcs);
            }
            TmHRFree(ptrCapab);
            return res;
        }
    }




}
