/*
 * Native signatures for the service control handler and for registering and releasing device
 * notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace lorraNo
{
    /// <summary>
    /// Windows API calls CUSBInterface uses to register the service for device notifications.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// The native side keeps only a function pointer, so the delegate passed to
        /// RegisterServiceCtrlHandlerEx must stay referenced for as long as the registration lasts.
        /// </summary>
        public delegate int ServiceControlHandlerEx(int control, int eventType, IntPtr eventData, IntPtr context);

        /// <summary>
        /// Sequential layout follows the native field order. dbcc_name is only the first character
        /// of a name that can run past the struct, which is why dbcc_size is carried.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry point. SetLastError makes failures
        /// readable through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr RegisterServiceCtrlHandlerEx(string lpServiceName, ServiceControlHandlerEx cbex, IntPtr context);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
