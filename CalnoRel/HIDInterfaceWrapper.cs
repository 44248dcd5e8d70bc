/*
 * Declares P/Invoke bindings to a native HID library and exposes its exported functions as static
 * methods, with no managed state shared between calls. Most bindings use decorated C++ export
 * names with StdCall. Two plain names, fnHIDInterface and GetDLLVersion, return int instead of a
 * one-byte bool. Callers supply StringBuilder buffers for text results, and byte arrays with
 * by-reference size values for macro data.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CalnoRel
{
    /// <summary>
    /// Static entry points into HIDInterface.dll. The DLL must be found at run time, or the first
    /// call throws DllNotFoundException. Each EntryPoint must match the exported name exactly. The
    /// entry points return a one-byte C++ bool, so only the low byte of the result is read.
    /// </summary>
    public class HIDInterfaceWrapper
    {
        /// <summary>
        /// The marshaller passes a buffer sized to the StringBuilder's capacity, so the caller must
        /// allocate enough capacity for the text the native side writes.
        /// </summary>
        [DllImport("HIDInterface.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?GetHIDDevice@CHIDInterface@@QAE_NPAD@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetHIDDevice(StringBuilder cDeviceID);

        [DllImport("HIDInterface.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?GetBootVersion@CHIDInterface@@QAE_NPAD@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBootVersion(StringBuilder cVersion);

        /// <summary>
        /// No CallingConvention is set here, so the platform default applies, and the int result is
        /// returned unchanged.
        /// </summary>
        [DllImport("HIDInterface.dll", EntryPoint = "fnHIDInterface")]
        public static extern int fnHIDInterface();

        /// <summary>
        /// The result is an int rather than a one-byte bool, so no return marshaling attribute is
        /// needed.
        /// </summary>
        [DllImport("HIDInterface.dll", EntryPoint = "GetDLLVersion", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetDLLVersion(StringBuilder cVersion);

        /// <summary>
        /// The address, size and output count are passed by reference so native code can update
        /// them. cMacro is marked [Out], so the caller must allocate it with room for the returned
        /// bytes.
        /// </summary>
        [DllImport("HIDInterface.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "?GetMacro@CHIDInterface@@QAE_NPAK0PAE0@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetMacro(ref uint dwaddress, ref uint iSize, [Out] Byte[] cMacro, ref uint dwOutSize);

        /// <summary>
        /// Unlike GetMacro, the size here is a signed Int32 and no address argument is passed.
        /// </summary>
        [DllImport("HIDInterface.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "?SetMacro@CHIDInterface@@QAE_NPAKPAE0@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetMacro(ref Int32 iSize, [Out] Byte[] cMacro, ref UInt32 dwOutSize);

        [DllImport("HIDInterface.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?GetLock@CHIDInterface@@QAE_NXZ")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLock();

        /// <summary>
        /// The key is passed by value as a 32-bit unsigned integer.
        /// </summary>
        [DllImport("HIDInterface.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?UnLock@CHIDInterface@@QAE_NK@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UnLock(UInt32 ulLockKey);

        [DllImport("HIDInterface.dll", EntryPoint = "?SetStatus@CHIDInterface@@QAE_N_N@Z", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStatus(bool bStatus);

        [DllImport("HIDInterface.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?GetHardWareID@CHIDInterface@@QAE_NPAD@Z")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetHardWareID(StringBuilder cHardwareID);
    }
}
