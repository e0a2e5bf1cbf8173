// Stand-in for Microsoft's shared-source Windows Mobile registry wrapper
// (Microsoft.WindowsMobile.SharedSource.Utilities.Registry), which calls coredll.dll on the device.
// This replacement works over Microsoft.Win32.Registry (Mono keeps it in files under $HOME) and
// holds only the members that the program calls. A key handle is a GCHandle to a RegistryKey.
using System;
using System.Runtime.InteropServices;
using Win32Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace Microsoft.WindowsMobile.SharedSource.Utilities
{
    public sealed class Registry
    {
        public enum ValueType
        {
            REG_STRING = 1,
            REG_BINARY = 3,
            REG_DWORD = 4,
        }

        public enum HKey
        {
            CurrentUser,
        }

        /// <summary>
        /// "REG_DWORD" gives 4; a name that is not a ValueType throws ArgumentException.
        /// </summary>
        public static int RegValueTypeToInt32(string name)
        {
            return (int)Enum.Parse(typeof(ValueType), name);
        }

        public static IntPtr GetRootKey(HKey root)
        {
            return ToHandle(Win32Registry.CurrentUser);
        }

        /// <summary>
        /// Returns IntPtr.Zero when the key does not exist.
        /// </summary>
        public static IntPtr OpenKey(IntPtr hKey, string subKey)
        {
            return ToHandle(FromHandle(hKey).OpenSubKey(subKey, true));
        }

        public static IntPtr CreateKey(IntPtr hKey, string subKey)
        {
            return ToHandle(FromHandle(hKey).CreateSubKey(subKey));
        }

        /// <summary>
        /// Returns null when the value does not exist.
        /// </summary>
        public static object GetValue(IntPtr hKey, string name)
        {
            return FromHandle(hKey).GetValue(name);
        }

        public static void SetValue(IntPtr hKey, string name, object value)
        {
            FromHandle(hKey).SetValue(name, value);
        }

        public static void CloseKey(IntPtr hKey)
        {
            GCHandle handle = GCHandle.FromIntPtr(hKey);
            ((RegistryKey)handle.Target).Close();
            handle.Free();
        }

        static IntPtr ToHandle(RegistryKey key)
        {
            if (key == null)
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(key));
        }

        static RegistryKey FromHandle(IntPtr hKey)
        {
            return (RegistryKey)GCHandle.FromIntPtr(hKey).Target;
        }
    }
}
