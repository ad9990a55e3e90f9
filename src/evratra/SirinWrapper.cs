/*
 * Declares P/Invoke entry points into the native sirin-launcher.dll for account, server address,
 * nation, world entry and second-factor operations, all using the cdecl calling convention. None
 * of them returns a value. The only path back into managed code declared here is the
 * CallbackEventHandler delegate, which Sirin_SetHandler registers. Its callbacks deliver two
 * request bytes, a return code and a raw data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace RFLauncher
{
    class SirinWrapper
    {
        // sirin-launcher.dll
        public delegate void CallbackEventHandler(byte requestId, byte requestSubId, byte returnCode, IntPtr dataPointer);

        /// <summary>
        /// Functions with the A suffix take strings marshalled as null-terminated ANSI (LPStr), so
        /// characters outside the system code page are not passed through unchanged.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_RegisterA([MarshalAs(UnmanagedType.LPStr)] string pszNewLogin, [MarshalAs(UnmanagedType.LPStr)] string pszNewPassword);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_ChangePasswordA([MarshalAs(UnmanagedType.LPStr)] string pszOldPassword, [MarshalAs(UnmanagedType.LPStr)] string pszNewPassword);

        /// <summary>
        /// Native code keeps only a function pointer to the delegate, and the marshaller does not
        /// keep it alive, so callers must hold a reference for as long as callbacks may arrive or
        /// the garbage collector can collect it.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetHandler(CallbackEventHandler pCallbackHandler);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_LoginA([MarshalAs(UnmanagedType.LPStr)] string pszLogin, [MarshalAs(UnmanagedType.LPStr)] string pszPassword);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_Logout();

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetNation(byte byNation);

        /// <summary>
        /// Takes the login address as a 32-bit number, as an alternative to Sirin_SetLoginAddrA and
        /// Sirin_SetLoginAddrW, which take it as text.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetLoginIP(UInt32 dwIP);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetLoginAddrA([MarshalAs(UnmanagedType.LPStr)] string pszAddr);

        /// <summary>
        /// LPTStr marshals as a UTF-16 string on Windows NT-based systems, matching the W suffix.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetLoginAddrW([MarshalAs(UnmanagedType.LPTStr)] string pwszAddr);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetLoginPort(UInt16 wPort);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetZoneIP(UInt32 dwIP);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetZoneAddrA([MarshalAs(UnmanagedType.LPStr)] string pszAddr);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetZoneAddrW([MarshalAs(UnmanagedType.LPTStr)] string pwszAddr);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SetZonePort(UInt16 wPort);

        /// <summary>
        /// Both flags default to false when omitted; a C# bool in P/Invoke marshals by default as a
        /// 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_EnterWorld(bool bPush = false, bool bWithMyGMPermissions = false);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SecondFactorManage(bool bEnable);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SecondFactorConfirm(UInt32 dwCode, bool bTrustThisPC, bool bCancel = false);

        /// <summary>
        /// Same export as the numeric overload, but the code is passed as a string; with no
        /// MarshalAs and no CharSet, default ANSI string marshalling applies.
        /// </summary>
        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_SecondFactorConfirm(String dwCode, bool bTrustThisPC, bool bCancel = false);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_UntrustPC(byte byType);

        [DllImport("sirin-launcher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Sirin_ResetPasswordA([MarshalAs(UnmanagedType.LPStr)] string pszLogin, [MarshalAs(UnmanagedType.LPStr)] string pszNewPassword);   
    }
}
