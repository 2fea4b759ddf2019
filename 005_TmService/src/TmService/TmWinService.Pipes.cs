using System;
using System.Runtime.InteropServices;
using System.Threading;



namespace TmService
{
    public partial class TmWinService
    {
        /**
         * Size of the pipe buffers, and of the buffer a request and its data are read into
         */
        private const uint ServiceRequestBufferSize = 65536;

        /*****************************************************/
        /* Pipe servers                                      */
        /*****************************************************/

        // Serve the command pipe, one client at a time, until the service stops
        unsafe private void mainLoop()
        {
            m_InterpretAsync = new TmAsyncRun( RunInterpretThreadFunc, StopInterpretThreadFunc, EndInterpretThreadFunc );
            m_hCmdPipe = CreateServicePipe( ServicePipes.Command );
            m_hMsgPipe = CreateServicePipe( ServicePipes.Message );
            _stServiceRequest* req = (_stServiceRequest*)Marshal.AllocHGlobal( (int)ServiceRequestBufferSize );

            while( m_hCmdPipe != (void*)-1 && m_hMsgPipe != (void*)-1 && !CheckStopping() )
            {
                if( ConnectClient( m_hCmdPipe ) == 0 && ConnectClient( m_hMsgPipe ) == 0 )
                {
                    // Serve the client until it goes
                    while( ReadClientReply( m_hCmdPipe, req, ServiceRequestBufferSize ) == 0 )
                    {
                        DispatchCommand( req );
                    }
                }
                Module1.DisconnectNamedPipe( m_hMsgPipe );
                Module1.DisconnectNamedPipe( m_hCmdPipe );
            }

            // Stop a running script before the service ends
            m_InterpretAsync.StopAsync();
            Marshal.FreeHGlobal( (IntPtr)req );
            Module1.CloseHandle( m_hMsgPipe );
            Module1.CloseHandle( m_hCmdPipe );
        }

        // Serve the status pipe, which carries the notifications, until the service stops
        unsafe private void StatusLoop()
        {
            m_hCmdPipeStatus = CreateServicePipe( ServicePipes.StatusCommand );
            m_hMsgPipeStatus = CreateServicePipe( ServicePipes.StatusMessage );
            _stServiceRequest req;

            while( m_hCmdPipeStatus != (void*)-1 && m_hMsgPipeStatus != (void*)-1 && !CheckStopping() )
            {
                if( ConnectClient( m_hCmdPipeStatus ) == 0 && ConnectClient( m_hMsgPipeStatus ) == 0 )
                {
                    while( ReadClientReply( m_hCmdPipeStatus, &req, (uint)sizeof( _stServiceRequest ) ) == 0 )
                    {
                        DispatchStatusCommand( &req );
                    }
                }
                m_bStatusNotifyPhysical = false;
                m_bStatusNotifyVirtual = false;
                Module1.DisconnectNamedPipe( m_hMsgPipeStatus );
                Module1.DisconnectNamedPipe( m_hCmdPipeStatus );
            }

            Module1.CloseHandle( m_hMsgPipeStatus );
            Module1.CloseHandle( m_hCmdPipeStatus );
        }

        // Send a client request to its handler, which replies to the client
        unsafe protected void DispatchCommand(_stServiceRequest* req)
        {
            switch( req->command )
            {
            case enCommandId.CMD_FAST_RUN:
                RunScript( req );
                break;
            case enCommandId.CMD_FAST_STOP:
                StopScript( req );
                break;
            case enCommandId.CMD_LOAD_PLUGIN:
                SendLoadPlugin( req );
                break;
            case enCommandId.CMD_FAST_LOAD:
                LoadScript( req );
                break;
            case enCommandId.CMD_FAST_COMPILE:
                CompileScript( req );
                break;
            case enCommandId.CMD_GET_KEYNAME:
                SendKeyName( req );
                break;
            case enCommandId.CMD_GET_KEY_FROM_NAME:
                SendKeyFromName( req );
                break;
            case enCommandId.CMD_GET_KEY_ASCII:
                SendKeyAscii( req );
                break;
            case enCommandId.CMD_GET_DEADZONES:
                SendDeadZones( req );
                break;
            case enCommandId.CMD_GET_FILTER_SERIAL_NO:
                SendFilterSerialNo( req );
                break;
            case enCommandId.CMD_GET_DEVICE_TYPE_FOR_SERIAL:
                SendDeviceTypeForSerialNo( req );
                break;
            case enCommandId.CMD_GET_TYPE_DEVICE_COUNT:
                SendClientSerialNo( req );
                break;
            case enCommandId.CMD_SET_OEM_NAME:
                SetHidOemName( req );
                break;
            case enCommandId.CMD_DELETE_HID_CALIBRATION:
                SendDeleteHidCalibration( req );
                break;
            case enCommandId.CMD_DELETE_USB_CALIBRATION:
                SendDeleteUsbCalibration( req );
                break;
            case enCommandId.CMD_USB_SET_DEAD_ZONE:
                SendControllerDeadZoneStateSet( req );
                break;
            case enCommandId.CMD_USB_SET_LED_VALUE:
                SendControllerUSBLEDStateSet( req );
                break;
            default:
                // No handler for this command: ERROR_INVALID_FUNCTION
                ReplyToClientEx( m_hCmdPipe, req, 1, req->command );
                break;
            }
        }

        // Process a status request: the notifications the client wants
        unsafe protected void DispatchStatusCommand(_stServiceRequest* req)
        {
            int hRes = 0;
            if( req->command == enCommandId.CMD_STATUS_NOTIFY )
            {
                m_bStatusNotifyPhysical = req->param1 != 0;
                m_bStatusNotifyVirtual = req->param2 != 0;
            }
            else
            {
                hRes = 1;
            }
            ReplyToClientEx( m_hCmdPipeStatus, req, hRes, req->command );
        }

        // Run the script; param1 is the time in ms after which it is aborted
        unsafe protected void RunScript(_stServiceRequest* req)
        {
            int hRes = 0;
            Thread running = m_InterpretAsync.GetBaseThread();
            if( running != null && running.IsAlive )
            {
                // ERROR_BUSY
                hRes = 170;
            }
            else
            {
                m_InterpretAsync.SetTimeout( (uint)req->param1 );
                m_InterpretAsync.StartAsync();
            }
            ReplyToClientEx( m_hCmdPipe, req, hRes, enCommandId.CMD_FAST_RUN );
        }

        // Keep the script path sParam as the one to compile and run; RunInterpretThreadFunc frees it
        unsafe protected void LoadScript(_stServiceRequest* req)
        {
            byte[] path = System.Text.Encoding.Default.GetBytes( new string( req->sParam ) + "\0" );
            if( m_interp->scriptPath != 0 )
            {
                Module1.delete( (void*)m_interp->scriptPath );
            }
            void* copy = Module1.@new( (uint)path.Length );
            Marshal.Copy( path, 0, (IntPtr)copy, path.Length );
            m_interp->scriptPath = (int)copy;
            ReplyToClientEx( m_hCmdPipe, req, 0, enCommandId.CMD_FAST_LOAD );
        }

        // Define the loaded script without running it; its errors go to the client as compile errors
        unsafe protected void CompileScript(_stServiceRequest* req)
        {
            int hRes = 1;
            if( m_interp->scriptPath != 0 )
            {
                if( Module1.InterpreterDefine( &m_interp->interp, (sbyte*)m_interp->scriptPath, null, default( sInterpreter.TMap ), null ) != null )
                {
                    hRes = 0;
                }
                else
                {
                    sbyte* text = stackalloc sbyte[1024];
                    SendClientOutput( Module1.InterpreterFormatError( &m_interp->interp, default( sInterpreter.ErrMsg ), text, 1024 ), enTmOutputType_t.ERRMSG_CompileError );
                }
            }
            ReplyToClientEx( m_hCmdPipe, req, hRes, enCommandId.CMD_FAST_COMPILE );
        }

        // Stop the script
        unsafe protected void StopScript(_stServiceRequest* req)
        {
            // WAIT_TIMEOUT when it did not stop
            int hRes = m_InterpretAsync.StopAsync() ? 0 : 258;
            ReplyToClientEx( m_hCmdPipe, req, hRes, enCommandId.CMD_FAST_STOP );
        }

        // Interpret end function: abort the script when it did not end in time
        unsafe protected void EndInterpretThreadFunc(bool bTimedOut)
        {
            if( bTimedOut )
            {
                AbortInterpretThreadFunc();
            }
        }

        // Load the plugin whose dll file is sParam
        unsafe protected void SendLoadPlugin(_stServiceRequest* req)
        {
            IntPtr dllFile = Marshal.StringToHGlobalAnsi( new string( req->sParam ) );
            int hRes = LoadPlugin( (sbyte*)dllFile );
            Marshal.FreeHGlobal( dllFile );
            ReplyToClientEx( m_hCmdPipe, req, hRes, enCommandId.CMD_LOAD_PLUGIN );
        }

        /*****************************************************/
        /* Pipe I/O                                          */
        /*****************************************************/

        // Read a client request (reqSize bytes at most, the request and its data); wakes on the
        // stop event, or after timeout ms (0: none). Returns a Win32 error code
        unsafe protected uint ReadClientReply(void* hPipe, _stServiceRequest* sr, uint reqSize, uint timeout)
        {
            _OVERLAPPED ov = new _OVERLAPPED();
            ov.hEvent = Module1.CreateEventW( null, 1, 0, null );
            uint read = 0;
            uint err = 0;
            if( Module1.ReadFile( hPipe, sr, reqSize, &read, &ov ) == 0 )
            {
                err = (uint)Marshal.GetLastWin32Error();
                if( err == 997 )
                {
                    err = WaitOverlapped( hPipe, &ov, &read, timeout == 0 ? uint.MaxValue : timeout );
                }
            }
            Module1.CloseHandle( ov.hEvent );

            // A request shorter than its header: ERROR_INVALID_DATA
            if( err == 0 && read < sizeof( _stServiceRequest ) )
            {
                err = 13;
            }
            return err;
        }

        // Reply to a client with a (possible) buffer; with no buffer, the data is what follows the
        // reply itself. Returns a Win32 error code
        unsafe protected int ReplyToClientEx(void* hPipe, _stServiceRequest* pReply, void* data, uint dataSize, int hRes, enCommandId cmd)
        {
            pReply->command = cmd;
            pReply->hRes = hRes;
            pReply->type = CommandTypeFromHresult( hRes );
            pReply->dataSize = dataSize;

            uint size = (uint)sizeof( _stServiceRequest ) + dataSize;
            if( data == null )
            {
                return (int)WriteToPipe( hPipe, pReply, size );
            }

            byte* buffer = (byte*)Marshal.AllocHGlobal( (int)size );
            Buffer.MemoryCopy( pReply, buffer, size, sizeof( _stServiceRequest ) );
            Buffer.MemoryCopy( data, buffer + sizeof( _stServiceRequest ), dataSize, dataSize );
            uint err = WriteToPipe( hPipe, buffer, size );
            Marshal.FreeHGlobal( (IntPtr)buffer );
            return (int)err;
        }

        // Send interpreter output to the client: its type, then the text and its terminator
        unsafe protected int SendClientOutput(sbyte* message, enTmOutputType_t type)
        {
            uint length = (uint)Module1.lstrlenA( message ) + 1;
            uint size = sizeof( int ) + length;
            byte* buffer = (byte*)Marshal.AllocHGlobal( (int)size );
            *(int*)buffer = (int)type;
            Buffer.MemoryCopy( message, buffer + sizeof( int ), length, length );

            CLock lk;
            Module1.LockConstruct( &lk, m_hMsgPipeMutex, null, true, false, uint.MaxValue );
            uint err = WriteToPipe( m_hMsgPipe, buffer, size );
            Module1.LockDestroy( &lk );

            Marshal.FreeHGlobal( (IntPtr)buffer );
            return (int)err;
        }

        // Send a notification to the status client: param1 is the serial number, param2 the notification
        unsafe protected int SendNotifToClient(void* hPipe, uint serialNo, _enTmServiceNotification n, enCommandId cmd)
        {
            _stServiceRequest notif = new _stServiceRequest();
            notif.command = cmd;
            notif.type = enCommandType.CMDTYPE_NOTIFICATION;
            notif.param1 = (int)serialNo;
            notif.param2 = (int)n;

            CLock lk;
            Module1.LockConstruct( &lk, m_hMsgPipeStatusMutex, null, true, false, uint.MaxValue );
            uint err = WriteToPipe( hPipe, &notif, (uint)sizeof( _stServiceRequest ) );
            Module1.LockDestroy( &lk );
            return (int)err;
        }

        // Create a pipe of the service (duplex, overlapped, message mode, one instance)
        unsafe private void* CreateServicePipe(string name)
        {
            void* sd = null;
            fixed( char* sddl = ServicePipes.Security )
            {
                Module1.ConvertStringSecurityDescriptorToSecurityDescriptorW( sddl, 1, &sd, null );
            }
            _SECURITY_ATTRIBUTES sa = new _SECURITY_ATTRIBUTES();
            sa.nLength = (uint)sizeof( _SECURITY_ATTRIBUTES );
            sa.lpSecurityDescriptor = sd;

            void* hPipe;
            fixed( char* pipeName = name )
            {
                hPipe = Module1.CreateNamedPipeW( pipeName, 0x40000003, 6, 1,
                    ServiceRequestBufferSize, ServiceRequestBufferSize, 0, &sa );
            }
            Module1.LocalFree( sd );
            return hPipe;
        }

        // Wait for a client on a pipe, or for the stop event. Returns a Win32 error code
        unsafe private uint ConnectClient(void* hPipe)
        {
            _OVERLAPPED ov = new _OVERLAPPED();
            ov.hEvent = Module1.CreateEventW( null, 1, 0, null );
            uint err = 0;
            if( Module1.ConnectNamedPipe( hPipe, &ov ) == 0 )
            {
                err = (uint)Marshal.GetLastWin32Error();
                if( err == 997 )
                {
                    err = WaitOverlapped( hPipe, &ov, null, uint.MaxValue );
                }
                else if( err == 535 )
                {
                    // ERROR_PIPE_CONNECTED: the client came before the wait
                    err = 0;
                }
            }
            Module1.CloseHandle( ov.hEvent );
            return err;
        }

        // Write one message to a pipe. Returns a Win32 error code
        unsafe private uint WriteToPipe(void* hPipe, void* buffer, uint size)
        {
            _OVERLAPPED ov = new _OVERLAPPED();
            ov.hEvent = Module1.CreateEventW( null, 1, 0, null );
            uint written = 0;
            uint err = 0;
            if( Module1.WriteFile( hPipe, buffer, size, &written, &ov ) == 0 )
            {
                err = (uint)Marshal.GetLastWin32Error();
                if( err == 997 )
                {
                    err = WaitOverlapped( hPipe, &ov, &written, uint.MaxValue );
                }
            }
            Module1.CloseHandle( ov.hEvent );
            return err;
        }

        // Wait for a pending operation, or for the stop event or the timeout, which cancel it.
        // Returns a Win32 error code
        unsafe private uint WaitOverlapped(void* hPipe, _OVERLAPPED* ov, uint* transferred, uint timeout)
        {
            void** handles = stackalloc void*[2];
            handles[0] = ov->hEvent;
            handles[1] = m_hStopEvent;
            uint count;
            uint wait = Module1.WaitForMultipleObjects( 2, handles, 0, timeout );
            if( wait != 0 )
            {
                Module1.CancelIo( hPipe );
                Module1.GetOverlappedResult( hPipe, ov, &count, 1 );
                // WAIT_TIMEOUT, or ERROR_OPERATION_ABORTED when the service stops
                return wait == 258 ? 258u : 995u;
            }
            if( Module1.GetOverlappedResult( hPipe, ov, &count, 0 ) == 0 )
            {
                return (uint)Marshal.GetLastWin32Error();
            }
            if( transferred != null )
            {
                *transferred = count;
            }
            return 0;
        }
    }
}
