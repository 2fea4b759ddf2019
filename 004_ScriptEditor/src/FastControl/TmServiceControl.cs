/*
 * Declares P/Invoke bindings to a native service-control library and wraps the calls that hand
 * back native memory. Most imports return a uint status code, and every string parameter is passed
 * as a null-terminated UTF-16 pointer. Imports that return a string or structure through an out
 * IntPtr are private. Each public Ex method calls one of them, copies the result into a managed
 * string, array or object with Marshal, and then gives the native block to TmSCFree. The two
 * capability wrappers skip the copy and the free when the status is nonzero. The class keeps no
 * state of its own, so the call order is left to the caller and the library.
 */
using System;
using System.Runtime.InteropServices;

namespace FastControl
{
    // usage protocol for the service: 

    // 1) call TmSCInitializeControl
    // 2) check returned error code and read main service status (application logic: e.g. check if service is running)
    //    --> TmSCGetServiceStatus
    // 3) optional - set callback function for messages - TmSCSetMessageCallback 
    // 4) call one or more commands
    // 5) call TmSCUnInitialize (this call finally closes communication with the service)

    // usage protocol for USB only: 

    // 1) call TmSCInitializeStatus
    // 2) check returned error code and read main service status - TmSCGetServiceStatus
    // 3) call TmSCUsbGetPresentDevices

    internal class TmServiceControl
    {
        /// <summary>
        /// The name has no extension, and every DllImport below uses it. The runtime's library
        /// probing adds the platform extension when it loads the library on the first call.
        /// </summary>
        private const string ServiceControlDll = "TmServiceControl";

        /// <summary>
        /// Instances passed to TmSCSetMessageCallback are turned into native function pointers. The
        /// native side holds no reference the garbage collector can see, so the caller must keep
        /// the delegate referenced for as long as the library may invoke it.
        /// </summary>
        public delegate int ServiceMessageCallbackDelegate( IntPtr param, string message, enTmOutputType_t type );

        /// <summary>
        /// The same lifetime rule applies when this delegate is passed to TmSCSetNotifCallback.
        /// </summary>
        public delegate int ServiceNotificationCallbackDelegate( IntPtr param, enTmServiceNotification_t enNotif, uint SerialNo );

        /// <summary>
        /// The private constructor keeps the class from being instantiated, since every member is
        /// static.
        /// </summary>
        private TmServiceControl()
        {
        }

        #region unmanaged/managed-dll function interface

        /// <summary>
        /// The uint status codes returned here and throughout are handed to callers unchanged.
        /// TmSCHelpGetHresultStringEx can turn one into readable text.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCInitializeControl();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCInitializeStatus();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUnInitialize();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCCheckServiceMatch();

        /// <summary>
        /// The returned block is native memory, so the garbage collector neither tracks nor frees
        /// it.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern IntPtr TmSCAllocate( uint size, [MarshalAs( UnmanagedType.LPWStr )] string tag );

        /// <summary>
        /// Every Ex wrapper in this class calls this to release the block the library returned
        /// through an out pointer, after the contents have been copied.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFree( IntPtr adr );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFreeWithTag( IntPtr adr, [MarshalAs( UnmanagedType.LPWStr )] string tag );

        #region helper functions

        [DllImport( ServiceControlDll )]
        public static extern byte TmSCGetServiceStatus( int timeOut );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCStartService( [MarshalAs( UnmanagedType.LPWStr )] string serviceName );

        /// <summary>
        /// The marshaler creates the function pointer from callback at this call. If the delegate
        /// is collected while still registered, a later native call lands on a dead thunk.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCSetMessageCallback( ServiceMessageCallbackDelegate callback, IntPtr data );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCSetNotifCallback( ServiceNotificationCallbackDelegate callback, IntPtr data );

        /// <summary>
        /// Private because the name comes back as a native pointer; TmSCHelpGetKeyNameEx converts
        /// and frees it.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCHelpGetKeyName( byte keyCode, out IntPtr pName );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHelpGetKeyAscii( byte keyCode, out char ascii );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHelpGetKeyCodeFromName( [MarshalAs( UnmanagedType.LPWStr )] string name, out byte keyCode );

        /// <summary>
        /// Wrapped by TmSCHelpGetHresultStringEx, which turns the returned pointer into a string.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCHelpGetHresultString( uint hRes, out IntPtr errString );

        /// <summary>
        /// x is a blittable float array, so it is pinned and passed as a pointer to its first
        /// element, and any values the library writes are visible in x afterwards. xNumElements is
        /// the only length the native side receives, so it must not exceed x.Length.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHelpGetAxesResponseDeadZones( float lower, float center, float upper, float trim, float curve, [MarshalAs( UnmanagedType.LPArray )] float[] x, uint xNumElements );

        #endregion

        #region script support functions 

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptLoad( [MarshalAs( UnmanagedType.LPWStr )] string path );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptSendFolderPath( int index, [MarshalAs( UnmanagedType.LPWStr )] string folderPath );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptSendParams( [MarshalAs( UnmanagedType.LPWStr )] string parameters );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptCompile();

        /// <summary>
        /// This import and the three list imports after it return UTF-16 text through a pointer.
        /// The matching Ex methods below copy that text and free it.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCScriptGetIncludes( int index, out IntPtr pIncludeFile );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCScriptGetFunctionList( out IntPtr pFunctionName );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCScriptGetVariableList( out IntPtr pVariableName );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCScriptGetDefinesList( out IntPtr pDefinesName );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptRun( uint timeoutMs );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptRunAsync( uint timeoutMs );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptStop();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptSendLoadPlugin( [MarshalAs( UnmanagedType.LPWStr )] string dllFile );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptSendLoadPluginDirectory( [MarshalAs( UnmanagedType.LPWStr )] string dllDirectory );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptGetIfModuleIsLoaded( [MarshalAs( UnmanagedType.LPWStr )] string dllFile, out byte bLoaded );

        /// <summary>
        /// Private; TmSCScriptGetModuleEx converts the module string for a given index.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCScriptGetModule( int index, out IntPtr pModule );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptFreePlugin();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptGetIsRunning( out byte bIsRunning );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCScriptGetIsPending( out byte bIsPending );

        #endregion

        #region virtual interface support


        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidPlugMouse( byte bAbsolute, uint dWaitMs );

        /// <summary>
        /// bAxes is passed as a pointer to its first element with no length alongside it.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidPlugJoystick( uint numButtons, byte bHat, [MarshalAs( UnmanagedType.LPArray )] byte[] bAxes, uint dwWaitMs );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidPlugKeyBoard( uint dwWaitMs );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidUnPlugVirtualDevice( uint SerialNo );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidUnplugAllDevices( uint dwWaitMs );

        #endregion


        #region HID interface support

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidRefreshDevices();

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidGetDeviceByType( int type );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidClearInput( uint SerialNo );

        /// <summary>
        /// This import is public and returns the raw pointer and count. No wrapper in this class
        /// parses or frees that pointer, unlike the USB list.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidGetPresentDevices( out IntPtr pSerialNos, out uint numDevs );

        /// <summary>
        /// This import and the two private HID imports that follow are wrapped by
        /// TmSCHidGetDeviceIdInfoEx, TmSCHidGetDeviceHidCapabilitiesEx and TmSCHidGetGameOEMNameEx.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCHidGetDeviceIdInfo( uint SerialNo, out IntPtr pHwid );

        /// <summary>
        /// The enum out parameter is marshaled as its underlying integer type.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidGetDeviceTypeinfo( uint SerialNo, out enTmDeviceType_t type );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCHidGetDeviceHidCapabilities( uint SerialNo, out IntPtr pData );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCHidGetGameOEMName( uint SerialNo, out IntPtr pName );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidSetGameOEMName( uint SerialNo, [MarshalAs( UnmanagedType.LPWStr )] string name );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCHidDeleteHidDevCalibrationData();

        #endregion


        #region USB interface support

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbUpdatePresentDevices();

        
        /// <summary>
        /// The count here is a signed int, while the HID and filter device lists use uint.
        /// TmSCUsbGetPresentDevicesEx depends on this, because it sizes its arrays from the value.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetPresentDevices( out IntPtr pSerialNos, out int numDevs );

        /// <summary>
        /// The four string imports starting here are private. Each is wrapped by the Ex method of
        /// the same name, which copies the string and frees the pointer.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetHardwareIDString( uint SerialNoUsb, out IntPtr pHwid );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetInstanceIDString( uint SerialNoUsb, out IntPtr pInstanceid );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetNameString( uint SerialNoUsb, out IntPtr pName );

        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetNameOEMString( uint SerialNoUsb, out IntPtr pName );

        /// <summary>
        /// This returns two separate native strings, and TmSCUsbGetFirmwareInfoStringEx frees both
        /// of them.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCUsbGetFirmwareInfoString( uint SerialNoUsb, out IntPtr pFirmwareSerialNo, out IntPtr pFirmwareVersion );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbGetControllerDeadzoneState( uint SerialNoUsb, out byte bOnOff );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbSetControllerDeadzoneState( uint SerialNoUsb, byte bOnOff );

       [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbGetControllerLEDState( uint SerialNoUsb, out byte pbLedFlags, out byte pbLedIntensity );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbSetControllerLEDState( uint SerialNoUsb, byte ledFlags, byte ledIntensity );
        
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbGetIfFiltered( uint SerialNoUsb, out byte bFiltered );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbGetIfHidEnabled( uint SerialNoUsb, out byte bEnabled );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbEnableDisableHidDevice( uint SerialNoUsb, byte bEnable, out byte bRebootNeeded );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCUsbAddHidUsbFilter( uint SerialNoUsb, byte bFilter, uint dwWaitMs );

        #endregion

        #region FILTER interface support

        /// <summary>
        /// Like the HID device list, this import is public and hands back the raw pointer, with no
        /// wrapper in this class.
        /// </summary>
        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterGetPresentDevices( out IntPtr pSerialNos, out uint numDevs );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterGetSerialNoForUsb( uint SerialNoUsb );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterGetReportsMode( uint SerialNo, out enFilterReportsMode_t mode );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterSetReportsMode( uint SerialNo, enFilterReportsMode_t mode );

        /// <summary>
        /// Wrapped by TmSCFilterGetDeviceHidCapabilitiesEx, which mirrors the HID capability
        /// wrapper.
        /// </summary>
        [DllImport( ServiceControlDll )]
        private static extern uint TmSCFilterGetDeviceHidCapabilities( uint SerialNo, out IntPtr pData );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterDeleteUsbDevCalibrationData( uint SerialNoUsb );


        [DllImport( ServiceControlDll )]
        public static extern uint TmSCFilterGetDeviceTypeForSerialNo( uint SerialNo, out enTmDeviceType_t type );

        #endregion

        #region general tools - server control

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCServiceSetStopOnClientClose( byte bStop );

        [DllImport( ServiceControlDll )]
        public static extern uint TmSCDebugSetLogging( byte bLogEnabled, [MarshalAs( UnmanagedType.LPWStr )] string fileName );

        #endregion

        #endregion

        #region help functions and wrapper: convert unsafe to safe to let .net call c functions

        /// <summary>
        /// TmSCHelpGetKeyName - returns the key name for a raw key code
        /// </summary>
        public static unsafe uint TmSCHelpGetKeyNameEx( byte keyCode, out string name )
        {
            uint result;
            // Starts as IntPtr.Zero so the variable is assigned even though the out parameter will
            // overwrite it.
            IntPtr localPtr = (IntPtr) 0;

            // The status code is kept and returned, but the conversion below runs whatever its
            // value is.
            result = TmSCHelpGetKeyName( keyCode, out localPtr );
            // PtrToStringUni copies the characters up to the first null into a new managed string.
            // If the pointer is IntPtr.Zero, name becomes null.
            name = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr );
            // The managed copy no longer refers to the native buffer, so the buffer is released
            // right away.
            TmSCFree( localPtr );

            return result;
        }

        /// <summary>
        /// TmSCHelpGetHresultStringEx - returns the expanded error string for a given error code
        /// </summary>
        public static unsafe uint TmSCHelpGetHresultStringEx( uint hRes, out string errString )
        {
            IntPtr sPtr = (IntPtr) 0;

            // The status of this call is not stored, so a failed lookup still goes on to the
            // conversion and the free.
            TmSCHelpGetHresultString( hRes, out sPtr );
            errString = System.Runtime.InteropServices.Marshal.PtrToStringUni( sPtr );

            TmSCFree( sPtr );

            // Returns 0 on every path, so callers learn nothing about failure from the return
            // value; only errString carries a result.
            return 0;
        }

        #region Script interface


        public static unsafe uint TmSCScriptGetIncludesEx( int index, out string includeFile )
        {
            uint rc;
            IntPtr includeFilePtr = (IntPtr) 0;

            // The same pattern applies here and in the three list wrappers below: call, copy the
            // UTF-16 text, free the block, and return the native status.
            rc = TmSCScriptGetIncludes( index, out includeFilePtr );
            includeFile = System.Runtime.InteropServices.Marshal.PtrToStringUni( includeFilePtr );
            TmSCFree( includeFilePtr );

            return rc;
        }


        public static unsafe uint TmSCScriptGetFunctionListEx( out string funcName )
        {
            uint rc;
            IntPtr strPtr = (IntPtr) 0;

            // The whole function list comes back as one native string, and it is copied in a
            // single call.
            rc = TmSCScriptGetFunctionList( out strPtr );
            funcName = System.Runtime.InteropServices.Marshal.PtrToStringUni( strPtr );
            TmSCFree( strPtr );

            return rc;
        }

        public static unsafe uint TmSCScriptGetVariableListEx( out string varName )
        {
            uint rc;
            IntPtr strPtr = (IntPtr) 0;

            rc = TmSCScriptGetVariableList( out strPtr );
            varName = System.Runtime.InteropServices.Marshal.PtrToStringUni( strPtr );
            TmSCFree( strPtr );

            return rc;
        }

        public static unsafe uint TmSCScriptGetDefinesListEx( out string defName )
        {
            uint rc;
            IntPtr strPtr = (IntPtr) 0;

            rc = TmSCScriptGetDefinesList( out strPtr );
            defName = System.Runtime.InteropServices.Marshal.PtrToStringUni( strPtr );
            TmSCFree( strPtr );

            return rc;
        }

        public static unsafe uint TmSCScriptGetModuleEx( int index, out string strModule )
        {
            uint rc;
            IntPtr modulePtr = (IntPtr) 0;

            // index selects which module entry is returned; the range check is left to the
            // library.
            rc = TmSCScriptGetModule( index, out modulePtr );
            strModule = System.Runtime.InteropServices.Marshal.PtrToStringUni( modulePtr );
            TmSCFree( modulePtr );

            return rc;
        }


        #endregion

        #region hid interface


        public static unsafe uint TmSCHidGetDeviceIdInfoEx( uint SerialNo, out string Hwid )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            // On success the hardware ID pointer is copied and freed in the same way as the key
            // name.
            rc = TmSCHidGetDeviceIdInfo( SerialNo, out localPtr );
            Hwid = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so
            TmSCFree( localPtr );
            
            return rc;
        }

        public static uint TmSCHidGetDeviceHidCapabilitiesEx( uint SerialNo, out stHidInputData pData )
        {
            uint rc;
            IntPtr preturn;

            // On success preturn points to a native structure whose layout must match
            // stHidInputData.
            rc = TmSCHidGetDeviceHidCapabilities( SerialNo, out preturn );

            // A nonzero status returns a null pData and skips TmSCFree, so callers must check the
            // result before using pData.
            if( rc != 0 )
            {
                pData = null;
                return rc;
            }

            pData = new stHidInputData();
            // The PtrToStructure overload that takes an object fills an existing instance, which
            // requires stHidInputData to be a class with sequential or explicit layout.
            System.Runtime.InteropServices.Marshal.PtrToStructure( preturn, pData );

            // Freed only after the fields have been copied into the managed object.
            TmSCFree( preturn );
            return rc;
        }

        public static unsafe uint TmSCHidGetGameOEMNameEx( uint SerialNo, out string Name )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            // The OEM name is converted with the same copy-then-free steps as the other string
            // getters.
            rc = TmSCHidGetGameOEMName( SerialNo, out localPtr );
            Name = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so
            TmSCFree( localPtr );

            return rc;
        }
        #endregion

        #region usb interface

        public static unsafe uint TmSCUsbGetPresentDevicesEx( out uint[] SerialNos, out int numDevs )
        {
            uint rc;
            IntPtr physDevs = (IntPtr) 0;

            // The returned block is a packed run of numDevs serial-number records.
            rc = TmSCUsbGetPresentDevices( out physDevs, out numDevs );

            IntPtr ptr = physDevs;
            VirtualSerialNosStructure[] newSerialNos = new VirtualSerialNosStructure[numDevs];
            // rc is not checked before this point, so the arrays and the loop are driven by
            // numDevs alone. A count of 0 gives an empty array and no reads, and a negative count
            // makes array creation throw OverflowException.
            uint[] sernos = new uint[numDevs];

            // Each pass copies one VirtualSerialNosStructure out of native memory into a fresh
            // instance, then keeps only its SerialNo.
            for( int i = 0; i < numDevs; i++ )
            {
                newSerialNos[i] = new VirtualSerialNosStructure();
                VirtualSerialNosStructure localSerialNos = new VirtualSerialNosStructure();
                System.Runtime.InteropServices.Marshal.PtrToStructure( ptr, localSerialNos );

                sernos[i] = localSerialNos.SerialNo;

                // This advances by the marshaled size of one record, which is 4 bytes for the
                // single uint field. For example, with numDevs = 3 the reads happen at offsets 0,
                // 4 and 8, and sernos receives three serial numbers.
                ptr = (IntPtr) ptr + System.Runtime.InteropServices.Marshal.SizeOf( localSerialNos );
            }

            SerialNos = sernos;

            // The block is released once, after all records have been copied.
            TmSCFree( physDevs );

            return rc;
        }



        public static unsafe uint TmSCUsbGetHardwareIDStringEx( uint SerialNoUsb, out string Hwid )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            // The hardware ID is copied before the pointer is released.
            rc = TmSCUsbGetHardwareIDString( SerialNoUsb, out localPtr );
            Hwid = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so

            TmSCFree( localPtr );

            return rc;
        }

        public static unsafe uint TmSCUsbGetInstanceIDStringEx( uint SerialNoUsb, out string Hwid )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            // The instance ID is read the same way as the hardware ID, through its own native
            // getter.
            rc = TmSCUsbGetInstanceIDString( SerialNoUsb, out localPtr );
            Hwid = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so
            TmSCFree( localPtr );

            return rc;
        }

        public static unsafe uint TmSCUsbGetNameStringEx( uint SerialNoUsb, out string Name )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            // This and the OEM name getter below return separate strings, and each is freed on its
            // own.
            rc = TmSCUsbGetNameString( SerialNoUsb, out localPtr );
            Name = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so
            TmSCFree( localPtr );

            return rc;
        }

        public static unsafe uint TmSCUsbGetNameOEMStringEx( uint SerialNoUsb, out string Name )
        {
            uint rc;
            IntPtr localPtr = (IntPtr) 0;

            rc = TmSCUsbGetNameOEMString( SerialNoUsb, out localPtr );
            Name = System.Runtime.InteropServices.Marshal.PtrToStringUni( localPtr ); // no need to make a copy: string constructor does so
            TmSCFree( localPtr );

            return rc;
        }

        public static unsafe uint TmSCUsbGetFirmwareInfoStringEx( uint SerialNoUsb, out string FirmwareSerialNo, out string FirmwareVersion )
        {
            uint rc;
            IntPtr sernoPtr = (IntPtr) 0;
            IntPtr versionPtr = (IntPtr) 0;

            // Both output pointers come back from a single call.
            rc = TmSCUsbGetFirmwareInfoString( SerialNoUsb, out sernoPtr, out versionPtr );
            FirmwareSerialNo = System.Runtime.InteropServices.Marshal.PtrToStringUni( sernoPtr ); // no need to make a copy: string constructor does so
            FirmwareVersion = System.Runtime.InteropServices.Marshal.PtrToStringUni( versionPtr ); // no need to make a copy: string constructor does so

            // Each pointer needs its own TmSCFree, since they are distinct native blocks.
            TmSCFree( sernoPtr );
            TmSCFree( versionPtr );

            return rc;
        }
        #endregion

        #region filter interface

        public static uint TmSCFilterGetDeviceHidCapabilitiesEx( uint SerialNo, out stHidInputData pData )
        {
            uint rc;
            IntPtr preturn;

            // This mirrors TmSCHidGetDeviceHidCapabilitiesEx but queries through the filter
            // interface, with the same null-on-failure rule.
            rc = TmSCFilterGetDeviceHidCapabilities( SerialNo, out preturn );

            if( rc != 0 )
            {
                pData = null;
                return rc;
            }

            pData = new stHidInputData();
            // The structure is copied into a new managed instance before the native block is freed
            // below.
            System.Runtime.InteropServices.Marshal.PtrToStructure( preturn, pData );

            TmSCFree( preturn );
            return rc;
        }
        #endregion

        #endregion
    }
}
