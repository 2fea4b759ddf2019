/*
 * Holds the module-level glue for a mixed native and managed service. One group of helpers reads
 * and writes native structures at fixed byte offsets: IPv4 address lists, string buffers, vectors
 * of pointer-sized elements and a red-black tree map. Other helpers convert strings using a
 * 128-element inline buffer that spills to the heap, shape input-axis values, and forward calls to
 * a shared interpreter object. A second group runs module load and unload: Initialize counts the
 * domain and keeps a stage message in a GC handle for its catch blocks to report, while Cleanup or
 * DomainUnload undo the count and the last domain tears down. Exit callbacks live in a growable
 * list of encoded four-byte function pointers, guarded by a Monitor lock that exists while a
 * nesting depth is above zero. The remaining members are platform-invoke declarations for the
 * Windows, socket, C runtime and device libraries these helpers call.
 */
#pragma warning disable 108
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

internal unsafe partial class Module1
{
        /// <summary>
        /// Set to 1 by the first DomainUnload through Interlocked.Exchange and cleared by
        /// ResetUnloadGuard. While it is 1, further unload events skip the exit callbacks. Like
        /// every field below, it is marked FixedAddressValueType so it keeps one address that
        /// native code can rely on.
        /// </summary>
        [FixedAddressValueType]
        internal static int UnloadGuard;
        /// <summary>
        /// Progress of the load stage; ResetLoadProgress puts it back to NotStarted so a later load
        /// can run the stage again.
        /// </summary>
        [FixedAddressValueType]
        internal static CrtImplementationDetails.Progress.State LoadProgress;
        /// <summary>
        /// Cleared to false by ResetIsInitialized.
        /// </summary>
        [FixedAddressValueType]
        internal static bool IsInitialized;
        /// <summary>
        /// Progress of the initialization stage; ResetInitProgress returns it to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static CrtImplementationDetails.Progress.State InitProgress;
        /// <summary>
        /// DomainUnload does nothing while this is zero, whatever UnloadGuard holds;
        /// ResetHasUnloadHandler clears it.
        /// </summary>
        [FixedAddressValueType]
        internal static int HasUnloadHandler;
        /// <summary>
        /// Progress of the registration stage; ResetRegisterProgress returns it to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static CrtImplementationDetails.Progress.State RegisterProgress;
        /// <summary>
        /// Progress of the exit stage; ResetExitProgress returns it to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static CrtImplementationDetails.Progress.State ExitProgress;
        /// <summary>
        /// Capacity of the per-domain exit list counted in four-byte entries, not bytes.
        /// _initatexit_app_domain sets it to 32 for a 128-byte block.
        /// </summary>
        [FixedAddressValueType]
        internal static uint __exit_list_size_app_domain;
        /// <summary>
        /// Start of the per-domain exit list, stored encoded by EncodePointer. It must pass through
        /// DecodePointer before any arithmetic or dereference.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitbegin_app_domain;
        /// <summary>
        /// Encoded end of the used entries of the per-domain list; it equals the begin value while
        /// the list is empty.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitend_app_domain;
        /// <summary>
        /// Raw GCHandle value for the at-exit lock object. GetLockHandle turns it back into a
        /// handle, and SetLockObject clears it before storing a new object.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void* StartupCookie;
        /// <summary>
        /// Number of AtExitLockInitialize calls not yet matched by AtExitLockUninitialize; the lock
        /// object is freed when it drops back to zero.
        /// </summary>
        [FixedAddressValueType]
        internal static int ScopeDepth;

        /// <summary>
        /// Copies a NUL-terminated ANSI string into a zeroed block from calloc, which the caller
        /// must release with free, not delete. A null input returns null, and so does a failed
        /// allocation.
        /// </summary>
        internal static unsafe sbyte* WspiapiStrdup([In] sbyte* pszString)
        {
                if ( pszString == null )
                    return null;
                var p2 = pszString;
                while ( *p2 != 0 )
                    p2 = p2 + 1;
                // The pointer difference plus one counts the terminator, so "ab" gives cb = 3.
                // strcpy_s is given exactly this size, so the copy always fits.
                var cb = (uint)((byte*)p2 - (byte*)pszString + 1);
                var ptr = calloc(1, cb);
                if ( ptr == null )
                    return null;
                strcpy_s((sbyte*)ptr, cb, pszString);
                return (sbyte*)ptr;
        }
        
        /// <summary>
        /// Accepts only dotted text with exactly three dots, then lets inet_addr parse it. On
        /// success the address goes to pdwAddress and 1 is returned. Otherwise 0 is returned and
        /// pdwAddress is left untouched.
        /// </summary>
        internal static unsafe int WspiapiParseV4Address([In] sbyte* pszAddress, uint* pdwAddress)
        {
                var l1 = 0;
                for ( var p2 = pszAddress; *p2 != 0; p2 = p2 + 1 )
                    l1 += *p2 == '.' ? 1 : 0;
                if ( l1 != 3 )
                    return 0;
                var d = inet_addr(pszAddress);
                if ( d == unchecked((uint)(-1)) )
                    return 0;
                (*pdwAddress) = d;
                return 1;
        }
        
        /// <summary>
        /// Builds one IPv4 addrinfo node with its own sockaddr_in, both zeroed by calloc, using
        /// 32-bit layouts: 32 bytes for the node and 16 for the address. If the address allocation
        /// fails, the node is freed before null is returned, so nothing leaks. The result is
        /// released with WspiapiLegacyFreeAddrInfo.
        /// </summary>
        internal static unsafe addrinfo* WspiapiNewAddrInfo([In] int iSocketType, [In] int iProtocol, [In] ushort wPort, [In] uint dwAddress)
        {
                var ptr1 = (addrinfo*)calloc(1, 32);
                if ( ptr1 == null )
                    return null;
                var ptr2 = (sockaddr_in*)calloc(1, 16);
                if ( ptr2 == null ) {
                    free((void*)ptr1);
                    return null;
                }
                *(short*)ptr2 = 2;
                *(ushort*)((byte*)ptr2 + 2) = wPort;
                *(uint*)((byte*)ptr2 + 4) = dwAddress;
                *(int*)((byte*)ptr1 + 4) = 2;
                *(int*)((byte*)ptr1 + 8) = iSocketType;
                *(int*)((byte*)ptr1 + 12) = iProtocol;
                *(int*)((byte*)ptr1 + 16) = 16;
                *(sockaddr_in**)((byte*)ptr1 + 24) = ptr2;
                // The address holds family AF_INET (2) at +0, the port at +2 and the IPv4 address
                // at +4. The node holds the family at +4, socket type at +8, protocol at +12,
                // address length 16 at +16 and the address pointer at +24. No byte-order
                // conversion is done, so wPort and dwAddress are stored exactly as passed.
                return ptr1;
        }
        
        /// <summary>
        /// Walks the chain of nodes linked at +28. For each one it frees the name at +20 and the
        /// address at +24 when they are set, then frees the node itself. A null head does nothing.
        /// </summary>
        internal static unsafe void WspiapiLegacyFreeAddrInfo([In] addrinfo* ptHead)
        {
            addrinfo* ptr = ptHead;
            while ( ptHead != null ) {
                var pv1 = *(void**)((byte*)ptHead + 20);
                if ( pv1 != null )
                    free(pv1);
                var pv2 = *(void**)((byte*)ptHead + 24);
                if ( pv2 != null )
                    free(pv2);
                // The next link is read before the node is freed; ptr still holds the node just
                // handled, so freeing it afterwards never touches a released block.
                ptHead = *(addrinfo**)((byte*)ptHead + 28);
                free((void*)ptr);
                ptr = ptHead;
            }
        }
        
        /// <summary>
        /// Calls WSACleanup only when the int at offset 4 is zero. It then closes the lock handle
        /// kept at offset 1192 by passing LockClose the address of that slot.
        /// </summary>
        internal static unsafe void GameSocketDestroy([In] CGameSocket* pThis)
        {
                if ( *(int*)((byte*)pThis + 4) == 0 )
                    WSACleanup();
                LockClose((void**)((byte*)pThis + 1192));
        }
        
        /// <summary>
        /// Returns 50 without calling GameSocketShutdown when the open flag at offset 0 is already
        /// clear. The flag is cleared before GameSocketShutdown, so a second close takes that path.
        /// </summary>
        internal static unsafe int GameSocketClose([In] CGameSocket* pThis)
        {
                if ( *(byte*)pThis == 0 )
                    return 50;
                *(sbyte*)pThis = 0;
                return GameSocketShutdown(pThis);
        }
        
        /// <summary>
        /// Thread entry point that takes ownership of its parameter block. The ints at +0 and +4
        /// are passed to WaitForEitherHandle, and the block is released with delete once the wait
        /// returns. The creator must therefore not free or reuse it. The wait result becomes the
        /// thread's exit code.
        /// </summary>
        internal static unsafe uint SocketThreadProc([In] void* lpParam)
        {
                var dwWaitForMultipleObjects = WaitForEitherHandle(*(int*)lpParam, *(int*)((byte*)lpParam + 4));
                delete(lpParam);
                return dwWaitForMultipleObjects;
        }

        /// <summary>
        /// Placement form of delete with an empty body. The construct-failure paths in the
        /// push-back helpers call it for storage the vector still owns, so nothing is released
        /// there.
        /// </summary>
        internal static unsafe void delete([In] void* pointer, [In] void* place)
        {
        }
        
        /// <summary>
        /// Turns the thread's last Win32 error into an HRESULT and hands it to ThrowHResult.
        /// </summary>
        internal static unsafe void ThrowLastWin32Error()
        {
                var dwError = GetLastError();
                // Positive codes keep their low 16 bits under 0x80070000, so error 5 becomes
                // 0x80070005. Zero is passed through unchanged. So is any value whose top bit is
                // set, because it is not positive as an int.
                var hr = (!(((int)dwError) > 0)) ? ((uint)dwError) : (dwError & 65535u | 2147942400u);
                ThrowHResult((int)hr);
        }
        
        /// <summary>
        /// Registers EndAtExitLockScope through _atexit_m so it runs together with the module's
        /// other exit callbacks.
        /// </summary>
        internal static unsafe void RegisterExitHandler()
        {
                _atexit_m(&EndAtExitLockScope);
        }
        
        /// <summary>
        /// Copies nSrcLength wide characters with wmemcpy_s and maps its errno result to an HRESULT
        /// for ThrowHResult. A length of -1 means count up to and including the terminator, so "ab"
        /// gives 3.
        /// </summary>
        internal static unsafe void CopyWideChars([In] char* pszDest, [In] int nDestLength, [In] char* pszSrc, [In] int nSrcLength)
        {
                if ( nSrcLength == -1 ) {
                    var p = pszSrc;
                    while ( *(short*)p != 0 )
                        p = p + 1;
                    nSrcLength = (int)(p - pszSrc) + 1;
                }
                // 0 means success and 80 (STRUNCATE) is also accepted. 12 (ENOMEM) is passed first
                // as E_OUTOFMEMORY, 22 (EINVAL) and 34 (ERANGE) as E_INVALIDARG, and any other
                // code as E_FAIL.
                switch ( wmemcpy_s(pszDest, (uint)nDestLength, pszSrc, (uint)nSrcLength) ) {
                case 0:
                case 80:
                    break;
                case 12:
                    ThrowHResult(-2147024882);
                    ThrowHResult(-2147024809);
                    ThrowHResult(-2147467259);
                    break;
                case 22:
                case 34:
                    ThrowHResult(-2147024809);
                    ThrowHResult(-2147467259);
                    break;
                default:
                    ThrowHResult(-2147467259);
                    break;
                }
        }
        
        /// <summary>
        /// True only when the flag at +80 is set and BreakState is zero.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsBreakRequested([In] CInterpreterWrapper* pThis)
        {
                // BreakState is one static shared by every wrapper, while the byte at +80 belongs
                // to this instance; GetBreakState reads the same static.
                return *((byte*)pThis + 80) != 0 && BreakState == 0;
        }
        
        /// <summary>
        /// The buffer object's first field is the character pointer itself, so this is a plain read
        /// with no copy.
        /// </summary>
        internal static unsafe char* GetBufferPointer([In] ATL.CStringBuffer* pThis)
        {
                return (*(char**)pThis);
        }
        
        /// <summary>
        /// Returns the address of element _Pos, counting four-byte elements from the first pointer
        /// at +0. There is no bounds check, so a position at or past the last pointer at +4 gives
        /// an address outside the used range.
        /// </summary>
        internal static unsafe ATL.ComStringPointer* StringVectorAt([In] std.StringVector* pThis, [In] uint _Pos)
        {
                return (ATL.ComStringPointer*)(*(byte**)pThis + _Pos * 4);
        }
        
        /// <summary>
        /// Appends a copy of *_Val at the last pointer (+4). When last equals the capacity end (+8)
        /// it first grows through StringVectorReserve. It then moves last on by one four-byte
        /// element.
        /// </summary>
        internal static unsafe void StringVectorPushBack([In] std.StringVector* pThis, [In] ATL.ComStringPointer* _Val)
        {
                var last = *(uint*)((byte*)pThis + 4);
                ATL.ComStringPointer* source;
                // _Val may point into this vector's own storage. Its index is captured before
                // StringVectorReserve may reallocate, and the source is re-derived afterwards;
                // otherwise the copy would read from freed memory.
                if ( (uint)_Val < last && *(uint*)pThis <= (uint)_Val ) {
                    var index = ((byte*)_Val - *(byte**)pThis) >> 2;
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        StringVectorReserve(pThis, 1u);
                    source = (ATL.ComStringPointer*)(*(byte**)pThis + index * 4);
                } else {
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        StringVectorReserve(pThis, 1u);
                    source = _Val;
                }
                var dest = *(ATL.ComStringPointer**)((byte*)pThis + 4);
                var constructed = false;
                try {
                    if ( dest != null )
                        *(byte**)dest = (byte*)StringDataClone((ATL.CStringData*)(*(byte**)source - 16)) + 16;
                    constructed = true;
                } finally {
                    // constructed stays false only when StringDataClone throws. Then the no-op
                    // placement delete runs and the exception propagates before last moves, so the
                    // element count is unchanged.
                    if ( !constructed )
                        delete((void*)dest, (void*)dest);
                }
                *(int*)((byte*)pThis + 4) += 4;
        }
        
        /// <summary>
        /// Frees the character pointer only when it has moved off the inline buffer at +4; a
        /// pointer still at the inline buffer means no heap block was ever allocated.
        /// </summary>
        internal static unsafe void ReleaseAnsiStringBuffer([In] ATL.AnsiStringBuffer* pThis)
        {
                var ptr = (*(char**)pThis);
                if ( ptr != (char*)((byte*)pThis + 4) )
                    free((void*)ptr);
        }
        
        /// <summary>
        /// Points the buffer at its inline storage first; AllocAnsiBuffer compares against that
        /// inline address to decide what to free or grow. It then converts psz using code page 3,
        /// CP_THREAD_ACP, the calling thread's ANSI code page.
        /// </summary>
        internal static unsafe ATL.WideStringBuffer* InitWideStringBuffer([In] ATL.WideStringBuffer* pThis, [In] char* psz)
        {
                (*(sbyte**)pThis) = (sbyte*)((byte*)pThis + 4);
                ConvertWideToAnsi(pThis, psz, 3);
                return pThis;
        }
        
        /// <summary>
        /// Same rule as ReleaseAnsiStringBuffer: only a pointer that has left the inline storage at
        /// +4 is freed.
        /// </summary>
        internal static unsafe void ReleaseWideStringBuffer([In] ATL.WideStringBuffer* pThis)
        {
                var ptr = (*(sbyte**)pThis);
                if ( ptr != (sbyte*)((byte*)pThis + 4) )
                    free((void*)ptr);
        }
        
        /// <summary>
        /// Returns whatever the buffer currently points at: the inline storage, a heap block, or
        /// null after a null input to ConvertWideToAnsi.
        /// </summary>
        internal static unsafe sbyte* GetWideStringBufferPointer([In] ATL.WideStringBuffer* pThis)
        {
                return (*(sbyte**)pThis);
        }
        
        /// <summary>
        /// Same append steps as StringVectorPushBack, but each element is a plain pointer copied as
        /// is. When _Val lies inside [first, last), its index is kept across PointerVectorReserve
        /// and the source is rebuilt from the new block, because the old block may be gone.
        /// </summary>
        internal static unsafe void PointerVectorPushBack([In] std.PointerVector* pThis, [In] sbyte** _Val)
        {
                var last = *(uint*)((byte*)pThis + 4);
                sbyte** source;
                if ( (uint)_Val < last && *(uint*)pThis <= (uint)_Val ) {
                    var index = ((byte*)_Val - *(byte**)pThis) >> 2;
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        PointerVectorReserve(pThis, 1u);
                    source = (sbyte**)(*(byte**)pThis + index * 4);
                } else {
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        PointerVectorReserve(pThis, 1u);
                    source = _Val;
                }
                var dest = *(sbyte***)((byte*)pThis + 4);
                var constructed = false;
                try {
                    if ( dest != null )
                        *dest = *source;
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)dest, (void*)dest);
                }
                *(int*)((byte*)pThis + 4) += 4;
        }
        
        /// <summary>
        /// Frees the element block, if any, after OrphanAll detaches iterators. It then zeroes
        /// first, last and end, so the vector is empty and a second call does nothing. The pointers
        /// stored as elements are not followed or freed here.
        /// </summary>
        internal static unsafe void PointerVectorTidy([In] std.PointerVector* pThis)
        {
                if ( (*(int*)pThis) != 0 ) {
                    OrphanAll((std._Container_base0*)pThis);
                    delete((*(void**)pThis));
                }
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
        }
        
        /// <summary>
        /// Element address at first + _Pos * 4, with no bounds check.
        /// </summary>
        internal static unsafe sbyte** PointerVectorAt([In] std.PointerVector* pThis, [In] uint _Pos)
        {
                return (sbyte**)(*(byte**)pThis + _Pos * 4);
        }
        
        /// <summary>
        /// Appends a uint the same way PointerVectorPushBack appends a pointer, including the
        /// index-based re-read when _Val points into the vector's own storage.
        /// </summary>
        internal static unsafe void UintVectorPushBack([In] std.UintVector* pThis, [In] uint* _Val)
        {
                var last = *(uint*)((byte*)pThis + 4);
                uint* source;
                if ( (uint)_Val < last && *(uint*)pThis <= (uint)_Val ) {
                    var index = ((byte*)_Val - *(byte**)pThis) >> 2;
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        UintVectorReserve(pThis, 1u);
                    source = (uint*)(*(byte**)pThis + index * 4);
                } else {
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        UintVectorReserve(pThis, 1u);
                    source = _Val;
                }
                var dest = *(uint**)((byte*)pThis + 4);
                var constructed = false;
                try {
                    if ( dest != null )
                        *dest = *source;
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)dest, (void*)dest);
                }
                *(int*)((byte*)pThis + 4) += 4;
        }
        
        /// <summary>
        /// Frees the uint block after OrphanAll and zeroes the three pointers, leaving the same
        /// empty state StringVectorConstruct produces.
        /// </summary>
        internal static unsafe void UintVectorTidy([In] std.UintVector* pThis)
        {
                if ( (*(int*)pThis) != 0 ) {
                    OrphanAll((std._Container_base0*)pThis);
                    delete((*(void**)pThis));
                }
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
        }
        
        /// <summary>
        /// Element address at first + _Pos * 4, with no bounds check.
        /// </summary>
        internal static unsafe uint* UintVectorAt([In] std.UintVector* pThis, [In] uint _Pos)
        {
                return (uint*)(*(byte**)pThis + _Pos * 4);
        }
        
        /// <summary>
        /// Returns a writable character pointer with room for at least nMinBufferLength characters;
        /// a negative length is reported as E_INVALIDARG. The data header sits 16 bytes before the
        /// characters: +8 holds the allocated length and +12 the reference count.
        /// </summary>
        internal static unsafe char* GetStringBuffer([In] ATL.CStringBuffer* pThis, [In] int nMinBufferLength)
        {
                if ( nMinBufferLength < 0 )
                    ThrowHResult(-2147024809);
                var pData = (byte*)(*(char**)pThis) - 16;
                // One test covers both reasons to call PrepareWrite. 1 - refs is negative when the
                // buffer is shared, alloc - min is negative when it is too small, and the OR keeps
                // the sign bit if either is. With refs 1, alloc 10 and min 20 the result is -10.
                // With refs 2, alloc 100 and min 20 it is -1 | 80, still negative.
                if ( ((1 - (*(int*)((byte*)pData + 12))) | ((*(int*)((byte*)pData + 8)) - nMinBufferLength)) < 0 )
                    PrepareWrite(pThis, nMinBufferLength);
                // Read again because PrepareWrite may have replaced the block.
                return (*(char**)pThis);
        }
        
        /// <summary>
        /// Converts a NUL-terminated ANSI string in nCodePage into a wide buffer. The buffer uses
        /// the 128-character inline storage at +4 when the text fits, and a null psz just stores a
        /// null pointer. The first attempt allows one wide character per input byte, terminator
        /// included.
        /// </summary>
        internal static unsafe void ConvertAnsiToWide([In] ATL.AnsiStringBuffer* pThis, [In] sbyte* psz, [In] uint nCodePage)
        {
                if ( psz == null )
                    (*(char**)pThis) = null;
                else {
                    var nLengthA = lstrlenA(psz) + 1;
                    AllocWideBuffer((char**)pThis, nLengthA, (char*)((byte*)pThis + 4), 128);
                    if ( 0 == MultiByteToWideChar(nCodePage, 0, psz, nLengthA, (*(char**)pThis), nLengthA) ) {
                        // Only ERROR_INSUFFICIENT_BUFFER (122) gets a second try: the exact size
                        // is queried with a null output, the buffer is resized to it, and the
                        // conversion runs again. Any other failure, or a failed second try, ends
                        // in ThrowLastWin32Error.
                        if (GetLastError() == 122) {
                                var nLengthW = MultiByteToWideChar(nCodePage, 0, psz, nLengthA, null, 0);
                                AllocWideBuffer((char**)pThis, nLengthW, (char*)((byte*)pThis + 4), 128);
                                if ( 0 != MultiByteToWideChar(nCodePage, 0, psz, nLengthA, (*(char**)pThis), nLengthW) )
                                    return;
                            }
                        ThrowLastWin32Error();
                    }
                }
        }
        
        /// <summary>
        /// Same pattern in the other direction, into a byte buffer with a 128-byte inline area at
        /// +4. The first guess allows four bytes per wide character. "abc" (4 with the terminator)
        /// gets 16 bytes and stays inline, as does any string of up to 31 characters.
        /// </summary>
        internal static unsafe void ConvertWideToAnsi([In] ATL.WideStringBuffer* pThis, [In] char* psz, [In] uint nConvertCodePage)
        {
                if ( psz == null )
                    (*(sbyte**)pThis) = null;
                else {
                    var nLengthW = lstrlenW(psz) + 1;
                    var nLengthA = nLengthW * 4;
                    AllocAnsiBuffer((sbyte**)pThis, nLengthA, (sbyte*)((byte*)pThis + 4), 128);
                    if ( 0 == WideCharToMultiByte(nConvertCodePage, 0, psz, nLengthW, (*(sbyte**)pThis), nLengthA, null, null) ) {
                        // As in ConvertAnsiToWide, only an insufficient-buffer error leads to the
                        // size query and retry; every other error goes to ThrowLastWin32Error.
                        if (GetLastError() == 122) {
                                nLengthA = WideCharToMultiByte(nConvertCodePage, 0, psz, nLengthW, null, 0, null, null);
                                AllocAnsiBuffer((sbyte**)pThis, nLengthA, (sbyte*)((byte*)pThis + 4), 128);
                                if ( 0 != WideCharToMultiByte(nConvertCodePage, 0, psz, nLengthW, (*(sbyte**)pThis), nLengthA, null, null) )
                                    return;
                            }
                        ThrowLastWin32Error();
                    }
                }
        }
        
        /// <summary>
        /// count is ignored; the block goes back through the native delete.
        /// </summary>
        internal static unsafe void DeallocatePointerBlock([In] std.AssignableBlockA* pThis, [In] sbyte** _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        /// <summary>
        /// count is ignored; the block goes back through the native delete.
        /// </summary>
        internal static unsafe void DeallocateUintBlock([In] std.AssignableBlockB* pThis, [In] uint* _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        /// <summary>
        /// Reports E_OUTOFMEMORY through ThrowHResult.
        /// </summary>
        internal static void ThrowOutOfMemory()
        {
                ThrowHResult(-2147024882);
        }
        
        /// <summary>
        /// Makes the string buffer private and able to hold nLength characters. nLength is first
        /// raised to the current data length at +4 of the header, so the buffer never shrinks below
        /// its contents.
        /// </summary>
        internal static unsafe void PrepareWrite([In] ATL.CStringBuffer* pThis, [In] int nLength)
        {
                int nNewLength;
                var pOldData = (byte*)(*(char**)pThis) - 16;
                var nDataLength = *(int*)((byte*)pOldData + 4);
                if ( nDataLength > nLength )
                    nLength = nDataLength;
                // A reference count above 1 means the buffer is shared. It is forked through
                // ForkStringBuffer rather than grown in place, so other holders keep their copy.
                if ( (*(int*)((byte*)pOldData + 12)) > 1 )
                    ForkStringBuffer(pThis, nLength);
                else {
                    // Grows an unshared buffer by half again up to 1,073,741,824 allocated
                    // characters, and by a fixed 1,048,576 beyond that, but never to less than
                    // requested. With alloc 100, a need of 120 becomes 150, while a need of 200
                    // becomes 200.
                    var nAllocLength = *(int*)((byte*)pOldData + 8);
                    if ( nAllocLength < nLength ) {
                        nNewLength = nAllocLength;
                        if ( nNewLength > 1073741824 )
                            nNewLength = nNewLength + 1048576;
                        else
                            nNewLength = nNewLength / 2 + nNewLength;
                        if ( nNewLength < nLength )
                            nNewLength = nLength;
                        ReallocateStringBuffer(pThis, nNewLength);
                    }
                }
        }
        
        internal static unsafe void DeallocateStringBlock([In] std.AssignableBlockC* pThis, [In] ATL.ComStringPointer* _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        /// <summary>
        /// Sets *ppBuff to hold nLength wide characters, choosing between the caller's inline
        /// buffer of nFixedBufferLength and a heap block. A null ppBuff, a null inline buffer or a
        /// negative length gives E_INVALIDARG. On the heap and too large: resize with _recalloc. On
        /// the heap and fits: free the block and go back to inline. Inline and too large: calloc a
        /// new block. Inline and fits: stay.
        /// </summary>
        internal static unsafe void AllocWideBuffer([In] char** ppBuff, [In] int nLength, [In] char* pszFixedBuffer, [In] int nFixedBufferLength)
        {
                if ( ppBuff == null )
                    ThrowHResult(-2147024809);
                if ( nLength < 0 )
                    ThrowHResult(-2147024809);
                if ( pszFixedBuffer == null )
                    ThrowHResult(-2147024809);
                var pOldBuff = (void*)(*(char**)ppBuff);
                if ( pOldBuff != (void*)pszFixedBuffer ) {
                    if ( nLength > nFixedBufferLength ) {
                        var ptr = _recalloc(pOldBuff, (uint)nLength, 2);
                        // The pointer in *ppBuff is replaced only after _recalloc succeeds, so on
                        // failure the old heap block is still owned and can still be released.
                        if ( ptr == null )
                            ThrowHResult(-2147024882);
                        (*(void**)ppBuff) = ptr;
                    } else {
                        free(pOldBuff);
                        (*(char**)ppBuff) = pszFixedBuffer;
                    }
                } else {
                    if ( nLength > nFixedBufferLength )
                        (*(char**)ppBuff) = (char*)calloc((uint)nLength, 2);
                    else
                        (*(char**)ppBuff) = pszFixedBuffer;
                }
                // Catches a failed calloc on the inline-to-heap path, the only branch that can
                // store null without an earlier check.
                if ( (*(char**)ppBuff) == null )
                    ThrowHResult(-2147024882);
        }
        
        /// <summary>
        /// Byte-sized counterpart of AllocWideBuffer, with the same argument checks and the same
        /// four cases; ConvertWideToAnsi relies on it to move between the inline area and the heap.
        /// </summary>
        internal static unsafe void AllocAnsiBuffer([In] sbyte** ppBuff, [In] int nLength, [In] sbyte* pszFixedBuffer, [In] int nFixedBufferLength)
        {
                if ( ppBuff == null )
                    ThrowHResult(-2147024809);
                if ( nLength < 0 )
                    ThrowHResult(-2147024809);
                if ( pszFixedBuffer == null )
                    ThrowHResult(-2147024809);
                var pOldBuff = (void*)(*(sbyte**)ppBuff);
                if ( pOldBuff != (void*)pszFixedBuffer ) {
                    if ( nLength > nFixedBufferLength ) {
                        var ptr = _recalloc(pOldBuff, (uint)nLength, 1);
                        if ( ptr == null )
                            ThrowHResult(-2147024882);
                        (*(void**)ppBuff) = ptr;
                    } else {
                        free(pOldBuff);
                        (*(sbyte**)ppBuff) = pszFixedBuffer;
                    }
                } else {
                    if ( nLength > nFixedBufferLength )
                        (*(sbyte**)ppBuff) = (sbyte*)calloc((uint)nLength, 1);
                    else
                        (*(sbyte**)ppBuff) = pszFixedBuffer;
                }
                if ( (*(sbyte**)ppBuff) == null )
                    ThrowHResult(-2147024882);
        }
        
        /// <summary>
        /// Copies [_First, _Last) into uninitialized storage at _Ptr one element at a time through
        /// CopyStringRange, with the allocator at +12, because each element holds a counted string
        /// reference. Returns the end of the written range.
        /// </summary>
        internal static unsafe ATL.ComStringPointer* StringVectorUmove([In] std.StringVector* pThis, [In] ATL.ComStringPointer* _First, [In] ATL.ComStringPointer* _Last, [In] ATL.ComStringPointer* _Ptr)
        {
                var tag = default(std._Nonscalar_ptr_iterator_tag);
                return CopyStringRange(_First, _Last, _Ptr, (std.AssignableBlockC*)((byte*)pThis + 12), 0, tag);
        }
        
        /// <summary>
        /// Moves raw pointers with memmove, which stays correct when the ranges overlap. The byte
        /// count is the element count times four, so three elements move 12 bytes and the result is
        /// _Ptr + 3.
        /// </summary>
        internal static unsafe sbyte** PointerVectorUmove([In] std.PointerVector* pThis, [In] sbyte** _First, [In] sbyte** _Last, [In] sbyte** _Ptr)
        {
                var cb = (uint)((((byte*)_Last - (byte*)_First) >> 2) * 4);
                var dest = (byte*)memmove(_Ptr, _First, cb);
                return (sbyte**)(dest + cb);
        }
        
        /// <summary>
        /// Same memmove-based move for uint elements; the return value is one past the last element
        /// written.
        /// </summary>
        internal static unsafe uint* UintVectorUmove([In] std.UintVector* pThis, [In] uint* _First, [In] uint* _Last, [In] uint* _Ptr)
        {
                var cb = (uint)((((byte*)_Last - (byte*)_First) >> 2) * 4);
                var dest = (byte*)memmove(_Ptr, _First, cb);
                return (uint*)(dest + cb);
        }
        
        /// <summary>
        /// Constructs one element at _Pdest as a clone of _Src's string data, exactly as the
        /// push-back helpers do. A null _Pdest is skipped, and the no-op placement delete runs only
        /// if the clone throws.
        /// </summary>
        internal static unsafe void ConstructStringPointer([In] std.AssignableBlockC* _Alval, [In] ATL.ComStringPointer* _Pdest, [In] ATL.ComStringPointer* _Src)
        {
                var original = _Pdest;
                var constructed = false;
                try {
                    if ( _Pdest != null )
                        *(byte**)_Pdest = (byte*)StringDataClone((ATL.CStringData*)(*(byte**)_Src - 16)) + 16;
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)original, (void*)_Pdest);
                }
        }
        
        /// <summary>
        /// When srcflt and dstflt differ, converts the four-byte slot n between int and float in
        /// place, treating each flag as "holds a float". It returns the slot's bits read as an int.
        /// A float 2.7 with srcflt set becomes the int 2, since the cast truncates toward zero. An
        /// int 3 going the other way becomes 3.0f, and the return value is then that float's bit
        /// pattern, not 3.
        /// </summary>
        internal static unsafe int nconv([In, Out] int* n, [In] sbyte srcflt, [In] sbyte dstflt)
        {
                if ( srcflt != dstflt ) {
                    if ( srcflt != 0 )
                        (*(int*)n) = (int)(double)(*(float*)n);
                    else
                        (*(float*)n) = (float)(*n);
                }
                return (*(int*)n);
        }
        
        /// <summary>
        /// Tears the holder down as an IntMap through IntMapTidy, so the holder's layout must begin
        /// with the map.
        /// </summary>
        internal static unsafe void ReleaseMapHolder([In] std.MapHolder* pThis)
        {
                IntMapTidy((std.IntMap*)pThis);
        }
        
        /// <summary>
        /// Stores the pointer in the static CurrentVar, one slot shared by every caller and thread.
        /// </summary>
        internal static unsafe void SetCurrentVar([In] sVar* variable)
        {
                CurrentVar = variable;
        }
        
        /// <summary>
        /// These forwarding wrappers act on the static SharedInterpreterWrapper, which must already
        /// exist when they run. They add no checks and return the wrapper's result unchanged.
        /// </summary>
        internal static unsafe int SetDeviceValue([In] int type, [In] int Id, [In] int value, [In] int aux)
        {
                return InterpreterWrapperSetDeviceValue(SharedInterpreterWrapper, type, Id, value, aux);
        }
        
        internal static unsafe short GetDeviceValue([In] int type, [In] int Id)
        {
                return InterpreterWrapperGetDeviceValue(SharedInterpreterWrapper, type, Id);
        }
        
        internal static unsafe int SetIndexedValue([In] int index, [In] int Id, [In] int value)
        {
                return InterpreterWrapperSetIndexedValue(SharedInterpreterWrapper, index, Id, value);
        }
        
        internal static unsafe int SetDeviceLock([In] int devType, [In] int lockState)
        {
                return InterpreterWrapperSetDeviceLock(SharedInterpreterWrapper, devType, lockState);
        }
        
        internal static void RemoveTimer([In] int type)
        {
                // Re-entering the module from a native callback works on SharedInterpreterWrapper,
                // so these wrappers hold no state of their own.
                TMFilterRemoveTimer(type);
        }
        
        /// <summary>
        /// Scales a signed 16-bit axis value to [-1, 1], shapes it with ApplyAxisCurve, and scales
        /// it back. vaList points at two floats, trim at +0 and curve at +4. -32768 is mapped to
        /// exactly -1, because dividing it by 32767 would give slightly less than -1.
        /// </summary>
        internal static unsafe short MapAxisValue([In] short x, [In] float lower, [In] float center, [In] float upper, [In] sbyte* vaList)
        {
                var f1 = *(float*)vaList;
                var f2 = *(float*)((byte*)vaList + 4);
                float f3;
                if ( x == (short)-32768 )
                    f3 = (float)-1;
                else {
                    var d1 = (double)x;
                    f3 = (float)(d1 / (double)((short)32767));
                }
                var f4 = ApplyAxisCurve(f3, lower, center, upper, f1, f2);
                // Only an exact -1 returns -32768. Every other result is multiplied by 32767 and
                // truncated, so with lower, center, upper, trim and curve all zero, an input of
                // 32767 becomes 1.0 and comes back as 32767.
                return (short)((f4 == (float)-1) ? (int)-32768 : ((int)((double)f4 * (double)((short)32767))));
        }
        
        /// <summary>
        /// Maps x in [-1, 1] through five zones. Below d1 = lower/2 - 1 it saturates to -1, and
        /// from d1 to -center/4 it ramps from -1 to 0. Within ±center/4 it is a dead zone at 0.
        /// From center/4 to d2 = 1 - upper/2 it ramps from 0 to 1, and above d2 it saturates to 1.
        /// trim is then added and the result is clamped.
        /// </summary>
        internal static unsafe float ApplyAxisCurve([In] float x, [In] float lower, [In] float center, [In] float upper, [In] float trim, [In] float curve)
        {
                float f1;
                float f2;
                float f3, f4, f5, f6;
                var d1 = (float)((double)lower * 0.5 - (double)((short)1));
                var d2 = (float)((double)((short)1) - (double)upper * 0.5);
                f1 = center * (float)0.25;
                f2 = -f1;
                // curve is scaled by 32. A magnitude under 0.01 selects straight-line ramps, since
                // the exponential ratio tends to 0/0 as curve approaches zero.
                curve = curve * (float)32;
                if ( (double)x < (double)d1 )
                    x = (float)-1;
                else if ( (double)x < (double)f2 ) {
                    // Linear case: with lower 0.2 and center 0.4, d1 is -0.9 and the zone edge is
                    // -0.1. So x = -0.5 gives (-0.5 + 0.1) / (-0.1 + 0.9) = -0.5.
                    if ( Math.Abs((double)curve) < 0.01 )
                        f3 = (float)(((double)x - (double)f2) / ((double)f2 - (double)d1));
                    else {
                        // Exponential case: the ratio is 0 at the dead-zone edge and exactly -1 at
                        // d1, so the ramp still meets both ends. The sign of curve decides which
                        // way it bends in between.
                        var d3 = (float)(((double)f2 - (double)x) * (double)curve);
                        f3 = (float)((1.0 - (double)((float)Math.Exp((double)d3))) / (((float)Math.Exp((double)((float)(((double)f2 - (double)d1) * (double)curve)))) - (float)1));
                    }
                    x = f3;
                } else if ( (double)x < (double)f1 )
                    x = (float)0;
                else if ( (double)x < (double)d2 ) {
                    if ( Math.Abs((double)curve) < 0.01 )
                        f4 = (float)(((double)x - (double)f1) / ((double)d2 - (double)f1));
                    else {
                        // Mirror of the negative ramp: 0 at center/4 and 1 at d2 for either sign
                        // of curve, with a straight line when curve is near zero.
                        var d3 = (double)x - (double)f1;
                        f5 = (float)Math.Exp((double)((float)((double)d3 * (double)curve)));
                        f4 = (float)(((double)f5 - (double)((short)1)) / (((float)Math.Exp((double)((float)(((double)d2 - (double)f1) * (double)curve)))) - (float)1));
                    }
                    x = f4;
                } else
                    x = (float)1;
                {
                    // trim shifts the shaped value, and the clamp keeps it within [-1, 1] so
                    // MapAxisValue can scale it back into a short without overflow.
                    f6 = (float)((double)x + (double)trim);
                    if ( f6 < (float)-1 )
                        f6 = (float)-1;
                    else if ( f6 > (float)1 )
                        f6 = (float)1;
                    x = f6;
                }
                return x;
        }
        
        /// <summary>
        /// Returns the absolute-mode setting of the shared wrapper; SetAbsolute below is the
        /// matching setter.
        /// </summary>
        internal static unsafe int GetCurrentMode()
        {
                return InterpreterWrapperGetAbsolute(SharedInterpreterWrapper);
        }
        
        internal static unsafe int SetAbsolute(int absolute)
        {
                return InterpreterWrapperSetAbsolute(SharedInterpreterWrapper, absolute);
        }
        
        /// <summary>
        /// Returns -1 without sleeping for zero or negative input. Otherwise it blocks the calling
        /// thread for that many milliseconds and returns 0.
        /// </summary>
        internal static int SleepMilliseconds(int milliseconds)
        {
                if (milliseconds <= 0) {
                    return -1;
                }
                Sleep((uint)milliseconds);
                return 0;
        }
        
        /// <summary>
        /// interp is ignored; the result is the single static BreakState shared by all
        /// interpreters.
        /// </summary>
        internal static unsafe int GetBreakState(sInterpreter* interp)
        {
                return BreakState;
        }
        
        /// <summary>
        /// Sets first, last and end to null, the empty state every other vector helper here
        /// expects; a tidy call on this state does nothing.
        /// </summary>
        internal static unsafe std.StringVector* StringVectorConstruct([Out] std.StringVector* pThis)
        {
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
                return pThis;
        }
        
        /// <summary>
        /// Appends a cloned string reference exactly as StringVectorPushBack does, including the
        /// rebuilt source when _Val points into the vector and a reserve happens.
        /// </summary>
        internal static unsafe void StringVectorAppend([In] std.StringVector* pThis, [In] ATL.ComStringPointer* _Val)
        {
                var last = *(uint*)((byte*)pThis + 4);
                ATL.ComStringPointer* source;
                if ( (uint)_Val < last && *(uint*)pThis <= (uint)_Val ) {
                    var index = ((byte*)_Val - *(byte**)pThis) >> 2;
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        StringVectorReserve(pThis, 1u);
                    source = (ATL.ComStringPointer*)(*(byte**)pThis + index * 4);
                } else {
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        StringVectorReserve(pThis, 1u);
                    source = _Val;
                }
                var dest = *(ATL.ComStringPointer**)((byte*)pThis + 4);
                var constructed = false;
                try {
                    if ( dest != null )
                        *(byte**)dest = (byte*)StringDataClone((ATL.CStringData*)(*(byte**)source - 16)) + 16;
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)dest, (void*)dest);
                }
                *(int*)((byte*)pThis + 4) += 4;
        }
        
        /// <summary>
        /// The CString elements are destroyed through DestroyStringRange before the block is freed.
        /// A plain delete would skip their reference release.
        /// </summary>
        internal static unsafe void StringVectorTidy([In] std.StringVector* pThis)
        {
                if ( (*(int*)pThis) != 0 ) {
                    OrphanAll((std._Container_base0*)pThis);
                    var tag = default(std._Nonscalar_ptr_iterator_tag);
                    DestroyStringRange((*(ATL.ComStringPointer**)pThis), (*(ATL.ComStringPointer**)((byte*)pThis + 4)), (std.AssignableBlockC*)((byte*)pThis + 12), tag);
                    delete((*(void**)pThis));
                }
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
        }
        
        /// <summary>
        /// Frees only the array of module handles after OrphanAll. The handles themselves are not
        /// passed to FreeLibrary here.
        /// </summary>
        internal static unsafe void HandleVectorTidy([In] std.HandleVector* pThis)
        {
                if ( (*(int*)pThis) != 0 ) {
                    OrphanAll((std._Container_base0*)pThis);
                    delete((*(void**)pThis));
                }
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
        }
        
        /// <summary>
        /// Appends a module handle by plain copy. When _Val points into the vector, its index is
        /// kept across HandleVectorReserve, because the old block may be freed.
        /// </summary>
        internal static unsafe void HandleVectorPushBack([In] std.HandleVector* pThis, [In] HINSTANCE__** _Val)
        {
                var last = *(uint*)((byte*)pThis + 4);
                HINSTANCE__** source;
                if ( (uint)_Val < last && *(uint*)pThis <= (uint)_Val ) {
                    var index = ((byte*)_Val - *(byte**)pThis) >> 2;
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        HandleVectorReserve(pThis, 1u);
                    source = (HINSTANCE__**)(*(byte**)pThis + index * 4);
                } else {
                    if ( last == *(uint*)((byte*)pThis + 8) )
                        HandleVectorReserve(pThis, 1u);
                    source = _Val;
                }
                var dest = *(HINSTANCE__***)((byte*)pThis + 4);
                var constructed = false;
                try {
                    if ( dest != null )
                        *dest = *source;
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)dest, (void*)dest);
                }
                *(int*)((byte*)pThis + 4) += 4;
        }
        
        /// <summary>
        /// Frees the device-record block with the native delete after OrphanAll, with no
        /// per-element step, then zeroes first, last and end.
        /// </summary>
        internal static unsafe void DeviceVectorTidy([In] std.DeviceVector* pThis)
        {
                if ( (*(int*)pThis) != 0 ) {
                    OrphanAll((std._Container_base0*)pThis);
                    delete((*(void**)pThis));
                }
                (*(int*)pThis) = 0;
                (*(int*)((byte*)pThis + 4)) = 0;
                (*(int*)((byte*)pThis + 8)) = 0;
        }
        
        /// <summary>
        /// The end iterator is the head node pointer kept at +4 of the map; the head is a sentinel,
        /// not an element.
        /// </summary>
        internal static unsafe std.TreeEndIterator* IntMapEnd([In, Out] std.IntMap* pThis, [Out] std.TreeEndIterator* __result0)
        {
                (*(int*)__result0) = *(int*)((byte*)pThis + 4);
                return __result0;
        }
        
        /// <summary>
        /// Two iterators are equal when they hold the same node pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool MapIteratorEquals([In] std.MapIterator* pThis, [In] std.MapIterator* _Right)
        {
                return (*(int*)pThis) == (*(int*)_Right);
        }
        
        /// <summary>
        /// Frees every node of the subtree under _Rootnode without rebalancing. It recurses into
        /// each right child and loops down the left chain, so the recursion depth follows the right
        /// links along a path. A nil sentinel, flagged by the byte at +21, ends each branch.
        /// </summary>
        internal static unsafe void IntMapErase([In] std.IntMap* pThis, [In] std.Tree._Node* _Rootnode)
        {
                for ( var _Pnode = _Rootnode;; ) {
                    var _Pnodel = _Pnode;
                    if ( (*(sbyte*)((byte*)_Pnodel + 21)) != (sbyte)0 )
                        break;
                    IntMapErase(pThis, (*(std.Tree._Node**)((byte*)_Pnodel + 8)));
                    // The left link at +0 is read before the node is deleted; reading it
                    // afterwards would touch freed memory.
                    _Pnode = (*(std.Tree._Node**)_Pnodel);
                    delete((void*)_Rootnode);
                    _Rootnode = _Pnode;
                }
        }
        
        /// <summary>
        /// The head's right link at +8 holds the rightmost node. This returns the address of that
        /// link so a caller can update it.
        /// </summary>
        internal static unsafe std.Tree._Node** IntMapRightmost([In] std.IntMap* pThis)
        {
                return (std.Tree._Node**)((byte*)(*(std.Tree._Node**)((byte*)pThis + 4)) + 8);
        }
        
        /// <summary>
        /// The head's parent link at +4 holds the root, so this gives the address of the root slot.
        /// </summary>
        internal static unsafe std.Tree._Node** IntMapRoot([In] std.IntMap* pThis)
        {
                return (std.Tree._Node**)((byte*)(*(std.Tree._Node**)((byte*)pThis + 4)) + 4);
        }
        
        /// <summary>
        /// Deletes the node pointer kept at +4 of the holder.
        /// </summary>
        internal static unsafe void FreeNodeHolder([In] std.NodeHolder* pThis)
        {
                delete((*(void**)((byte*)pThis + 4)));
        }
        
        /// <summary>
        /// The key is the first field of the value stored at +12 of a node, which matches PairKey
        /// reading the key at offset 0 of a pair.
        /// </summary>
        internal static unsafe uint* NodeKey([In] std.Tree._Node* _Pnode)
        {
                return (uint*)((byte*)_Pnode + 12);
        }
        
        /// <summary>
        /// Keys compare as unsigned, so 0xFFFFFFFF sorts after 1, not before it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool LessThan([In] std.KeyLess* pThis, [In] uint* _Left, [In] uint* _Right)
        {
                return (*(uint*)_Left) < (*(uint*)_Right);
        }
        
        internal static unsafe std.Tree._Node* IteratorNode([In] std.TreeIterator* pThis)
        {
                return (*(std.Tree._Node**)pThis);
        }
        
        internal static unsafe void DeallocateHandleBlock([In] std.AssignableBlockD* pThis, [In] HINSTANCE__** _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        internal static unsafe void DeallocateDeviceBlock([In] std.AssignableBlockE* pThis, [In] CInterpreterWrapper._stUsbSelectedDevices* _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        /// <summary>
        /// Address of the nil flag at +21, next to the color byte at +20; IntMapErase stops at any
        /// node whose flag is nonzero.
        /// </summary>
        internal static unsafe sbyte* NodeIsNil([In, Out] std.Tree._Node* _Pnode)
        {
                return (sbyte*)((byte*)_Pnode + 21);
        }
        
        /// <summary>
        /// Node layout used by these accessors: left link at +0, parent at +4, right at +8, stored
        /// pair at +12, color at +20, nil flag at +21.
        /// </summary>
        internal static unsafe std.Tree._Node** NodeLeft([In] std.Tree._Node* _Pnode)
        {
                return (std.Tree._Node**)_Pnode;
        }
        
        internal static unsafe std.Tree._Node** NodeParent([In] std.Tree._Node* _Pnode)
        {
                return (std.Tree._Node**)((byte*)_Pnode + 4);
        }
        
        internal static unsafe std.Tree._Node** NodeRight([In] std.Tree._Node* _Pnode)
        {
                return (std.Tree._Node**)((byte*)_Pnode + 8);
        }
        
        /// <summary>
        /// count is ignored; each node is released on its own through the native delete.
        /// </summary>
        internal static unsafe void DeallocateNode([In] std.NodeAllocator* pThis, [In] std.Tree._Node* _Ptr, [In] uint count)
        {
                delete((void*)_Ptr);
        }
        
        internal static unsafe sbyte* NodeColor([In] std.Tree._Node* _Pnode)
        {
                return (sbyte*)((byte*)_Pnode + 20);
        }
        
        /// <summary>
        /// Advances through TreeIteratorIncrement and returns the same iterator object, so calls
        /// can be chained.
        /// </summary>
        internal static unsafe std.MapIterator* AdvanceMapIterator([In, Out] std.MapIterator* pThis)
        {
                TreeIteratorIncrement((std.TreeIterator*)pThis);
                return pThis;
        }
        
        /// <summary>
        /// Formats into a 1024-byte message buffer. The size given to vsprintf_s is the buffer's
        /// capacity, so output is never written past its end.
        /// </summary>
        internal static unsafe int FormatMessageBuffer([Out] MessageBuffer* _Dest, [In] sbyte* _Format, [In] sbyte* _Args)
        {
                return vsprintf_s((sbyte*)_Dest, 1024u, _Format, _Args);
        }
        
        /// <summary>
        /// Copies at most _Count characters into the 1024-byte message buffer, within that
        /// capacity.
        /// </summary>
        internal static unsafe int CopyMessageBufferN([Out] MessageBuffer* _Dest, [In] sbyte* _Source, [In] uint _Count)
        {
                return strncpy_s((sbyte*)_Dest, 1024u, _Source, _Count);
        }
        
        /// <summary>
        /// Same bounded copy into a path buffer of 260 characters, the MAX_PATH size.
        /// </summary>
        internal static unsafe int CopyPathBufferN([Out] PathBuffer* _Dest, [In] sbyte* _Source, [In] uint _Count)
        {
                return strncpy_s((sbyte*)_Dest, 260u, _Source, _Count);
        }
        
        /// <summary>
        /// Appends to the 1024-byte message buffer, bounded by its full capacity including what is
        /// already there.
        /// </summary>
        internal static unsafe int AppendMessageBuffer([Out] MessageBuffer* _Dest, [In] sbyte* _Source)
        {
                return strcat_s((sbyte*)_Dest, 1024u, _Source);
        }
        
        /// <summary>
        /// Bounded copy into the 1024-byte message buffer.
        /// </summary>
        internal static unsafe int CopyMessageBuffer([Out] MessageBuffer* _Dest, [In] sbyte* _Source)
        {
                return strcpy_s((sbyte*)_Dest, 1024u, _Source);
        }
        
        /// <summary>
        /// Writes _Value as text in base _Radix into a 32-byte buffer.
        /// </summary>
        internal static unsafe int FormatInteger([In] int _Value, [Out] IntegerTextBuffer* _Dest, [In] int _Radix)
        {
                return _itoa_s(_Value, (sbyte*)_Dest, 32u, _Radix);
        }
        
        /// <summary>
        /// The key is the pair's first four bytes; the value follows at +4.
        /// </summary>
        internal static unsafe uint* PairKey([In] std.MapPair* _Val)
        {
                return (uint*)_Val;
        }
        
        /// <summary>
        /// Moves module handles with memmove, which copes with overlap; returns one past the last
        /// handle written.
        /// </summary>
        internal static unsafe HINSTANCE__** HandleVectorUmove([In] std.HandleVector* pThis, [In] HINSTANCE__** _First, [In] HINSTANCE__** _Last, [In] HINSTANCE__** _Ptr)
        {
                var cb = (uint)((((byte*)_Last - (byte*)_First) >> 2) * 4);
                var dest = (byte*)memmove(_Ptr, _First, cb);
                return (HINSTANCE__**)(dest + cb);
        }
        
        /// <summary>
        /// The device records are moved element by element through CopyDeviceRange, not with memmove.
        /// </summary>
        internal static unsafe CInterpreterWrapper._stUsbSelectedDevices* DeviceVectorUmove([In] std.DeviceVector* pThis, [In] CInterpreterWrapper._stUsbSelectedDevices* _First, [In] CInterpreterWrapper._stUsbSelectedDevices* _Last, [In] CInterpreterWrapper._stUsbSelectedDevices* _Ptr)
        {
                var tag = default(std._Nonscalar_ptr_iterator_tag);
                return CopyDeviceRange(_First, _Last, _Ptr, (std.AssignableBlockE*)((byte*)pThis + 12), 0, tag);
        }
        
        internal static unsafe void SwapBytes([In, Out] sbyte* _Left, [In, Out] sbyte* _Right)
        {
                var value1 = *_Left;
                *_Left = *_Right;
                *_Right = value1;
        }
        
        /// <summary>
        /// Steps back through TreeIteratorDecrement and returns the same iterator object.
        /// </summary>
        internal static unsafe std.MapIterator* RewindMapIterator([In, Out] std.MapIterator* pThis)
        {
                TreeIteratorDecrement((std.TreeIterator*)pThis);
                return pThis;
        }
        
        /// <summary>
        /// Copies the pair's two ints, key then value, into _Pdest; a null destination is skipped.
        /// The finally branch runs the no-op placement delete only if the copy faults.
        /// </summary>
        internal static unsafe void ConstructPair([In] std.AssignableBlockF* _Alval, [In, Out] std.MapPair* _Pdest, [In] std.MapPair* _Src)
        {
                var original = _Pdest;
                var constructed = false;
                try {
                    if ( _Pdest != null ) {
                        (*(int*)_Pdest) = *(int*)_Src;
                        (*(int*)((byte*)_Pdest + 4)) = *(int*)((byte*)_Src + 4);
                    }
                    constructed = true;
                } finally {
                    if ( !constructed )
                        delete((void*)original, (void*)_Pdest);
                }
        }
        
        /// <summary>
        /// Reports whether managed code may run now, judged by the loader state the C runtime
        /// records. A reason of uint.MaxValue means no DllMain call is in progress. Otherwise the
        /// answer is false only during DLL_PROCESS_ATTACH (1) or DLL_PROCESS_DETACH (0), and only
        /// when __native_vcclrit_reason is still unset.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsSafeForManagedCode()
        {
                if ( __native_dllmain_reason == uint.MaxValue )
                    return true;
                if ( __native_vcclrit_reason != uint.MaxValue )
                    return true;
                return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
        }
        
        /// <summary>
        /// Raised when the cleanup after a failed load throws in turn; both the first failure and
        /// the cleanup exception are kept on the new exception.
        /// </summary>
        internal static void ThrowNestedModuleLoadException([In] System.Exception innerException, [In] System.Exception nestedException)
        {
                throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException(("A nested exception occurred after the primary exception that caused " + "the C++ module to fail to load.\n"), innerException, nestedException);
        }
        
        /// <summary>
        /// Wraps the stage message in a ModuleLoadException with no inner exception.
        /// </summary>
        internal static void ThrowModuleLoadException([In] string errorMessage)
        {
                throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
        }
        
        /// <summary>
        /// Same, keeping the exception that stopped the load as the inner exception.
        /// </summary>
        internal static void ThrowModuleLoadException([In] string errorMessage, [In] System.Exception innerException)
        {
                throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
        }
        
        /// <summary>
        /// Adds the handler to the module uninitializer's list; InitializeUninitializer registers
        /// DomainUnload this way.
        /// </summary>
        internal static void RegisterModuleUninitializer([In] EventHandler handler)
        {
                CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }
        
        /// <summary>
        /// Builds a System.Guid from a native GUID's standard layout: a four-byte Data1, two-byte
        /// fields at +4 and +6, then eight single bytes from +8 to +15.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe Guid FromGuid([In] _GUID* guid)
        {
                {
                    return new Guid(((uint)(*(int*)guid)), ((ushort)(*(short*)((byte*)guid + 4))), ((ushort)(*(short*)((byte*)guid + 6))), ((byte)(*(sbyte*)((byte*)guid + 8))), ((byte)(*(sbyte*)((byte*)guid + 9))), ((byte)(*(sbyte*)((byte*)guid + 10))), ((byte)(*(sbyte*)((byte*)guid + 11))), ((byte)(*(sbyte*)((byte*)guid + 12))), ((byte)(*(sbyte*)((byte*)guid + 13))), ((byte)(*(sbyte*)((byte*)guid + 14))), ((byte)(*(sbyte*)((byte*)guid + 15))));
                }
        }
        
        /// <summary>
        /// Returns 0; GC.KeepAlive on a constant has no observable effect.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe int DoNothing([In] void* cookie)
        {
                GC.KeepAlive(int.MaxValue);
                return 0;
        }
        
        /// <summary>
        /// True when either startup path is pending: the managed side when InitializedPerProcess is
        /// not yet set, or the native side when InitializedNative is not set and the native startup
        /// state is still uninitialized.
        /// </summary>
        [SecuritySafeCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool NeedsInitialization()
        {
                return (HasPerProcess() && !InitializedPerProcess) || (HasNative() && !InitializedNative && ((int)__native_startup_state == 0));
        }
        
        /// <summary>
        /// Reports the static UninitializationNeeded flag as is.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool NeedsUninitialization()
        {
                return UninitializationNeeded;
        }
        
        /// <summary>
        /// The Reset methods from here on return each flag or progress state to its starting value,
        /// so a later load can run the stages again from the beginning.
        /// </summary>
        internal static void ResetHasUnloadHandler()
        {
                HasUnloadHandler = 0;
        }
        
        internal static void ResetUnloadGuard()
        {
                UnloadGuard = 0;
        }
        
        internal static void ResetIsInitialized()
        {
                IsInitialized = false;
        }
        
        internal static void ResetRegisterProgress()
        {
                RegisterProgress = CrtImplementationDetails.Progress.State.NotStarted;
        }
        
        internal static void ResetInitProgress()
        {
                InitProgress = CrtImplementationDetails.Progress.State.NotStarted;
        }
        
        internal static void ResetExitProgress()
        {
                ExitProgress = CrtImplementationDetails.Progress.State.NotStarted;
        }
        
        internal static void ResetLoadProgress()
        {
                LoadProgress = CrtImplementationDetails.Progress.State.NotStarted;
        }
        
        /// <summary>
        /// Stores the stage message in the handle before InitializePerProcess runs. A catch that
        /// reads the handle, as Initialize's does, then reports this stage if that step throws.
        /// </summary>
        [SecurityCritical]
        internal static unsafe void InitializeDefaultAppDomain([In] CrtImplementationDetails.LanguageSupport* hThis)
        {
                SetHandleTarget((gcroot*)hThis, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
                InitializePerProcess();
        }
        
        /// <summary>
        /// Updates the stage message and then registers DomainUnload, so the module's teardown runs
        /// when the domain unloads.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static unsafe void InitializeUninitializer([In] CrtImplementationDetails.LanguageSupport* hThis)
        {
                SetHandleTarget((gcroot*)hThis, "The C++ module failed to load during registration for the unload events.\n");
                RegisterModuleUninitializer(new EventHandler(DomainUnload));
        }
        
        /// <summary>
        /// Runs _app_exit_callback; DomainUnload and Cleanup both call this before the final
        /// default-domain teardown.
        /// </summary>
        [SecurityCritical]
        internal static void InvokeAppExitCallback()
        {
                _app_exit_callback();
        }
        
        /// <summary>
        /// The C runtime is shut down only when InitializedNativeFromCCTOR records that this domain
        /// started it, and the startup state is reset so a later load can start it again.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int UninitializeAppDomain([In] void* cookie)
        {
                _exit_callback();
                InitializedPerProcess = false;
                if ( InitializedNativeFromCCTOR ) {
                    _cexit();
                    __native_startup_state = __enative_startup_state.__uninitialized;
                    InitializedNativeFromCCTOR = false;
                }
                InitializedNative = false;
                return 0;
        }
        
        /// <summary>
        /// UnloadGuard is swapped to 1 so that the exit callbacks run at most once, even if several
        /// unload events arrive. Only the caller that brings DomainCount to zero runs the final
        /// teardown UninitializeDefaultDomain.
        /// </summary>
        [PrePrepareMethod]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        internal static void DomainUnload([In] object source, [In] EventArgs arguments)
        {
                if ( HasUnloadHandler != 0 && Interlocked.Exchange(ref UnloadGuard, 1) == 0 ) {
                        var flag = Interlocked.Decrement(ref DomainCount) == 0;
                        InvokeAppExitCallback();
                        if (flag)
                            UninitializeDefaultDomain();
                }
        }
        
        /// <summary>
        /// Undoes Initialize's DomainCount increment after a failed load. It runs the exit
        /// callbacks and, if the count reaches zero, the default-domain teardown. Anything thrown
        /// here is wrapped together with innerException in a nested load exception, so the first
        /// failure is not lost.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe void Cleanup([In] CrtImplementationDetails.LanguageSupport* hThis, [In] System.Exception innerException)
        {
                try {
                        var flag = Interlocked.Decrement(ref DomainCount) == 0;
                        InvokeAppExitCallback();
                        if (flag)
                            UninitializeDefaultDomain();
                } catch (System.Exception nestedException) {
                        ThrowNestedModuleLoadException(innerException, nestedException);
                } catch {
                        ThrowNestedModuleLoadException(innerException, null);
                }
        }
        
        /// <summary>
        /// Allocates the GC handle that holds the current stage message; LanguageSupportDestroy
        /// frees it.
        /// </summary>
        [SecurityCritical]
        internal static unsafe CrtImplementationDetails.LanguageSupport* LanguageSupportConstruct([In, Out] CrtImplementationDetails.LanguageSupport* hThis)
        {
                AllocateHandle((gcroot*)hThis);
                return hThis;
        }
        
        [SecurityCritical]
        internal static unsafe void LanguageSupportDestroy([In, Out] CrtImplementationDetails.LanguageSupport* hThis)
        {
                FreeHandle((gcroot*)hThis);
        }
        
        /// <summary>
        /// Loads the module for this domain. DomainCount is incremented and flag set inside the
        /// finally of an empty try, which a thread abort cannot interrupt, so flag always shows
        /// whether the increment happened. On failure, Cleanup runs only when it did, and a
        /// ModuleLoadException carries the stage message the handle holds.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe void Initialize([In] CrtImplementationDetails.LanguageSupport* hThis)
        {
                var flag = false;
                // PrepareConstrainedRegions prepares the catch and finally code of the following
                // try ahead of time, so those handlers are not stopped by failures such as running
                // out of memory.
                RuntimeHelpers.PrepareConstrainedRegions();
                try {
                        SetHandleTarget((gcroot*)hThis, "The C++ module failed to load.\n");
                        RuntimeHelpers.PrepareConstrainedRegions();
                        try {
                        } finally {
                                Interlocked.Increment(ref DomainCount);
                                flag = true;
                        }
                        _Initialize(hThis);
                } catch (System.Exception ex) {
                        if (flag)
                            Cleanup(hThis, ex);
                        // GetHandleTarget returns the message of the last stage that set one, so
                        // the exception names the point where loading stopped.
                        ThrowModuleLoadException(GetHandleTarget((gcroot*)hThis), ex);
                } catch {
                        if (flag)
                            Cleanup(hThis, null);
                        ThrowModuleLoadException(GetHandleTarget((gcroot*)hThis), (System.Exception)null);
                }
        }
        
        /// <summary>
        /// Allocates a normal, strong GCHandle with no target and stores its raw value in the
        /// native slot. SetHandleTarget fills it in later, and FreeHandle must release it.
        /// </summary>
        [SecuritySafeCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe gcroot* AllocateHandle([Out] gcroot* __result0)
        {
                var handle = (IntPtr)GCHandle.Alloc(null);
                (*(void**)__result0) = handle.ToPointer();
                return __result0;
        }
        
        /// <summary>
        /// Frees the handle and nulls the slot, so the slot no longer holds a released handle
        /// value.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe void FreeHandle([In, Out] gcroot* pThis)
        {
                var pointer = new IntPtr(*(void**)pThis);
                var handle = (GCHandle)pointer;
                handle.Free();
                (*(void**)pThis) = null;
        }
        
        /// <summary>
        /// Replaces the handle's target with message; the earlier message is dropped.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe gcroot* SetHandleTarget([In, Out] gcroot* pThis, [In] string message)
        {
                {
                    var pointer = new IntPtr(*(void**)pThis);
                    var handle = (GCHandle)pointer;
                    handle.Target = message;
                    return pThis;
                }
        }
        
        /// <summary>
        /// Reads the target back as a string; the cast throws if the handle holds anything other
        /// than a string or null.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe string GetHandleTarget([In] gcroot* pThis)
        {
                var pointer = new IntPtr(*(void**)pThis);
                var handle = (GCHandle)pointer;
                return ((string)handle.Target);
        }
        
        /// <summary>
        /// Rebuilds the GCHandle from StartupCookie and returns it boxed, or null when no cookie is
        /// stored.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe ValueType GetLockHandle()
        {
                if (StartupCookie != null) {
                    return GCHandle.FromIntPtr(new IntPtr(StartupCookie));
                }
                return null;
        }
        
        /// <summary>
        /// The cookie is cleared before StoreLockObject stores the new object, so GetLockHandle
        /// cannot return a handle left over from an earlier object.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe void SetLockObject([In] object value)
        {
            StartupCookie = null;
            StoreLockObject(value);
        }
        
        /// <summary>
        /// The lock exists exactly when GetLockObject returns an object.
        /// </summary>
        [SecuritySafeCritical]
        [System.Diagnostics.DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool AtExitLockIsInitialized()
        {
            return GetLockObject() != null;
        }
        
        /// <summary>
        /// Creates the lock object on the first call and counts every call in ScopeDepth. Two calls
        /// leave depth 2, and the object survives until two AtExitLockUninitialize calls bring the
        /// depth back to 0.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static void AtExitLockInitialize()
        {
                if (!AtExitLockIsInitialized()) {
                    SetLockObject(new object());
                    ScopeDepth = 0;
                }
                ScopeDepth = ScopeDepth + 1;
        }
        
        /// <summary>
        /// Each call must match an earlier AtExitLockInitialize; when the depth reaches 0, the lock
        /// object is freed.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static void AtExitLockUninitialize()
        {
                ScopeDepth = ScopeDepth - 1;
                if (ScopeDepth == 0)
                    FreeLockObject();
        }
        
        /// <summary>
        /// Monitor-based lock: each enter must be paired with an exit on the same thread.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static void AtExitLockEnter()
        {
                Monitor.Enter(GetLockObject());
        }
        
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static void AtExitLockExit()
        {
                Monitor.Exit(GetLockObject());
        }
        
        /// <summary>
        /// Enters only when the lock exists and reports whether it did, so callers release it only
        /// in that case, as _atexit_helper does.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool TryEnterAtExitLock()
        {
                var locked = false;
                if (AtExitLockIsInitialized()) {
                    AtExitLockEnter();
                    locked = true;
                }
                return locked;
        }
        
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool TryExitAtExitLock()
        {
                var unlocked = false;
                if (AtExitLockIsInitialized()) {
                    AtExitLockExit();
                    unlocked = true;
                }
                return unlocked;
        }
        
        /// <summary>
        /// Counts one more user of the lock and reports whether it is now usable; _initatexit_m
        /// allocates its list only when this is true.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool InitializeAtExitLock()
        {
                AtExitLockInitialize();
                return AtExitLockIsInitialized();
        }
        
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static void UninitializeAtExitLock()
        {
                AtExitLockUninitialize();
        }
        
        /// <summary>
        /// Appends func to an exit list whose begin and end pointers are stored encoded and whose
        /// capacity is counted in four-byte entries. Returns 0 when func was added. Returns -1 for
        /// a null func, when the lock does not exist, or when memory runs out. The lock is released
        /// whenever it was taken.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int _atexit_helper([In] delegate*<void> func, [In] uint* __pexit_list_size, [In] delegate*<void>** __ponexitend_e, [In, Out] delegate*<void>** __ponexitbegin_e)
        {
                delegate*<void> registered = null;
                if (func == null)
                    return -1;
                if (TryEnterAtExitLock() == true) {
                    try {
                        try {
                            var begin = (delegate*<void>*)DecodePointer(*(void**)__ponexitbegin_e);
                            var end = (delegate*<void>*)DecodePointer(*(void**)__ponexitend_e);
                            var usedBytes = (int)((byte*)end - (byte*)begin);
                            // Grows when the list is full, that is when used entries reach
                            // capacity. With capacity 32 and 128 bytes used, 31 < 32 holds and the
                            // list grows.
                            if ((*__pexit_list_size) - 1 < (uint)usedBytes >> 2) {
                                try {
                                    var currentBytes = (*__pexit_list_size) * 4;
                                    // Adds as many bytes as the list holds, capped at 2048, and
                                    // the same number of entries, capped at 512. 32 entries grow
                                    // to 64 (256 bytes), and 1024 entries (4096 bytes) grow to
                                    // 1536 (6144 bytes).
                                    var increment = currentBytes < 2048u ? currentBytes : 2048u;
                                    var grown = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(currentBytes + increment)));
                                    // The block may have moved, so end is rebuilt from the byte
                                    // offset measured before the call.
                                    end = (delegate*<void>*)((byte*)grown.ToPointer() + usedBytes);
                                    begin = (delegate*<void>*)grown.ToPointer();
                                    var size = *__pexit_list_size;
                                    (*__pexit_list_size) = size + (512u < size ? 512u : size);
                                } catch (OutOfMemoryException) {
                                    // Fallback when the large growth fails: add room for only two
                                    // more entries (8 bytes). The size is advanced by the same 2
                                    // entries here, so the recorded size matches the bytes
                                    // allocated.
                                    var grown = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)((*__pexit_list_size) * 4 + 8)));
                                    // end keeps its offset by adding how far the block moved.
                                    end = (delegate*<void>*)((byte*)end + ((byte*)grown.ToPointer() - (byte*)begin));
                                    begin = (delegate*<void>*)grown.ToPointer();
                                    (*__pexit_list_size) = (*__pexit_list_size) + 2;
                                }
                            }
                            (*end) = func;
                            // Advances end by one four-byte entry. The new pointers are encoded
                            // and written back only after the store, so a failure before this
                            // point leaves the stored list unchanged.
                            end = (delegate*<void>*)((byte*)end + 4);
                            registered = func;
                            (*(void**)__ponexitbegin_e) = EncodePointer(begin);
                            (*(void**)__ponexitend_e) = EncodePointer(end);
                        } catch (OutOfMemoryException) {
                        }
                    } finally {
                        TryExitAtExitLock();
                    }
                    // registered is set only after the store, so an OutOfMemoryException swallowed
                    // by the outer catch also ends in -1.
                    if (registered != null)
                        return 0;
                }
                return -1;
        }
        
        /// <summary>
        /// Sets up the process exit list with 128 bytes, which is 32 four-byte entries, matching
        /// __exit_list_size = 32. Returns 0 without allocating when the lock could not be set up.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static int _initatexit_m()
        {
                var result = 0;
                if (InitializeAtExitLock()) {
                        var block = Marshal.AllocHGlobal(128);
                        __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
                        __onexitend_m = __onexitbegin_m;
                        __exit_list_size = 32u;
                        result = 1;
                }
                return result;
        }
        
        /// <summary>
        /// Per-domain counterpart of _initatexit_m, with the same 128-byte, 32-entry list. It
        /// returns 1 even when the lock could not be set up, and then the list fields are left as
        /// they were.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        [SecurityCritical]
        internal static int _initatexit_app_domain()
        {
                if (InitializeAtExitLock()) {
                        var block = Marshal.AllocHGlobal(128);
                        __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
                        __onexitend_app_domain = __onexitbegin_app_domain;
                        __exit_list_size_app_domain = 32u;
                }
                return 1;
        }
        
        /// <summary>
        /// Module handle of the assembly that defines ThisModule, used to resolve metadata tokens.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        internal static ModuleHandle GetThisModuleHandle()
        {
                return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
        }
        
        /// <summary>
        /// The argument carries a method metadata token, not a callable address. It is resolved
        /// within this module and the method's native entry point is returned.
        /// </summary>
        [SecurityCritical]
        [System.Diagnostics.DebuggerStepThrough]
        internal static unsafe delegate*<void*> ResolveMethodFunctionPointer([In] delegate*<void*> methodToken)
        {
                var moduleHandle = GetThisModuleHandle();
                var methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
                var pointer = methodHandle.GetFunctionPointer();
                return (delegate*<void*>)pointer.ToPointer();
        }
        
        /// <summary>
        /// Reverses EncodePointer; the exit-list begin and end values pass through it before any
        /// arithmetic.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="DecodePointer", CallingConvention=CallingConvention.Winapi)]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        public static extern unsafe void* DecodePointer([In] void* Ptr);

        /// <summary>
        /// Returns the encoded form of null from the C runtime.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="_encoded_null", CallingConvention=CallingConvention.Cdecl)]
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* _encoded_null();

        /// <summary>
        /// Encodes pointers before they are stored in the exit-list fields.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint="EncodePointer", CallingConvention=CallingConvention.Winapi)]
        [SecurityCritical]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void* EncodePointer([In] void* Ptr);

        /// <summary>
        /// Starts the program by calling TmWinService.Main and then returns 0.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        // Runs the program's entry, as the C runtime's start did in the native image
        internal static uint _wmainCRTStartup() { TmService.TmWinService.Main(); return 0; }

        /// <summary>
        /// Used by the Umove helpers; unlike memcpy, it handles overlapping source and destination
        /// ranges.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* memmove([In, Out] void* p0, [In] void* p1, [In] uint p2);

        /// <summary>
        /// Winsock imports pass sockets as uint handles, matching four-byte SOCKET values. Their
        /// failures are read with WSAGetLastError.
        /// </summary>
        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int recvfrom([In] uint p0, [In, Out] sbyte* p1, [In] int p2, [In] int p3, [In] sockaddr* p4, [In, Out] int* p5);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int recv([In] uint p0, [Out] sbyte* p1, [In] int p2, [In] int p3);

        /// <summary>
        /// ThisCall imports take the native object as their first argument; here that is the CLock
        /// instance.
        /// </summary>
        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint LockWait([In] CLock* p0, [In] sbyte* p1, [In] uint p2);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint accept([In] uint p0, [In, Out] sockaddr* p1, [In, Out] int* p2);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int getsockopt([In] uint p0, [In] int p1, [In] int p2, [In, Out] sbyte* p3, [In, Out] int* p4);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int CloseHandle([In] void* p0);

        /// <summary>
        /// Waits on an array of handles; the count comes first, then the array, the wait-all flag
        /// and the timeout.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint WaitForMultipleObjects([In] uint p0, [In, Out] void** p1, [In] int p2, [In] uint p3);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint LockRelease([In] CLock* p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int closesocket([In] uint p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int shutdown([In] uint p0, [In] int p1);

        /// <summary>
        /// Native allocation entry point; blocks from it are released with the delete import below.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??2@YAPAXI@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* @new([In] uint p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int listen([In] uint p0, [In] int p1);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int bind([In] uint p0, [In, Out] sockaddr* p1, [In] int p2);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int setsockopt([In] uint p0, [In] int p1, [In] int p2, [In] sbyte* p3, [In] int p4);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint socket([In] int p0, [In] int p1, [In] int p2);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void LockDestroy([In] CLock* p0);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe CLock* LockConstruct([In, Out] CLock* p0, [In, Out] void** p1, [In, Out] sbyte* p2, [MarshalAs(UnmanagedType.U1)] [In] bool p3, [MarshalAs(UnmanagedType.U1)] [In] bool p4, [In] uint p5);

        /// <summary>
        /// Starts Winsock use; GameSocketDestroy calls the matching WSACleanup.
        /// </summary>
        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WSAStartup([In] ushort p0, [Out] WSAData* p1);

        /// <summary>
        /// Closes a lock handle by the address of its slot, which is how GameSocketDestroy passes
        /// the field at +1192.
        /// </summary>
        [DllImport("TmServiceNative.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int LockClose([Out] void** p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int WSACleanup();

        /// <summary>
        /// Opens a lock handle into the out slot; LockClose later takes the address of that same
        /// slot.
        /// </summary>
        [DllImport("TmServiceNative.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int LockOpen([Out] void** p0, [In] sbyte* p1, [In] enLockType_t p2);

        /// <summary>
        /// ThrowLastWin32Error and the string conversions read it, the conversions to spot
        /// ERROR_INSUFFICIENT_BUFFER.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint GetLastError();

        /// <summary>
        /// Native delete. Every Deallocate helper, each vector tidy, IntMapErase and
        /// SocketThreadProc release memory through it.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??3@YAXPAX@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void delete([In] void* p0);

        /// <summary>
        /// Releases a module handle obtained from LoadLibraryA or LoadLibraryW.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int FreeLibrary([In] HINSTANCE__* p0);
        
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe HINSTANCE__* LoadLibraryA([In] sbyte* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int strcat_s([In, Out] sbyte* p0, [In] uint p1, [In] sbyte* p2);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint GetSystemDirectoryA([In, Out] sbyte* p0, [In] uint p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* strchr([In] sbyte* p0, [In] int p1);

        /// <summary>
        /// These legacy resolver calls return pointers into storage owned by Winsock, which the
        /// caller does not free.
        /// </summary>
        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe hostent* gethostbyaddr([In] sbyte* p0, [In] int p1, [In] int p2);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe servent* getservbyport([In] int p0, [In] sbyte* p1);

        /// <summary>
        /// Converts a 16-bit value between host and network byte order; htons and htonl below cover
        /// the other cases.
        /// </summary>
        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern ushort ntohs([In] ushort p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* inet_ntoa([In] in_addr p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint htonl([In] uint p0);

        [DllImport("WS2_32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe servent* getservbyname([In] sbyte* p0, [In] sbyte* p1);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern ushort htons([In] ushort p0);

        /// <summary>
        /// Parses an unsigned number and reports in the second argument where parsing stopped.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint strtoul([In] sbyte* p0, [Out] sbyte** p1, [In] int p2);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int WSAGetLastError();

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int strncpy_s([In, Out] sbyte* p0, [In] uint p1, [In] sbyte* p2, [In] uint p3);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe hostent* gethostbyname([In] sbyte* p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint inet_addr([In] sbyte* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int strcpy_s([Out] sbyte* p0, [In] uint p1, [In] sbyte* p2);

        /// <summary>
        /// calloc zeroes the block. Blocks from calloc, malloc and _recalloc are released with
        /// free, not the delete import.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* calloc([In] uint p0, [In] uint p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void free([In] void* p0);

        [DllImport("WS2_32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void WSASetLastError([In] int p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* malloc([In] uint p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int fclose([In] _iobuf* p0);

        /// <summary>
        /// Detaches iterators from a container; each Tidy helper calls it before freeing the
        /// element block.
        /// </summary>
        [DllImport("MSVCP100.dll", EntryPoint="?_Orphan_all@_Container_base0@std@@QAEXXZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void OrphanAll([In, Out] std._Container_base0* p0);

        /// <summary>
        /// Copy-constructs a native exception object into caller storage.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??0exception@std@@QAE@ABV01@@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.exception* ExceptionConstruct([In, Out] std.exception* p0, [In] std.exception* p1);

        [DllImport("MSVCP100.dll", EntryPoint="?_Xlength_error@std@@YAXPBD@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void ThrowStdError([In] sbyte* p0);

        /// <summary>
        /// Resizes a block and zeroes any added bytes; AllocWideBuffer and AllocAnsiBuffer use it
        /// to grow heap buffers.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* _recalloc([In] void* p0, [In] uint p1, [In] uint p2);

        [DllImport("USER32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int MessageBoxW([In] HWND__* p0, [In] char* p1, [In] char* p2, [In] uint p3);

        /// <summary>
        /// Lifetime calls of the device library.
        /// </summary>
        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void TMUnInitialize();

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void TMInitialize();

        [DllImport("TmServiceNative.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int SetNativeMode([MarshalAs(UnmanagedType.U1)] [In] bool p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern sbyte TMHelperGetKeyAscii([In] byte p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe byte TMHelperGetKeyCodeForName([In] char* p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* TMHelperGetKeyName([In] byte p0);

        /// <summary>
        /// Reads a device's reports mode into the out argument; TMFilterSetReportsMode is the
        /// matching setter.
        /// </summary>
        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetReportsMode([In] uint p0, [Out] enFilterReportsMode* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterDeleteUsbDeviceCalibrationData([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMHidDeleteHidDeviceCalibrationData();

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidSetGameOEMName([In] uint p0, [In] char* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidGetGameOEMName([In] uint p0, [Out] char* p1, [In] uint p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidGetDeviceInfo([In] uint p0, [Out] char* p1, [In] uint p2, [Out] enTmDeviceType_t* p3);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint TMFilterGetPresentDevices([Out] uint* p0, [In] uint p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint TMFilterUsbGetPresentDevices([Out] uint* p0, [In] uint p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint TMHidGetPresentDevices([Out] uint* p0, [In] uint p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern enTmDeviceType_t TmFilterGetDeviceTypeBySerialNo([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint TMFilterGetFilterSerialNoForUsb([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterUsbSetLEDValue([In] uint p0, [In] byte p1, [In] byte p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterUsbGetLEDValue([In] uint p0, [Out] byte* p1, [Out] byte* p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterUsbSetDeadZoneValue([In] uint p0, [In] byte p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterUsbGetDeadZoneValue([In] uint p0, [Out] byte* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterUsbGetFirmwareVersion([In] uint p0, [Out] char* p1, [In] uint p2, [Out] char* p3, [In] uint p4);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetWarthogJoystickHandle([In] uint p0, [Out] uint* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetFeature([In] uint p0, [Out] uint* p1);

        /// <summary>
        /// Continues a search started by FindFirstFileW, using the handle it returned.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int FindNextFileW([In] void* p0, [Out] _WIN32_FIND_DATAW* p1);

        /// <summary>
        /// Shell path helpers work on wide, NUL-terminated paths; PathAppendW writes into its first
        /// buffer in place.
        /// </summary>
        [DllImport("SHLWAPI.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int PathAppendW([In, Out] char* p0, [In] char* p1);

        [DllImport("SHLWAPI.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int PathIsDirectoryW([In] char* p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidGetDeviceHidCapabilities([In] uint p0, [Out] _stHidInputData* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint TMHidGetDeviceByType([In] enTmDeviceType_t p0, [In] int p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetDeviceHidPhysicalCapabilities([In] uint p0, [Out] _stHidPhysicalInputData* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetDeviceHidCapabilities([In] uint p0, [Out] _stHidInputData* p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterUsbGetHidDeviceData([In] uint p0, [Out] char* p1, [In] uint p2, [Out] char* p3, [In] uint p4, [Out] char* p5, [In] uint p6, [Out] char* p7, [In] uint p8, [Out] bool* p9, [Out] bool* p10);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint TMFilterGetUsbSerialNoForFilter([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TmCommonSetLogging([In] int p0, [In] char* p1, [In] int p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterEnableDisableHidDevice([In] uint p0, [MarshalAs(UnmanagedType.U1)] [In] bool p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMHidClearInput([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMHidUnPlugAllDevices([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void TMHidRefreshDevices();

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterSetReportsMode([In] uint p0, [In] enFilterReportsMode p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterUsbAddFilter([In] uint p0, [In] int p1, [In] int p2, [In] uint p3);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterUsbUpdatePresentHidDevices();

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMHidUnPlugDevice([In] uint p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidPlugKeyboard([Out] uint* p0, [In] uint p1);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidPlugGame([Out] uint* p0, [In] uint p1, [MarshalAs(UnmanagedType.U1)] [In] bool p2, [Out] byte* p3, [In] uint p4);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidPlugMouse([Out] uint* p0, [In] int p1, [In] uint p2);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int SetCurrentDirectoryW([In] char* p0);

        [DllImport("SHLWAPI.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int PathRemoveFileSpecW([In, Out] char* p0);

        /// <summary>
        /// Named-pipe server calls. With an _OVERLAPPED argument, an operation can complete later
        /// and is finished with GetOverlappedResult or stopped with CancelIo.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int DisconnectNamedPipe([In] void* p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ConnectNamedPipe([In] void* p0, [In] _OVERLAPPED* p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WriteFile([In] void* p0, [In] void* p1, [In] uint p2, [Out] uint* p3, [In] _OVERLAPPED* p4);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int CancelIo([In] void* p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int GetOverlappedResult([In] void* p0, [In] _OVERLAPPED* p1, [Out] uint* p2, [In] int p3);

        [DllImport("TmServiceNative.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int OpenSharedObject([In, Out] sbyte* p0, [Out] void** p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* CreateNamedPipeW([In] char* p0, [In] uint p1, [In] uint p2, [In] uint p3, [In] uint p4, [In] uint p5, [In] uint p6, [In] _SECURITY_ATTRIBUTES* p7);

        /// <summary>
        /// Builds a security descriptor from SDDL text; the descriptor is allocated by the system
        /// and released with LocalFree.
        /// </summary>
        [DllImport("ADVAPI32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ConvertStringSecurityDescriptorToSecurityDescriptorW([In] char* p0, [In] uint p1, [Out] void** p2, [Out] uint* p3);

        /// <summary>
        /// Creates an event object; SetEvent and ResetEvent below change its state, and the wait
        /// functions block on it.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* CreateEventW([In] _SECURITY_ATTRIBUTES* p0, [In] int p1, [In] int p2, [In] char* p3);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint wcscspn([In] char* p0, [In] char* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint wcsspn([In] char* p0, [In] char* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _wcsicmp([In] char* p0, [In] char* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcsstr([In] char* p0, [In] char* p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ReadFile([In] void* p0, [Out] void* p1, [In] uint p2, [Out] uint* p3, [In] _OVERLAPPED* p4);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint WaitForSingleObject([In] void* p0, [In] uint p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int SetEvent([In] void* p0);

        /// <summary>
        /// Native interlocked operations on an int in native memory, separate from the managed
        /// Interlocked calls on DomainCount.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int InterlockedDecrement([In, Out] int* p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int InterlockedIncrement([In, Out] int* p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* FindFirstFileW([In] char* p0, [Out] _WIN32_FIND_DATAW* p1);

        /// <summary>
        /// Returns the length without the terminator; ConvertAnsiToWide adds 1 for it.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int lstrlenA([In] sbyte* p0);

        /// <summary>
        /// These C runtime entry points handle C++ exception objects: registering, sizing,
        /// detecting a rethrow and filtering.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __CxxUnregisterExceptionObject([In] void* p0, [In] int p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int __CxxQueryExceptionSize();

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxDetectRethrow([In] void* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxRegisterExceptionObject([In] void* p0, [In] void* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxExceptionFilter([In] void* p0, [In] void* p1, [In] int p2, [In] void* p3);

        /// <summary>
        /// Reads the instance handle from +4 of the module structure; the int argument is not used.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        // The instance handle follows the structure's size at +0
        internal static unsafe HINSTANCE__* GetModuleInstance([In] ATL.CAtlBaseModule* p0, [In] int p1) => *(HINSTANCE__**)((byte*)p0 + 4);

        /// <summary>
        /// Resource lookup: FindResourceW or FindResourceExW gives a handle, LoadResource and
        /// LockResource give the data, and SizeofResource gives its byte size.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe HRSRC__* FindResourceExW([In] HINSTANCE__* p0, [In] char* p1, [In] char* p2, [In] ushort p3);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe HRSRC__* FindResourceW([In] HINSTANCE__* p0, [In] char* p1, [In] char* p2);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint SizeofResource([In] HINSTANCE__* p0, [In] HRSRC__* p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* LockResource([In] void* p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* LoadResource([In] HINSTANCE__* p0, [In] HRSRC__* p1);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void DeleteCriticalSection([In, Out] _RTL_CRITICAL_SECTION* p0);

        /// <summary>
        /// Wide length capped at the second argument, so an unterminated buffer is never read past
        /// that limit.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint wcsnlen([In] char* p0, [In] uint p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcscpy_s([Out] char* p0, [In] uint p1, [In] char* p2);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int memmove_s([In] void* p0, [In] uint p1, [In] void* p2, [In] uint p3);

        [DllImport("MSVCR100.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void _CxxThrowException([In] void* p0, [In] _s__ThrowInfo* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wcscat_s([In, Out] char* p0, [In] uint p1, [In] char* p2);

        /// <summary>
        /// Returns the character count without the terminator; ConvertWideToAnsi adds 1 for it.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int lstrlenW([In] char* p0);

        /// <summary>
        /// With a null output and size 0, it returns the bytes needed, which ConvertWideToAnsi uses
        /// on its retry.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WideCharToMultiByte([In] uint p0, [In] uint p1, [In] char* p2, [In] int p3, [Out] sbyte* p4, [In] int p5, [In] sbyte* p6, [Out] int* p7);

        /// <summary>
        /// With a null output and size 0, it returns the characters needed, which ConvertAnsiToWide
        /// uses on its retry.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int MultiByteToWideChar([In] uint p0, [In] uint p1, [In] sbyte* p2, [In] int p3, [Out] char* p4, [In] int p5);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int memcpy_s([In] void* p0, [In] uint p1, [In] void* p2, [In] uint p3);

        /// <summary>
        /// Counts in wide characters, not bytes; CopyWideChars maps its errno results.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int wmemcpy_s([In] char* p0, [In] uint p1, [In] char* p2, [In] uint p3);

        /// <summary>
        /// Destroys a native exception object in place without freeing its storage.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??1exception@std@@UAE@XZ", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void ExceptionDestroy([In, Out] std.exception* p0);

        [DllImport("MSVCR100.dll", EntryPoint="??0exception@std@@QAE@ABQBD@Z", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.exception* ExceptionConstruct([In, Out] std.exception* p0, [Out] sbyte** p1);

        /// <summary>
        /// Interpreter imports; each ThisCall import takes the sVar or sInterpreter instance as its
        /// first argument.
        /// </summary>
        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool VarIsSet([In, Out] sVar* p0);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int VarGetInt([In, Out] sVar* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int mbstowcs_s([Out] uint* p0, [Out] char* p1, [In] uint p2, [In] sbyte* p3, [In] uint p4);

        /// <summary>
        /// Bounded formatting with a va_list pointer; FormatMessageBuffer passes 1024 as the
        /// capacity.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int vsprintf_s([In, Out] sbyte* p0, [In] uint p1, [In] sbyte* p2, [In] sbyte* p3);

        [DllImport("TmServiceNative.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void NativeTrace([In] sbyte* p0);

        [DllImport("SHLWAPI.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int PathFileExistsW([In] char* p0);

        [DllImport("SHLWAPI.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int PathIsRelativeW([In] char* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _wtoi([In] char* p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMHelperWaitPendingInstallEvents([In] uint p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint fread([In] void* p0, [In] uint p1, [In] uint p2, [In] _iobuf* p3);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ftell([In] _iobuf* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int fseek([In] _iobuf* p0, [In] int p1, [In] int p2);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _wfopen_s([Out] _iobuf** p0, [In] char* p1, [In] char* p2);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int ResetEvent([In] void* p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterInitSelectedUsbDevice([In] uint p0);

        /// <summary>
        /// Blocks the calling thread; SleepMilliseconds calls it only for positive values.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void Sleep([In] uint p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* strstr([In] sbyte* p0, [In] sbyte* p1);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool InterpreterRun([In, Out] sInterpreter* p0, [In] sVar* p1);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sVar* InterpreterDefine([In, Out] sInterpreter* p0, [In] sbyte* p1, [In] void* p2, [In] sInterpreter.TMap p3, [In] sVar* p4);

        [DllImport("USER32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int GetCursorPos([Out] tagPOINT* p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterSetTimer([In] int p0, [In] void* p1, [In] int p2, [In] int p3);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern byte TMHelperGetHatForDegree([In] short p0);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidSendCommand([In] uint p0, [In] enHidUserCommands p1, [In] void* p2, [In] uint p3);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterSetLEDValue([In] uint p0, [In] byte p1, [In] byte p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMFilterGetLEDValue([In] uint p0, [Out] byte* p1, [Out] byte* p2);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int TMHidGetCurrentInput([In] uint p0, [Out] _stHidInputData* p1, [MarshalAs(UnmanagedType.U1)] [In] bool p2, [MarshalAs(UnmanagedType.U1)] [In] bool p3, [MarshalAs(UnmanagedType.U1)] [In] bool p4);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* InterpreterFormatError([In] sInterpreter* p0, [In] sInterpreter.ErrMsg p1, [Out] sbyte* p2, [In] int p3);

        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe byte TMFilterIsTimerValid([In] int p0, [Out] _unHidInputData* p1);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void InterpreterStop([In, Out] sInterpreter* p0);

        /// <summary>
        /// RemoveTimer forwards its type value here unchanged.
        /// </summary>
        [DllImport("TmDriver.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int TMFilterRemoveTimer([In] int p0);

        [DllImport("TmServiceNative.dll", CallingConvention=CallingConvention.ThisCall, SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sInterpreter* InterpreterConstruct([In] sInterpreter* p0, [In] int p1, [In] int p2);

        /// <summary>
        /// Formats a system or caller message into a wide buffer.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint FormatMessageW([In] uint p0, [In] void* p1, [In] uint p2, [In] uint p3, [Out] char* p4, [In] uint p5, [In] sbyte** p6);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int vswprintf_s([In, Out] char* p0, [In] uint p1, [In] char* p2, [In] sbyte* p3);

        /// <summary>
        /// Counts the characters a wide format would produce, without the terminator, so a buffer
        /// can be sized before vswprintf_s fills it.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _vscwprintf([In] char* p0, [In] sbyte* p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe char* wcsrchr([In] char* p0, [MarshalAs(UnmanagedType.U2)] [In] char p1);

        /// <summary>
        /// Array allocation entry point of the native runtime.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="??_U@YAPAXI@Z", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* AllocateArray([In] uint p0);

        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe HINSTANCE__* LoadLibraryW([In] char* p0);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint strnlen([In] sbyte* p0, [In] uint p1);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _itoa_s([In] int p0, [Out] sbyte* p1, [In] uint p2, [In] int p3);

        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _strupr_s([In, Out] sbyte* p0, [In] uint p1);

        /// <summary>
        /// Releases memory the system allocated for the caller, such as a descriptor from
        /// ConvertStringSecurityDescriptorToSecurityDescriptorW.
        /// </summary>
        [DllImport("KERNEL32.dll", SetLastError=true)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* LocalFree([In] void* p0);

        /// <summary>
        /// Uses the managed thread id as the per-thread identifier; it differs between live threads
        /// but is not a native fiber address.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal static unsafe void* _getFiberPtrId() => (void*)Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Ends the process through the C runtime with the given message code.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _amsg_exit([In] int p0);

        [SuppressUnmanagedCodeSecurity]
        // Managed code has no stack cookie to set up
        internal static void __security_init_cookie() { }

        /// <summary>
        /// Runs the C runtime's exit processing without ending the process; UninitializeAppDomain
        /// calls it only when InitializedNativeFromCCTOR is set.
        /// </summary>
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _cexit();
        
        [DllImport("MSVCR100.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __FrameUnwindFilter([Out] _EXCEPTION_POINTERS* p0);

        /// <summary>
        /// Ends the process through the C++ runtime's terminate handler.
        /// </summary>
        [DllImport("MSVCR100.dll", EntryPoint="?terminate@@YAXXZ", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void terminate();
}
