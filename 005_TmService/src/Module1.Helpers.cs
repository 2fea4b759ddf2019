using System;
using System.Runtime.InteropServices;
using System.Threading;

// Module1's members that its callers use and that the image did not carry: the module's start-up
// state, the interpreter wrapper, and the vector, map and string helpers.
internal unsafe partial class Module1
{
        // Start-up and exit state of the module
        internal static bool InitializedPerProcess;
        internal static bool UninitializationNeeded;
        internal static bool InitializedNative;
        internal static bool InitializedNativeFromCCTOR;
        internal static int DomainCount;
        internal static uint __exit_list_size;
        internal static delegate*<void>* __onexitbegin_m;
        internal static delegate*<void>* __onexitend_m;
        internal static uint __native_dllmain_reason = uint.MaxValue;
        internal static uint __native_vcclrit_reason = uint.MaxValue;
        internal static __enative_startup_state __native_startup_state;

        // The shared interpreter wrapper, the break state and the current variable
        internal static CInterpreterWrapper* SharedInterpreterWrapper;
        internal static int BreakState;
        internal static sVar* CurrentVar;

        /// <summary>
        /// Throws the HRESULT hr; it never returns.
        /// </summary>
        internal static void ThrowHResult(int hr)
        {
                throw new COMException(null, hr);
        }

        // The managed part of the module has its start-up to run; the native code is in the DLLs
        internal static bool HasPerProcess()
        {
                return true;
        }

        internal static bool HasNative()
        {
                return false;
        }

        internal static void InitializePerProcess()
        {
                _initatexit_m();
        }

        /// <summary>
        /// The load stages after the default domain's: the domain's exit list, then the unload
        /// handler. Each stage sets its message first, as Initialize reports it.
        /// </summary>
        internal static void _Initialize(CrtImplementationDetails.LanguageSupport* hThis)
        {
                InitializeDefaultAppDomain(hThis);
                SetHandleTarget((gcroot*)hThis, "The C++ module failed to load during appdomain initialization.\n");
                _initatexit_app_domain();
                InitializedPerProcess = true;
                InitializeUninitializer(hThis);
                HasUnloadHandler = 1;
                UninitializationNeeded = true;
        }

        internal static void UninitializeDefaultDomain()
        {
                UninitializeAppDomain(null);
        }

        internal static void StoreLockObject(object value)
        {
                StartupCookie = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
        }

        internal static object GetLockObject()
        {
                if (StartupCookie == null)
                    return null;
                return GCHandle.FromIntPtr(new IntPtr(StartupCookie)).Target;
        }

        internal static void FreeLockObject()
        {
                if (StartupCookie != null)
                    GCHandle.FromIntPtr(new IntPtr(StartupCookie)).Free();
                StartupCookie = null;
        }

        internal static int _atexit_m(delegate*<void> func)
        {
                fixed (uint* size = &__exit_list_size)
                fixed (delegate*<void>** end = &__onexitend_m)
                fixed (delegate*<void>** begin = &__onexitbegin_m)
                    return _atexit_helper(func, size, end, begin);
        }

        // The exit handler that RegisterExitHandler adds ends the lock scope of _initatexit_m
        internal static void EndAtExitLockScope()
        {
                UninitializeAtExitLock();
        }

        /// <summary>
        /// Runs an exit list's functions in the reverse order of their registration, then frees
        /// the list. Both pointers are stored encoded.
        /// </summary>
        internal static void RunExitList(delegate*<void>** begin, delegate*<void>** end)
        {
                var first = (delegate*<void>*)DecodePointer(*begin);
                if (first == null)
                    return;
                for (var p = (delegate*<void>*)DecodePointer(*end); --p >= first; )
                    (*p)();
                Marshal.FreeHGlobal(new IntPtr(first));
                *begin = *end = null;
        }

        internal static void _app_exit_callback()
        {
                fixed (delegate*<void>** begin = &__onexitbegin_app_domain)
                fixed (delegate*<void>** end = &__onexitend_app_domain)
                    RunExitList(begin, end);
        }

        internal static void _exit_callback()
        {
                fixed (delegate*<void>** begin = &__onexitbegin_m)
                fixed (delegate*<void>** end = &__onexitend_m)
                    RunExitList(begin, end);
        }

        // The interpreter wrapper

        /// <summary>
        /// Builds the wrapper at pThis: its interpreter, which writes its output through the two
        /// callbacks, and no plug-in, device or script. It becomes the shared instance.
        /// </summary>
        internal static CInterpreterWrapper* InterpreterWrapperConstruct(CInterpreterWrapper* pThis, void* outMessage, void* errMessage)
        {
                *pThis = default(CInterpreterWrapper);
                InterpreterConstruct(&pThis->interp, (int)outMessage, (int)errMessage);
                SharedInterpreterWrapper = pThis;
                return pThis;
        }

        /// <summary>
        /// Frees what the wrapper holds: the plug-ins that InterpreterWrapperLoadPlugin loaded, the
        /// lists and the script path.
        /// </summary>
        internal static void InterpreterWrapperDestroy(CInterpreterWrapper* pThis)
        {
                var plugins = &pThis->plugins;
                for (var p = *(HINSTANCE__***)plugins; p != *(HINSTANCE__***)((byte*)plugins + 4); p++)
                    FreeLibrary(*p);
                HandleVectorTidy(plugins);
                DeviceVectorTidy(&pThis->devices);
                if (pThis->scriptPath != 0)
                    delete((void*)pThis->scriptPath);
                pThis->scriptPath = 0;
                if (SharedInterpreterWrapper == pThis)
                    SharedInterpreterWrapper = null;
        }

        /// <summary>
        /// Loads a plug-in and keeps it until the wrapper is destroyed. Returns 0, or the HRESULT
        /// of the load's Win32 error.
        /// </summary>
        internal static int InterpreterWrapperLoadPlugin(CInterpreterWrapper* pThis, sbyte* dllFile)
        {
                var module = LoadLibraryA(dllFile);
                if (module == null)
                    return (int)(GetLastError() & 65535u | 2147942400u);
                HandleVectorPushBack(&pThis->plugins, &module);
                return 0;
        }

        /// <summary>
        /// Runs the script whose path scriptPath holds and returns when it ends. A script that
        /// cannot run writes the interpreter's error to the native trace.
        /// </summary>
        internal static void InterpreterWrapperRun(CInterpreterWrapper* pThis)
        {
                pThis->bBreak = 0;
                BreakState = 0;
                if (pThis->scriptPath == 0)
                    return;
                var script = InterpreterDefine(&pThis->interp, (sbyte*)pThis->scriptPath, null, default(sInterpreter.TMap), null);
                SetCurrentVar(script);
                if (!InterpreterRun(&pThis->interp, script)) {
                    var text = stackalloc sbyte[1024];
                    NativeTrace(InterpreterFormatError(&pThis->interp, default(sInterpreter.ErrMsg), text, 1024));
                }
                SetCurrentVar(null);
        }

        // Stops the running script; with bWait, until its run has ended
        internal static void InterpreterWrapperStop(CInterpreterWrapper* pThis, bool bWait)
        {
                pThis->bBreak = 1;
                InterpreterStop(&pThis->interp);
                while (bWait && pThis->scriptPath != 0)
                    Sleep(10);
        }

        // Aborts the running script at once
        internal static void InterpreterWrapperAbort(CInterpreterWrapper* pThis, bool bWait)
        {
                pThis->bBreak = 1;
                InterpreterStop(&pThis->interp);
                while (bWait && pThis->scriptPath != 0)
                    Sleep(10);
        }

        // The script's device functions act on the virtual device of a type, numbered as
        // SendClientSerialNo numbers them (1 keyboard, 2 gamepad, 3 joystick)
        internal static short InterpreterWrapperGetDeviceValue(CInterpreterWrapper* pThis, int type, int Id)
        {
                _stHidInputData data;
                if ((uint)Id >= 32 || TMHidGetCurrentInput(TMHidGetDeviceByType((enTmDeviceType_t)type, 0), &data, false, false, false) != 0)
                    return 0;
                return data.axis[Id];
        }

        internal static int InterpreterWrapperSetDeviceValue(CInterpreterWrapper* pThis, int type, int Id, int value, int aux)
        {
                var command = stackalloc int[3] { Id, value, aux };
                return TMHidSendCommand(TMHidGetDeviceByType((enTmDeviceType_t)type, 0), enHidUserCommands.HIDCMD_SET_VALUE, command, 12);
        }

        // index is the place of the device among the present ones
        internal static int InterpreterWrapperSetIndexedValue(CInterpreterWrapper* pThis, int index, int Id, int value)
        {
                var serials = stackalloc uint[32];
                var count = TMHidGetPresentDevices(serials, 32);
                if ((uint)index >= count || index >= 32)
                    return -2147024809;
                var command = stackalloc int[3] { Id, value, 0 };
                return TMHidSendCommand(serials[index], enHidUserCommands.HIDCMD_SET_VALUE, command, 12);
        }

        internal static int InterpreterWrapperSetDeviceLock(CInterpreterWrapper* pThis, int devType, int lockState)
        {
                return TMHidSendCommand(TMHidGetDeviceByType((enTmDeviceType_t)devType, 0), enHidUserCommands.HIDCMD_LOCK, &lockState, 4);
        }

        internal static int InterpreterWrapperGetAbsolute(CInterpreterWrapper* pThis)
        {
                return pThis->absolute;
        }

        // Returns the mode it replaces
        internal static int InterpreterWrapperSetAbsolute(CInterpreterWrapper* pThis, int absolute)
        {
                var previous = pThis->absolute;
                pThis->absolute = absolute;
                return previous;
        }

        // The game socket

        internal static int GameSocketShutdown(CGameSocket* pThis)
        {
                var socket = *(uint*)((byte*)pThis + 8);
                shutdown(socket, 2);
                return closesocket(socket) == 0 ? 0 : WSAGetLastError();
        }

        // Waits for either of two handles; returns WaitForMultipleObjects' result
        internal static uint WaitForEitherHandle(int hFirst, int hSecond)
        {
                var handles = stackalloc void*[2] { (void*)hFirst, (void*)hSecond };
                return WaitForMultipleObjects(2, handles, 0, uint.MaxValue);
        }

        // Vectors of 4-byte elements

        /// <summary>
        /// Makes room for count more elements: the capacity grows by half, or to the size needed
        /// when that is more. The elements move to the new block; CStrings are copied and the old
        /// ones released.
        /// </summary>
        internal static void VectorGrow(void* pThis, uint count, bool bStrings)
        {
                var first = *(byte**)pThis;
                var size = (uint)(*(byte**)((byte*)pThis + 4) - first) >> 2;
                var capacity = (uint)(*(byte**)((byte*)pThis + 8) - first) >> 2;
                if (size + count <= capacity)
                    return;
                var newCapacity = capacity + capacity / 2;
                if (newCapacity < size + count)
                    newCapacity = size + count;
                var block = (byte*)@new(newCapacity * 4);
                if (bStrings) {
                    StringVectorUmove((std.StringVector*)pThis, (ATL.ComStringPointer*)first, (ATL.ComStringPointer*)(first + size * 4), (ATL.ComStringPointer*)block);
                    DestroyStringRange((ATL.ComStringPointer*)first, (ATL.ComStringPointer*)(first + size * 4), (std.AssignableBlockC*)((byte*)pThis + 12), default(std._Nonscalar_ptr_iterator_tag));
                } else
                    memmove(block, first, size * 4);
                if (first != null)
                    delete(first);
                *(byte**)pThis = block;
                *(byte**)((byte*)pThis + 4) = block + size * 4;
                *(byte**)((byte*)pThis + 8) = block + newCapacity * 4;
        }

        internal static void StringVectorReserve(std.StringVector* pThis, uint count)
        {
                VectorGrow(pThis, count, true);
        }

        internal static void PointerVectorReserve(std.PointerVector* pThis, uint count)
        {
                VectorGrow(pThis, count, false);
        }

        internal static void UintVectorReserve(std.UintVector* pThis, uint count)
        {
                VectorGrow(pThis, count, false);
        }

        internal static void HandleVectorReserve(std.HandleVector* pThis, uint count)
        {
                VectorGrow(pThis, count, false);
        }

        // Releases each CString of the range
        internal static void DestroyStringRange(ATL.ComStringPointer* _First, ATL.ComStringPointer* _Last, std.AssignableBlockC* _Alval, std._Nonscalar_ptr_iterator_tag tag)
        {
                for (; _First != _Last; _First++)
                    StringDataRelease((ATL.CStringData*)(*(byte**)_First - 16));
        }

        // Copies the range to _Ptr, each CString taking a reference; returns the end of the copy
        internal static ATL.ComStringPointer* CopyStringRange(ATL.ComStringPointer* _First, ATL.ComStringPointer* _Last, ATL.ComStringPointer* _Ptr, std.AssignableBlockC* _Alval, int unused, std._Nonscalar_ptr_iterator_tag tag)
        {
                for (; _First != _Last; _First++, _Ptr++)
                    ConstructStringPointer(_Alval, _Ptr, _First);
                return _Ptr;
        }

        internal static CInterpreterWrapper._stUsbSelectedDevices* CopyDeviceRange(CInterpreterWrapper._stUsbSelectedDevices* _First, CInterpreterWrapper._stUsbSelectedDevices* _Last, CInterpreterWrapper._stUsbSelectedDevices* _Ptr, std.AssignableBlockE* _Alval, int unused, std._Nonscalar_ptr_iterator_tag tag)
        {
                for (; _First != _Last; _First++, _Ptr++)
                    *_Ptr = *_First;
                return _Ptr;
        }

        // The int map

        // Frees every node and the head; the map is then empty
        internal static void IntMapTidy(std.IntMap* pThis)
        {
                var head = *(std.Tree._Node**)((byte*)pThis + 4);
                if (head == null)
                    return;
                IntMapErase(pThis, *IntMapRoot(pThis));
                delete(head);
                *(int*)((byte*)pThis + 4) = 0;
                *(int*)((byte*)pThis + 8) = 0;
        }

        // Moves the iterator to the next key
        internal static void TreeIteratorIncrement(std.TreeIterator* pThis)
        {
                var node = IteratorNode(pThis);
                if (*NodeIsNil(node) != 0)
                    return;
                if (*NodeIsNil(*NodeRight(node)) == 0) {
                    node = *NodeRight(node);
                    while (*NodeIsNil(*NodeLeft(node)) == 0)
                        node = *NodeLeft(node);
                } else {
                    std.Tree._Node* parent;
                    while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeRight(parent))
                        node = parent;
                    node = parent;
                }
                *(std.Tree._Node**)pThis = node;
        }

        // Moves the iterator to the previous key; from the end, to the last one
        internal static void TreeIteratorDecrement(std.TreeIterator* pThis)
        {
                var node = IteratorNode(pThis);
                if (*NodeIsNil(node) != 0)
                    node = *NodeRight(node);
                else if (*NodeIsNil(*NodeLeft(node)) == 0) {
                    node = *NodeLeft(node);
                    while (*NodeIsNil(*NodeRight(node)) == 0)
                        node = *NodeRight(node);
                } else {
                    std.Tree._Node* parent;
                    while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeLeft(parent))
                        node = parent;
                    if (*NodeIsNil(node) == 0)
                        node = parent;
                }
                *(std.Tree._Node**)pThis = node;
        }

        // CString data. The string manager at +0 is called through its table: Allocate at 0,
        // Free at 1, Reallocate at 2.

        internal static void* StringManagerMethod(ATL.CStringData* pData, int index)
        {
                return (*(void***)*(void**)pData)[index];
        }

        // A shared copy takes a reference; a locked buffer (negative count) is copied
        internal static ATL.CStringData* StringDataClone(ATL.CStringData* pData)
        {
                if (*(int*)((byte*)pData + 12) >= 0) {
                    InterlockedIncrement((int*)((byte*)pData + 12));
                    return pData;
                }
                var length = *(int*)((byte*)pData + 4);
                var copy = ((delegate* unmanaged[Thiscall]<void*, int, int, ATL.CStringData*>)StringManagerMethod(pData, 0))(*(void**)pData, length, 2);
                if (copy == null)
                    ThrowOutOfMemory();
                memcpy_s((byte*)copy + 16, (uint)(length + 1) * 2, (byte*)pData + 16, (uint)(length + 1) * 2);
                *(int*)((byte*)copy + 4) = length;
                return copy;
        }

        internal static void StringDataRelease(ATL.CStringData* pData)
        {
                if (InterlockedDecrement((int*)((byte*)pData + 12)) <= 0)
                    ((delegate* unmanaged[Thiscall]<void*, ATL.CStringData*, void>)StringManagerMethod(pData, 1))(*(void**)pData, pData);
        }

        // Gives the CString a buffer of its own of nLength chars, the text copied and the shared one released
        internal static void ForkStringBuffer(ATL.CStringBuffer* pThis, int nLength)
        {
                var old = (ATL.CStringData*)(*(byte**)pThis - 16);
                var length = *(int*)((byte*)old + 4);
                var data = ((delegate* unmanaged[Thiscall]<void*, int, int, ATL.CStringData*>)StringManagerMethod(old, 0))(*(void**)old, nLength, 2);
                if (data == null)
                    ThrowOutOfMemory();
                var count = (uint)((length < nLength ? length : nLength) + 1) * 2;
                memcpy_s((byte*)data + 16, count, (byte*)old + 16, count);
                *(int*)((byte*)data + 4) = length;
                StringDataRelease(old);
                *(byte**)pThis = (byte*)data + 16;
        }

        // Grows the CString's own buffer to nLength chars
        internal static void ReallocateStringBuffer(ATL.CStringBuffer* pThis, int nLength)
        {
                var old = (ATL.CStringData*)(*(byte**)pThis - 16);
                var data = ((delegate* unmanaged[Thiscall]<void*, ATL.CStringData*, int, int, ATL.CStringData*>)StringManagerMethod(old, 2))(*(void**)old, old, nLength, 2);
                if (data == null)
                    ThrowOutOfMemory();
                *(byte**)pThis = (byte*)data + 16;
        }
}
