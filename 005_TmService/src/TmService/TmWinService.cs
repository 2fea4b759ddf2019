/*
 * Hosts a Windows service that initializes a native plugin system, drives an interpreter and
 * answers client requests over pipes. TmAsyncRun wraps one worker thread built from start, stop
 * and end callbacks, and can add a watcher thread that reports whether the worker finished within
 * a timeout. TmWinService starts its main and status loops in OnStart, and in OnStop it signals a
 * shared stop event and joins both loops before uninitializing the native system. The request
 * handlers call into Module1, write their results back into the same request structure and reply
 * on the command pipe, while the interpreter run, stop and abort routines report their end on the
 * status pipe.
 */
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Threading;



namespace TmService
{
    /// <summary>
    /// Holds the callbacks passed in at construction; Start and StartAsync create the threads, and
    /// Stop or StopAsync call the stop callback and then join with a 30 second limit.
    /// </summary>
    public class TmAsyncRun
    {
        /// <summary>
        /// Receives true when the watcher's wait ran out before the worker ended.
        /// </summary>
        public delegate void ThreadEndDelegate(bool bTimedOut);
        public delegate void ThreadStopDelegate();

        /**
            * Thread launch function
            */
        private ThreadStart m_startFunc;
        /**
            * Thread stop function
            */
        private ThreadStopDelegate m_stopFunc;
        /**
            * Thread end function
            */
        private ThreadEndDelegate m_endFunc;
        /// <summary>
        /// Milliseconds the watcher in StartAsync waits; it stays 0 until SetTimeout is called, and
        /// then Join(0) returns at once, so a worker that is still running is reported as timed
        /// out.
        /// </summary>
        private uint m_timeout;
        /// <summary>
        /// Written by the watcher thread and reset to false by StartAsync before the watcher
        /// starts; read through IsTimeOut.
        /// </summary>
        private bool m_bTimedOut;
        private ThreadStart m_threadStart;
        /**
         * Handle to the running thread
         */        
        private Thread m_hThread;

        /**
         * Handle to the Async Operation thread
         */
        private ThreadStart m_threadAsyncStart;
        /// <summary>
        /// Non-null from StartAsync until StopAsync clears it; a plain Start does not touch it.
        /// </summary>
        private Thread m_hThreadAsync;


        // Constructor
        public TmAsyncRun(ThreadStart startFunc, ThreadStopDelegate stopFunc, ThreadEndDelegate endFunc ) 
        {
            m_startFunc = startFunc;
            m_stopFunc = stopFunc;
            m_endFunc = endFunc;
            m_bTimedOut = false;
        }

        // Set a timeout for stopping the thread
        public void SetTimeout(uint timeout)
        {
            m_timeout = timeout;
        }

        public bool IsTimeOut()
        {
            return m_bTimedOut;
        }

        // Start the thread
        public void Start()
        {
            m_threadStart = m_startFunc;
            m_hThread = new Thread( m_threadStart );
            m_hThread.Start();
        }

        // Start the thread, and wait asynchronously up to the timeout for its end
        public void StartAsync()
        {
            Start();
            // The worker is captured in a local so the watcher keeps joining this thread even
            // after Stop sets m_hThread to null.
            Thread thread = m_hThread;
            m_bTimedOut = false;
            m_threadAsyncStart = delegate()
            {
                // Join takes an int, so the uint timeout is cast: uint.MaxValue becomes -1, which
                // Join treats as an infinite wait, while values from 2147483648 to 4294967294
                // become other negative numbers that Join rejects with an exception.
                m_bTimedOut = !thread.Join( (int)m_timeout );
                // The end callback runs on the watcher thread, not on the thread that called
                // StartAsync.
                m_endFunc( m_bTimedOut );
            };
            m_hThreadAsync = new Thread( m_threadAsyncStart );
            m_hThreadAsync.Start();
        }


        // Stop the thread asynchronously
        public bool StopAsync()
        {
            // Stop signals and joins the worker first, which lets the watcher's own Join return,
            // so the watcher can then be joined.
            bool success = Stop();
            if( m_hThreadAsync != null )
            {
                // When a watcher exists, its join result replaces Stop's, so the return value then
                // reports only whether the watcher ended within 30 seconds.
                success = m_hThreadAsync.Join( 30000 );
                // Reports a non-timed-out end on the caller's thread before the watcher handle is
                // cleared.
                m_endFunc( false );
                m_hThreadAsync = null;
            }
            return success;
        }

        // Stop the thread.
        public bool Stop()
        {
            // With no worker running, the stop callback is skipped and true is returned.
            bool success = true;
            // The stop callback must make the worker function return; Join then waits up to 30
            // seconds, and the handle is cleared even if that wait fails, so a later Stop returns
            // true without calling the stop callback again.
            if( m_hThread != null )
            {
                // Stop the thread
                m_stopFunc();

                // Wait for the thread to exit
                success = m_hThread.Join( 30000 );

                // Clear up the memory
                m_hThread = null;
            }
            return success;
        }


        // Wait for the thread to end
        public bool Wait(uint timeout)
        {
            // Reads m_hThread directly, so it requires a worker started by Start or StartAsync and
            // not yet cleared by Stop; the timeout goes through the same int cast as the
            // watcher's.
            return m_hThread.Join((int)timeout);
        }

        public Thread GetBaseThread()
        {
            // Null before Start and after Stop.
            return m_hThread;
        }
    };

    public partial class TmWinService : ServiceBase
    {
        unsafe public delegate int OutMessageDelegate(sbyte* message);
        unsafe public OutMessageDelegate messageDelegate;

        unsafe public delegate int ErrorMessageDelegate(sbyte* message, enTmOutputType_t type);
        unsafe public ErrorMessageDelegate errDelegate;

        unsafe public delegate int HidMessageDelegate(_stTmDeviceNotification* notif, void* lParam);
        unsafe public HidMessageDelegate hidDelegate;

        /// <summary>
        /// Forwards the message with the output type the caller supplies and returns 0 whatever
        /// happens to the send.
        /// </summary>
        unsafe public int ErrorMessageHandler(sbyte* message, enTmOutputType_t type)
        {
            SendClientOutput(message, type);
            return 0;
        }

        /// <summary>
        /// Plain output messages are sent with the ERRMSG_Message type, so they travel the same
        /// client path as typed messages.
        /// </summary>
        unsafe public int OutMessageHandler(sbyte* message)
        {
            SendClientOutput(message, enTmOutputType_t.ERRMSG_Message);
            return 0;
        }

        /**
         * Handles to the thread that is running the service connections
         */
        private Thread m_servicethread;
        /// <summary>
        /// Runs StatusLoop alongside the main loop; OnStop joins both.
        /// </summary>
        private Thread m_statusthread;
        private TmAsyncRun m_InterpretAsync;

        /**
         * Pipes for sending and receiving messages
         */
        unsafe private void* m_hCmdPipe;
        unsafe private void* m_hMsgPipe;

        unsafe private void* m_hCmdPipeStatus;
        /// <summary>
        /// Interpreter end notifications from the run, stop and abort routines go to this status
        /// message pipe, not to m_hMsgPipe.
        /// </summary>
        unsafe private void* m_hMsgPipeStatus;
        unsafe private void** m_hMsgPipeStatusMutex;

        /// <summary>
        /// OnStop sets this event, CheckStopping polls it and ReleaseResources closes it.
        /// </summary>
        unsafe private void* m_hStopEvent;

        // Status 
        bool m_bStatusNotifyPhysical;
        bool m_bStatusNotifyVirtual;

        /**
         * Interpreter instance
         */
        unsafe private CInterpreterWrapper* m_interp;

        /**
         * If the pipe end was already sent for this hMsgPipe
         */
        private bool m_bPipeEnded;

        /// <summary>
        /// Closed by ReleaseResources through LockClose.
        /// </summary>
        unsafe private void** m_hMsgPipeMutex;

        private Container components;

        // Called when this service is started.
        unsafe protected override void OnStart(string[] args)
        {
            // Initialize the Tm plugins system
            Module1.TMInitialize();

            // Create the main loop
            m_servicethread = new Thread( mainLoop );
            // Both loops start only after TMInitialize has returned, and they run concurrently;
            // OnStart returns without waiting for them.
            m_servicethread.Start();

            // Create the main status loop
            m_statusthread = new Thread( StatusLoop );
            m_statusthread.Start();
        }

        unsafe private void ReleaseResources()
        {
            // The interpreter is destroyed through the wrapper before its memory is freed, and the
            // pointer is then nulled so a repeated call skips both steps.
            if (m_interp != null)
            {
                Module1.InterpreterWrapperDestroy(m_interp);
                Module1.delete(m_interp);
            }
            m_interp = null;
            Module1.LockClose(m_hMsgPipeMutex);
            if (components != null)
            {
                components.Dispose();
            }
            Module1.CloseHandle(m_hStopEvent);
        }

        // Called when the service is stopping
        unsafe protected override void OnStop()
        {
            // The loops end once they see the stop event. Join has no timeout here, so OnStop
            // blocks until both loops return, and TMUnInitialize runs only after that.
            Module1.SetEvent(m_hStopEvent);
            m_servicethread.Join();
            m_statusthread.Join();
            
            // Uninitialize the Tm plugins system.
            Module1.TMUnInitialize();
        }

        /*****************************************************/
        /* Control methods                                   */
        /*****************************************************/

        // Check if the service is stopping
        unsafe private bool CheckStopping()
        {
            // Waits with a zero timeout, so it never blocks; a result of 0 means the event is
            // signaled, and any other result, a timeout included, counts as not stopping.
            return Module1.WaitForSingleObject(m_hStopEvent, 0) == 0;
        }

        // Reply to a client with a (possible) buffer
        unsafe protected uint ReadClientReply(void* hPipe, _stServiceRequest* sr, uint reqSize)
        {
            // Delegates to the four-argument overload with 0 as the last argument.
            return ReadClientReply(hPipe, sr, reqSize, 0);
        }

        unsafe protected int ReplyToClientEx(void* hPipe, _stServiceRequest* pReply, uint dataSize, int hRes, enCommandId cmd)
        {
            // Forwards a null data pointer together with the given data size.
            return ReplyToClientEx(hPipe, pReply, (void*)0, dataSize, hRes, cmd);
        }

        unsafe protected int ReplyToClientEx(void* hPipe, _stServiceRequest* pReply, int hRes, enCommandId cmd)
        {
            // Forwards a null data pointer and a zero size, for replies that carry no extra
            // buffer.
            return ReplyToClientEx(hPipe, pReply, null, 0, hRes, cmd);
        }

        // Get the command type (success, failure...) from an hresult
        protected enCommandType CommandTypeFromHresult(int hRes)
        {
            // Maps 0 to success, 997 to pending, and every other value, negative ones included, to
            // error.
            if( hRes == 0 )
            {
                return enCommandType.CMDTYPE_SUCCESS;
            }
            else
            {
                if( hRes == 997 )
                {
                    return enCommandType.CMDTYPE_ERR_PENDING;
                }
                else
                {
                    return enCommandType.CMDTYPE_ERROR;
                }
            }
            
        }

        // Load a plugin
        unsafe protected int LoadPlugin(sbyte* dllFile)
        {
            return Module1.InterpreterWrapperLoadPlugin(m_interp, dllFile);
        }

        // Process a SendControllerDeadZoneStateSet command
        unsafe protected int SendControllerDeadZoneStateSet(_stServiceRequest* sReq)
        {
            // param1 is reinterpreted as unsigned and param2 keeps only its low 8 bits, so 300 is
            // sent as 44; the native result goes both to the client and back to the caller.
            int hres = Module1.TMFilterUsbSetDeadZoneValue(
                (uint)sReq->param1,
                (byte)sReq->param2);
            ReplyToClientEx(m_hCmdPipe, sReq, hres, enCommandId.CMD_USB_SET_DEAD_ZONE);
            return hres;
        }

        // Process a SendControllerUSBLEDStateSet command
        unsafe protected int SendControllerUSBLEDStateSet(_stServiceRequest* sReq)
        {
            // indexForLEDs is passed unchanged, placed between the same two conversions that the
            // dead-zone handler uses.
            int hres = Module1.TMFilterUsbSetLEDValue(
                (uint)sReq->param1,
                sReq->indexForLEDs,
                (byte)sReq->param2);
            ReplyToClientEx(m_hCmdPipe, sReq, hres, enCommandId.CMD_USB_SET_LED_VALUE);
            return hres;
        }

        // Process a SendFilterSerialNo command
        unsafe protected void SendFilterSerialNo(_stServiceRequest* sReq)
        {
            //Get the serial no.
            sReq->param1 = (int)Module1.TMFilterGetFilterSerialNoForUsb((uint)sReq->param1);
            //Send it back to the client
            ReplyToClientEx(m_hCmdPipe, sReq, 0, enCommandId.CMD_GET_FILTER_SERIAL_NO);
        }

        // Send the device type for a serial number
        unsafe protected void SendDeviceTypeForSerialNo(_stServiceRequest* sReq)
        {
            // The request structure is reused as the reply: param1 is overwritten with the device
            // type, and the result code is always 0.
            sReq->param1 = (int)Module1.TmFilterGetDeviceTypeBySerialNo(
                (uint)sReq->param1);
            ReplyToClientEx(m_hCmdPipe, sReq, 0, enCommandId.CMD_GET_DEVICE_TYPE_FOR_SERIAL);
        }

        unsafe protected void SendClientSerialNo(_stServiceRequest* stClientReq)
        {
            uint serialNo;
            int hRes = 0;
            // param2 picks the device type: 1 is keyboard, 2 gamepad and 3 joystick, each at index
            // 0. Any other value replies with code 87 and with param1 set from uint.MaxValue,
            // which reads as -1 after the cast to int.
            switch(stClientReq->param2)
            {
            case 1:
                serialNo = Module1.TMHidGetDeviceByType(enTmDeviceType_t.TMDEVICE_TYPE_KEYBOARD, 0);
                break;
            case 2:
                serialNo = Module1.TMHidGetDeviceByType(enTmDeviceType_t.TMDEVICE_TYPE_GAMEPAD, 0);
                break;
            case 3:
                serialNo = Module1.TMHidGetDeviceByType(enTmDeviceType_t.TMDEVICE_TYPE_JOYSTICK, 0);
                break;
            default:
                hRes = 87;
                serialNo = uint.MaxValue;
                break;
            }
            stClientReq->param1 = (int)serialNo;
            ReplyToClientEx(m_hCmdPipe, stClientReq, hRes, enCommandId.CMD_GET_TYPE_DEVICE_COUNT);
        }

        unsafe protected void SetHidOemName(_stServiceRequest* cReq)
        {
            // sParam is handed straight to native code, and the native result becomes the reply
            // code.
            int hRes = Module1.TMHidSetGameOEMName((uint)cReq->param1, cReq->sParam);

            ReplyToClientEx(m_hCmdPipe, cReq, hRes, enCommandId.CMD_SET_OEM_NAME);
        }

        unsafe protected void SendDeleteHidCalibration(_stServiceRequest* cReq)
        {
            int hRes = Module1.TMHidDeleteHidDeviceCalibrationData();

            ReplyToClientEx(m_hCmdPipe, cReq, hRes, enCommandId.CMD_DELETE_HID_CALIBRATION);
        }

        unsafe protected void SendDeleteUsbCalibration(_stServiceRequest* cReq)
        {
            // Unlike the HID variant, this call forwards param1 as an unsigned argument.
            int hRes = Module1.TMFilterDeleteUsbDeviceCalibrationData((uint)cReq->param1);
            ReplyToClientEx(m_hCmdPipe, cReq, hRes, enCommandId.CMD_DELETE_USB_CALIBRATION);
        }

        unsafe protected void SendKeyName(_stServiceRequest* cReq)
        {
            // param1 is truncated to a byte before the lookup, and a null pointer means no name
            // was found.
            char* subject = Module1.TMHelperGetKeyName((byte)cReq->param1);
            uint size;
            int hRes;

            if( subject != null )
            {
                hRes = 0;
                char* end = subject;
                // Counts UTF-16 code units up to the terminator, because the name is sent as a raw
                // buffer of a given size.
                while( *end != '\0' )
                {
                    ++end;
                }
                // The size is in bytes, two per char plus two for the terminator, so a
                // three-letter name gives 3 * 2 + 2 = 8.
                size = (uint)((end - subject) * 2 + 2);
            }
            else
            {
                // On failure the reply still goes out, with a null buffer, size 0 and code 87.
                hRes = 87;
                size = 0;
            }

            ReplyToClientEx(m_hCmdPipe, cReq, subject, size, hRes, enCommandId.CMD_GET_KEYNAME);
        }

        unsafe protected void SendKeyFromName(_stServiceRequest* cReq)
        {
            byte keyCode = Module1.TMHelperGetKeyCodeForName(cReq->sParam);
            int hRes;
            // A key code of 0 is the not-found result and yields code 87; either way param1 is set
            // to the code and param2 is cleared.
            if( keyCode == 0 )
		    {
			    hRes = 87;
		    }
            else
            {
                hRes = 0;
            }
            cReq->param1 = (int)keyCode;
            cReq->param2 = 0;
            ReplyToClientEx(m_hCmdPipe, cReq, hRes, enCommandId.CMD_GET_KEY_FROM_NAME);
        }

        unsafe protected void SendKeyAscii(_stServiceRequest* cReq)
        {
            // The converted value replaces param1 in place, and the reply code is always 0.
            cReq->param1 = Module1.TMHelperGetKeyAscii((byte)cReq->param1);
            ReplyToClientEx(m_hCmdPipe, cReq, 0, enCommandId.CMD_GET_KEY_ASCII);
        }

        unsafe protected void SendDeadZones(_stServiceRequest* cReq)
        {
            // The float values sit directly after the dead-zone structure in the request buffer,
            // nbValues of them.
            _stTmAxesDeadZones* deadzones = &cReq->stAxesDeadZones;
            float* value = (float*)(deadzones + 1);
            // Each value is rewritten in place with the same curve parameters, so the buffer sent
            // back holds the transformed input.
            for( uint i = 0; i < deadzones->nbValues; ++i, ++value )
            {
                *value = Module1.ApplyAxisCurve(
                    *value,
                    deadzones->xmin, deadzones->xcenter, deadzones->xmax,
                    deadzones->deadzone, deadzones->newcenter);
            }

            // param2 from the client supplies the reply data size, and the result code is always
            // 0.
            ReplyToClientEx(m_hCmdPipe, cReq, (uint)cReq->param2, 0, enCommandId.CMD_GET_DEADZONES);
        }

        // Interpret thread function
        unsafe protected void RunInterpretThreadFunc()
        {
            // Blocks this thread for the whole run; the script cleanup and the notification happen
            // only after it returns.
            Module1.InterpreterWrapperRun(m_interp);
            // Free the script we were running
            void* scrptPath = (void*)m_interp->scriptPath;
            // The script path is freed and then zeroed, so nothing frees it a second time through
            // this field.
            if( scrptPath != null )
            {
                Module1.delete(scrptPath);
            }
            m_interp->scriptPath = 0;

            // Send notification that we stopped execution
            SendNotifToClient(m_hMsgPipeStatus, 0,
                _enTmServiceNotification.TMSN_INTERPRETER_ENDED, enCommandId.CMD_FAST_RUN);
        }

        // Interpret thread function
        unsafe protected void StopInterpretThreadFunc()
        {
            // Passes false to the native stop call and then sends the same TMSN_INTERPRETER_ENDED
            // notification as a normal end of a run.
            Module1.InterpreterWrapperStop(m_interp, false);

            // Send notification that we stopped execution
            SendNotifToClient(m_hMsgPipeStatus, 0,
                _enTmServiceNotification.TMSN_INTERPRETER_ENDED, enCommandId.CMD_FAST_RUN);
        }

        // Interpret thread function
        unsafe protected void AbortInterpretThreadFunc()
        {
            // Works like the stop routine, but goes through the native abort call.
            Module1.InterpreterWrapperAbort(m_interp, false);

            // Send notification that we stopped execution
            SendNotifToClient(m_hMsgPipeStatus, 0,
                _enTmServiceNotification.TMSN_INTERPRETER_ENDED, enCommandId.CMD_FAST_RUN);
        }


        /// <summary>
        /// The name set here matches the ServiceName that ProjectInstaller registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanPauseAndContinue = true;
            this.ServiceName = "TmWinService";
        }

        protected unsafe override void Dispose(bool disposing)
        {
            // base.Dispose runs in finally, so the base class is disposed even if releasing native
            // resources throws; those resources are released only when disposing is true.
            try
            {
                if (disposing)
                    this.ReleaseResources();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
