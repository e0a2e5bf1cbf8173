/*
 * P/Invoke declarations for the native InMobDev.dll, plus Win32-style constants and structs used
 * with it. InMobDev_Connect returns a pointer that the device calls take as their first argument,
 * and InMobDev_Disconnect releases it. A listing starts with InMobDev_FindFirstFile, which returns
 * a search handle and fills a CE_FIND_DATA. InMobDev_FindNextFile refills the same struct through
 * that handle, and InMobDev_FindClose ends the search.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVALIO.PInvoke_InMobDev
{
    /// <summary>
    /// Summary description for InMobDevNative.
    /// </summary>
    internal class InMobDevNative
    {
        int	S_OK;

        #region File Attributes

        /// <summary>
        /// Bits to test against CE_FIND_DATA.dwFileAttributes: for example, an entry with
        /// attributes 0x10 has FILE_ATTRIBUTE_DIRECTORY set, so (dwFileAttributes &amp;
        /// FILE_ATTRIBUTE_DIRECTORY) != 0 marks a folder.
        /// </summary>
        public static short FILE_ATTRIBUTE_NORMAL	= 0x00000080;
        public static short FILE_ATTRIBUTE_DIRECTORY	= 0x00000010;
        public static short FILE_ATTRIBUTE_TEMPORARY	= 0x00000100;
        #endregion

        #region Read/Write Masks

        /// <summary>
        /// Typed uint because 0x80000000 exceeds int.MaxValue; ORing both masks gives 0xC0000000
        /// for read and write access.
        /// </summary>
        public static uint GENERIC_READ                = 0x80000000;
        public static uint GENERIC_WRITE               = 0x40000000;

        #endregion

        #region CreateFile constants

        public static short CREATE_NEW = 1;
        public static short CREATE_ALWAYS = 2;
        public static short OPEN_EXISTING = 3;

        #endregion

        #region ShareMode	
		 
        /// <summary>
        /// Share bits combine with OR, so FILE_SHARE_READ | FILE_SHARE_WRITE gives 3.
        /// </summary>
        public static int FILE_SHARE_READ			= 0x00000001;
        public static int FILE_SHARE_WRITE			= 0x00000002;

        // Microsoft Windows CE .NET	1.0	FILE_SHARE_DELETE Not supported.
        public static int FILE_SHARE_DELETE			= 0x00000004;	

        #endregion

        /// <summary>
        /// The handle value -1, for comparing against returned handles such as the search handle
        /// from InMobDev_FindFirstFile.
        /// </summary>
        public static IntPtr INVALID_HANDLE_VALUE		= new IntPtr(-1);

        #region Structures

        /// <summary>
        /// Offsets follow the native layout: three 8-byte FILETIMEs starting at 4 end at 28, and
        /// Name at 40 holds 260 UTF-16 characters. The struct's own CharSet keeps Name Unicode even
        /// in imports declared without one. The layout is sequential, as every field falls on its
        /// offset in order; Mono passes an explicit layout that holds a string unconverted.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
        public struct CE_FIND_DATA
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            /// <summary>
            /// The file size is split into two 32-bit halves: size = nFileSizeHigh * 4294967296 +
            /// nFileSizeLow, so high 1 and low 5 mean 4294967301 bytes.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwOID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
            public string Name;
        }
        #endregion


        public struct SECURITY_ATTRIBUTES
        {
            public long nLength;
            public long lpSecurityDescriptor;
            public long bInheritHandle;
        }

        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessID;
            public int dwThreadID;
        }

        public struct RAPIINIT
        {
            public int cbsize;
            public IntPtr heRapiInit;
            public uint hrRapiInit;
        }

        #region DLL IMPORT
		[DllImport("InMobDev.dll")]
		public static extern IntPtr InMobDev_Connect();


        [DllImport("InMobDev.dll")]
        public static extern void InMobDev_Disconnect(IntPtr ppInMobDev);

        /// <summary>
        /// The marshaler turns the returned UTF-16 pointer into a string and frees the native
        /// buffer with CoTaskMemFree, so the native side must allocate it that way.
        /// </summary>
        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern String InMobDev_GetDeviceName(IntPtr ppInMobDev);

        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern IntPtr InMobDev_FindFirstFile(IntPtr ppInMobDev, string lpFileName, ref CE_FIND_DATA fd);
            
        /// <summary>
        /// A bool return is marshaled as a 4-byte Win32 BOOL, where any nonzero value is true.
        /// </summary>
        [DllImport("InMobDev.dll")]
        public static extern bool InMobDev_FindNextFile(IntPtr ppInMobDev, IntPtr handle, ref CE_FIND_DATA fd);

        [DllImport("InMobDev.dll")]
        public static extern bool InMobDev_FindClose(IntPtr ppInMobDev, IntPtr handle);

        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern String InMobDev_FileSizeToString(uint nFileSizeHigh, uint nFileSizeLow);

        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern String InMobDev_FileDateTimeToString(FILETIME fileTime);

        /// <summary>
        /// Unlike the listing calls, the copy calls take no connection pointer.
        /// </summary>
        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern bool InMobDev_CopyFileFromDevice(string lpDeviceFile, string lpDestination);

        [DllImport("InMobDev.dll", CharSet=CharSet.Unicode)]
        public static extern bool InMobDev_CopyFileToDevice(string lpComputerFile, string lpDestination);

        #endregion
    }
}
