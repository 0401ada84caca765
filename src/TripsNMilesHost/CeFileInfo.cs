/*
 * Copies a native find-data record from an unmanaged pointer once, in the constructor. The name,
 * size, timestamps and attributes are then exposed as managed values, converted on each property
 * read.
 */
using System;
using System.Runtime.InteropServices;

namespace TripsNMilesHost
{
    public class CeFileInfo
    {
        private Win32.RAPI.CE_FIND_DATA m_fileInfo = new Win32.RAPI.CE_FIND_DATA();

        public CeFileInfo(IntPtr pFindData)
        {
            m_fileInfo = (Win32.RAPI.CE_FIND_DATA)Marshal.PtrToStructure(pFindData, m_fileInfo.GetType());
        }

        public string Name
        {
            get { return m_fileInfo.cFileName; }
        }

        public long Size
        {
            // Joins the high and low 32-bit size halves; for example, high 1 and low 5 give
            // 4,294,967,296 + 5 = 4,294,967,301 bytes.
            get { return (((long)m_fileInfo.nFileSizeHigh << 32) + m_fileInfo.nFileSizeLow); }
        }

        public DateTime CreationTime
        {
            get { return DateTime.FromFileTime(m_fileInfo.ftCreationTime); }
        }

        public DateTime LastAccessTime
        {
            get { return DateTime.FromFileTime(m_fileInfo.ftLastAccessTime); }
        }

        public DateTime LastWriteTime
        {
            get { return DateTime.FromFileTime(m_fileInfo.ftLastWriteTime); }
        }

        public System.IO.FileAttributes Attributes
        {
            get { return (System.IO.FileAttributes)m_fileInfo.dwFileAttributes; }
        }
    }
}
