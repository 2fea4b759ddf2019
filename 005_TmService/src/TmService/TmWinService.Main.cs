using System.Runtime.InteropServices;
using System.ServiceProcess;



namespace TmService
{
    public partial class TmWinService
    {
        // The service's entry: the service control manager runs it
        internal static void Main()
        {
            ServiceBase.Run( new TmWinService() );
        }

        // Constructor
        unsafe public TmWinService()
        {
            InitializeComponent();

            // Manual reset: every loop sees the stop
            m_hStopEvent = Module1.CreateEventW( null, 1, 0, null );

            messageDelegate = new OutMessageDelegate( OutMessageHandler );
            errDelegate = new ErrorMessageDelegate( ErrorMessageHandler );
            hidDelegate = new HidMessageDelegate( HidNotificationHandler );

            m_hMsgPipeMutex = OpenLock();
            m_hMsgPipeStatusMutex = OpenLock();

            // The interpreter writes its output through the two delegates
            m_interp = Module1.InterpreterWrapperConstruct(
                (CInterpreterWrapper*)Module1.@new( (uint)sizeof( CInterpreterWrapper ) ),
                Marshal.GetFunctionPointerForDelegate( messageDelegate ).ToPointer(),
                Marshal.GetFunctionPointerForDelegate( errDelegate ).ToPointer() );
        }

        // Open a lock in a slot of its own, which the pipe writers share
        unsafe private static void** OpenLock()
        {
            void** slot = (void**)Module1.@new( (uint)sizeof( void* ) );
            Module1.LockOpen( slot, null, enLockType_t.LOCK_TYPE_MUTEX );
            return slot;
        }

        // Pass a device arrival or removal to the status client, if it asked for this kind
        unsafe public int HidNotificationHandler(_stTmDeviceNotification* notif, void* lParam)
        {
            if( notif->bVirtual != 0 ? m_bStatusNotifyVirtual : m_bStatusNotifyPhysical )
            {
                SendNotifToClient( m_hMsgPipeStatus, notif->serialNo, notif->notification, enCommandId.CMD_STATUS_NOTIFY );
            }
            return 0;
        }
    }
}
