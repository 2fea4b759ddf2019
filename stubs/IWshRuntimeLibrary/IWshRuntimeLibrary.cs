// Stand-in for the interop assembly of the Windows Script Host Object Model (wshom.ocx): only the
// members that the wizard calls to read a .lnk file (WindowFlyNowAddAssociation: WshShell.CreateShortcut,
// IWshShortcut.TargetPath, WorkingDirectory, Arguments). They are declared as the component's COM
// dispatch interfaces, so the calls reach the real Script Host wherever it is installed (Windows).
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object (default interface IWshShell3 of the WScript.Shell class).
    /// </summary>
    [ComImport]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WshShell
    {
        /// <summary>
        /// Opens (or makes, when it doesn't exist) the shortcut at pathLink; nothing is written
        /// until the shortcut is saved.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([MarshalAs(UnmanagedType.BStr)] string pathLink);
    }

    /// <summary>
    /// A shell link (.lnk).
    /// </summary>
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(1000)]
        string Arguments
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1005)]
        string TargetPath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1007)]
        string WorkingDirectory
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
