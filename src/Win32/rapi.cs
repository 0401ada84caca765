/*
 * P/Invoke signatures and native struct layouts for rapi.dll, the remote API for a connected
 * Windows CE device. CeRapiInitEx opens a session and CeRapiUninit closes it. File listing and the
 * create, read and close handle sequence run inside that session.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32
{
    public  class RAPI 
    {
        /// <summary>
        /// Pack = 4 keeps each FILETIME long at 4-byte alignment, as in the native struct. So the
        /// 260-char UTF-16 name starts at offset 40, and array entries are 560 bytes apart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct CE_FIND_DATA
        {
            public uint dwFileAttributes;
            public long ftCreationTime;
            public long ftLastAccessTime;
            public long ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwOID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RAPIINIT
        {
            public int cbsize;
            public IntPtr heRapiInit;
            public int hrRapiInit;
        }

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeRapiInitEx(IntPtr pRapiInit);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeRapiUninit();

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeFindAllFiles(string szPath, uint dwFlags, out uint lpdwFoundCount, out IntPtr ppFindDataArray);

        /// <summary>
        /// Frees the array that CeFindAllFiles returns.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeRapiFreeBuffer(IntPtr Buffer);

        /// <summary>
        /// dwDesiredAccess is uint because GENERIC_READ, 0x80000000, is outside int's range.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             IntPtr CeCreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public extern static 
             int CeCloseHandle(IntPtr hObject);

    }
}
