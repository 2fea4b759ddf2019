using System;
using System.Runtime.InteropServices;

// Native shapes that Module1 and TmWinService use. Sizes and offsets are those of the x86 image
// (4-byte pointers), as Module1's comments give them; shapes that are only passed by pointer are
// declared with their size alone.

// The service's own enums

public enum enTmOutputType_t
{
    // Plain interpreter output; the client reads 0 as its msgInfo
    ERRMSG_Message = 0,
    // A compile error; the client reads 2 as its msgErrorCompile
    ERRMSG_CompileError = 2,
}

public enum enTmDeviceType_t
{
    TMDEVICE_TYPE_KEYBOARD = 1,
    TMDEVICE_TYPE_GAMEPAD,
    TMDEVICE_TYPE_JOYSTICK,
}

public enum enFilterReportsMode
{
}

// Commands that the script's device functions send to a virtual device
public enum enHidUserCommands
{
    HIDCMD_SET_VALUE = 0,
    HIDCMD_LOCK,
}

public enum enLockType_t
{
    LOCK_TYPE_MUTEX = 0,
}

internal enum __enative_startup_state
{
    __uninitialized = 0,
}

// HID data (the client twin is FastControl.stHidInputData)

public unsafe struct _stHidInputData
{
    public fixed short buttons[256];
    public fixed short axis[32];
    public fixed short hat[8];
    public ushort index;
    public byte numButtons;
    public byte numAxes;
    public byte numHat;
}

// The same values, as the filter reads them from the physical device
public struct _stHidPhysicalInputData
{
    public _stHidInputData data;
}

[StructLayout(LayoutKind.Explicit)]
public struct _unHidInputData
{
    [FieldOffset(0)]
    public _stHidInputData hid;
    [FieldOffset(0)]
    public _stHidPhysicalInputData physical;
}

// The interpreter and its wrapper

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct sInterpreter
{
    internal enum TMap
    {
    }

    internal enum ErrMsg
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct sVar
{
}

/// <summary>
/// The interpreter (+0), the break flag (+80), the loaded plug-ins (+84), the selected USB devices
/// (+100), the absolute mode of the device functions (+116) and the path of the script to run
/// (+124, freed with delete).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
internal struct CInterpreterWrapper
{
    [FieldOffset(0)]
    public sInterpreter interp;
    [FieldOffset(80)]
    public byte bBreak;
    [FieldOffset(84)]
    public std.HandleVector plugins;
    [FieldOffset(100)]
    public std.DeviceVector devices;
    [FieldOffset(116)]
    public int absolute;
    [FieldOffset(124)]
    public int scriptPath;

    internal struct _stUsbSelectedDevices
    {
        public uint serialNo;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CLock
{
}

[StructLayout(LayoutKind.Sequential, Size = 1196)]
internal struct CGameSocket
{
}

// Holds a GCHandle as a native pointer
internal unsafe struct gcroot
{
    public void* handle;
}

// Win32

public struct HINSTANCE__
{
    public int unused;
}

public struct HWND__
{
    public int unused;
}

public struct HRSRC__
{
    public int unused;
}

public unsafe struct _OVERLAPPED
{
    public UIntPtr Internal;
    public UIntPtr InternalHigh;
    public uint Offset;
    public uint OffsetHigh;
    public void* hEvent;
}

public unsafe struct _SECURITY_ATTRIBUTES
{
    public uint nLength;
    public void* lpSecurityDescriptor;
    public int bInheritHandle;
}

public unsafe struct _WIN32_FIND_DATAW
{
    public uint dwFileAttributes;
    public ulong ftCreationTime;
    public ulong ftLastAccessTime;
    public ulong ftLastWriteTime;
    public uint nFileSizeHigh;
    public uint nFileSizeLow;
    public uint dwReserved0;
    public uint dwReserved1;
    public fixed char cFileName[260];
    public fixed char cAlternateFileName[14];
}

public unsafe struct _RTL_CRITICAL_SECTION
{
    public void* DebugInfo;
    public int LockCount;
    public int RecursionCount;
    public void* OwningThread;
    public void* LockSemaphore;
    public UIntPtr SpinCount;
}

public unsafe struct _iobuf
{
    public sbyte* _ptr;
    public int _cnt;
    public sbyte* _base;
    public int _flag;
    public int _file;
    public int _charbuf;
    public int _bufsiz;
    public sbyte* _tmpfname;
}

public unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public fixed byte Data4[8];
}

public unsafe struct _EXCEPTION_POINTERS
{
    public void* ExceptionRecord;
    public void* ContextRecord;
}

public unsafe struct _s__ThrowInfo
{
    public uint attributes;
    public void* pmfnUnwind;
    public void* pForwardCompat;
    public void* pCatchableTypeArray;
}

public struct tagPOINT
{
    public int x;
    public int y;
}

public struct in_addr
{
    public uint S_addr;
}

public unsafe struct sockaddr
{
    public ushort sa_family;
    public fixed sbyte sa_data[14];
}

public unsafe struct sockaddr_in
{
    public short sin_family;
    public ushort sin_port;
    public in_addr sin_addr;
    public fixed sbyte sin_zero[8];
}

// 32 bytes: flags, family, socket type, protocol, address length, name +20, address +24, next +28
public unsafe struct addrinfo
{
    public int ai_flags;
    public int ai_family;
    public int ai_socktype;
    public int ai_protocol;
    public uint ai_addrlen;
    public sbyte* ai_canonname;
    public sockaddr* ai_addr;
    public addrinfo* ai_next;
}

public unsafe struct hostent
{
    public sbyte* h_name;
    public sbyte** h_aliases;
    public short h_addrtype;
    public short h_length;
    public sbyte** h_addr_list;
}

public unsafe struct servent
{
    public sbyte* s_name;
    public sbyte** s_aliases;
    public short s_port;
    public sbyte* s_proto;
}

public unsafe struct WSAData
{
    public ushort wVersion;
    public ushort wHighVersion;
    public fixed sbyte szDescription[257];
    public fixed sbyte szSystemStatus[129];
    public ushort iMaxSockets;
    public ushort iMaxUdpDg;
    public sbyte* lpVendorInfo;
}

// The C++ library's shapes

namespace std
{
    internal struct _Container_base0
    {
    }

    internal struct _Nonscalar_ptr_iterator_tag
    {
    }

    // vtable +0, what +4, do-free flag +8
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct exception
    {
    }

    // The allocators are empty
    internal struct AssignableBlockA
    {
    }

    internal struct AssignableBlockB
    {
    }

    internal struct AssignableBlockC
    {
    }

    internal struct AssignableBlockD
    {
    }

    internal struct AssignableBlockE
    {
    }

    internal struct AssignableBlockF
    {
    }

    internal struct KeyLess
    {
    }

    internal struct NodeAllocator
    {
    }

    // A vector: first +0, last +4, end of capacity +8, allocator +12; 4-byte elements
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct StringVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct PointerVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct UintVector
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct HandleVector
    {
    }

    // The vector of CInterpreterWrapper._stUsbSelectedDevices
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct DeviceVector
    {
    }

    // The map of uint to int: comparator +0, head node +4, size +8
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct IntMap
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct MapHolder
    {
    }

    internal struct Tree
    {
        // left +0, parent +4, right +8, key +12, value +16, color +20, nil flag +21
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct _Node
        {
        }
    }

    // A node holder: allocator +0, node +4
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NodeHolder
    {
    }

    // The pair of key and value
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct MapPair
    {
    }

    // The iterators hold the node
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct TreeIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct TreeEndIterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct MapIterator
    {
    }
}

namespace ATL
{
    // A CString: the pointer to its characters, which follow a CStringData header
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CStringBuffer
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ComStringPointer
    {
    }

    // string manager +0, length +4, allocated length +8, reference count +12
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct CStringData
    {
    }

    // Pointer +0 and an inline buffer of 128 chars at +4
    [StructLayout(LayoutKind.Sequential, Size = 260)]
    internal struct AnsiStringBuffer
    {
    }

    // Pointer +0 and an inline buffer of 128 bytes at +4
    [StructLayout(LayoutKind.Sequential, Size = 132)]
    internal struct WideStringBuffer
    {
    }

    internal struct CAtlBaseModule
    {
    }
}

// Fixed char arrays: a message, a path (MAX_PATH) and the text of an integer

[StructLayout(LayoutKind.Sequential, Size = 1024)]
internal struct MessageBuffer
{
}

[StructLayout(LayoutKind.Sequential, Size = 260)]
internal struct PathBuffer
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct IntegerTextBuffer
{
}

// The C++/CLI runtime's <CrtImplementationDetails>, named without the angle brackets that C#
// does not allow
namespace CrtImplementationDetails
{
    internal class Progress
    {
        internal enum State
        {
            NotStarted = 0,
        }
    }

    // Holds the load message in a GCHandle (gcroot)
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport
    {
    }

    internal class ThisModule
    {
    }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message)
        {
        }

        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal Exception NestedException;

        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }
}
