/*
 * P/Invoke declarations for registry functions exported by coredll.dll. A caller opens or creates
 * a key to receive a handle through a ref IntPtr. It then reads, writes, enumerates or deletes
 * values and subkeys through that handle, and ends with RegCloseKey. Each function returns a Win32
 * error code, where 0 means success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.WindowsMobile.SharedSource.Utilities
{
    /// <summary>
    /// A Wrapper around unmanaged code method.
    /// </summary>
#pragma warning disable IDE1006 // Naming Styles
    public sealed class SafeNativeMethods
    {
        /// <summary>
        /// On success phkResult receives a key handle that stays open until it is passed to
        /// RegCloseKey.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegOpenKeyEx(IntPtr hKey,
                                       string lpSubKey,
                                       int ulOptions,
                                       int samDesired,
                                       ref IntPtr phkResult);

        [DllImport("coredll.dll")]
        public extern static int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Deletes the subkey named by lpSubKey, relative to the open key hKey.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegDeleteKey(IntPtr hKey,
                                       string lpSubKey);

        // new registry keys can be created if the key does not exist
        [DllImport("coredll.dll")]
        public extern static int RegCreateKeyEx(IntPtr hKey,
                                         string lpSubKey,
                                         int reserved,
                                         string lpClass,
                                         int dwOptions,
                                         int samDesired,
                                         IntPtr lpSecurityAttributes,
                                         ref IntPtr phkResult,
                                         ref IntPtr lpdwDisposition);

        /// <summary>
        /// dbData is the byte count of lpData: 4 for a REG_DWORD, and 6 for the UTF-16 string "ab"
        /// with its terminating null.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegSetValueEx(IntPtr hKey,
                                        string lpValueName,
                                        int reserved,
                                        int dwType,
                                        byte[] lpData,
                                        int dbData);

        /// <summary>
        /// lpcbData goes in as the buffer size and comes back as the number of bytes stored;
        /// passing a null lpData returns only the needed size in it.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegQueryValueEx(IntPtr hKey,
                                          string lpValueName,
                                          int reserved,
                                          ref int dwType,
                                          byte[] lpData,
                                          ref int lpcbData);

        /// <summary>
        /// Enumerate by calling with dwIndex 0, 1, 2 and so on until the result is
        /// ERROR_NO_MORE_ITEMS (259). Reset lpcName to the StringBuilder capacity before each call,
        /// because the call overwrites it with the name length.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegEnumKeyEx(IntPtr hKey,
                                       int dwIndex,
                                       StringBuilder lpName,
                                       ref int lpcName,
                                       IntPtr lpReserved,
                                       IntPtr lpClass,
                                       IntPtr lpcbClass,
                                       IntPtr lpftLastWriteTime);

        /// <summary>
        /// Uses the same index loop as RegEnumKeyEx; lpcchValueName counts characters while
        /// lpcbData counts bytes, and both must be reset before each call.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static int RegEnumValue(IntPtr hKey,
                                       int dwIndex,
                                       StringBuilder lpValueName,
                                       ref int lpcchValueName,
                                       IntPtr lpReserved,
                                       ref int lpType,
                                       byte[] lpData,
                                       ref int lpcbData);

        [DllImport("coredll.dll")]
        public extern static int RegDeleteValue(IntPtr hKey,
                                         string lpValueName);
    }
#pragma warning restore IDE1006 // Naming Styles
}
