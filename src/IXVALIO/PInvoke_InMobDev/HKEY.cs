using System;

namespace IXVALIO.PInvoke_InMobDev
{
    /// <summary>
    /// The predefined Win32 root key handles, 0x80000000 to 0x80000003, as RestoreReg.RetriveKey
    /// returns them.
    /// </summary>
    internal class HKEY
    {
        public static IntPtr CLASSES_ROOT	= new IntPtr(unchecked((int)0x80000000));
        public static IntPtr CURRENT_USER	= new IntPtr(unchecked((int)0x80000001));
        public static IntPtr LOCAL_MACHINE	= new IntPtr(unchecked((int)0x80000002));
        public static IntPtr USERS			= new IntPtr(unchecked((int)0x80000003));
    }
}
