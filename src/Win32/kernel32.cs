/*
 * Exposes the kernel32 wait call so managed code can block on a native handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32
{
    public  class Kernel32 
    {
        [DllImport("kernel32.dll")]
        public extern static 
             int WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

    }
}
