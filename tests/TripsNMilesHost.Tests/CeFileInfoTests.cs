/*
 * Checks that CeFileInfo reads a CE_FIND_DATA from unmanaged memory and joins the two size halves
 * into one long.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace TripsNMilesHost.Tests
{
    public class CeFileInfoTests
    {
        [Fact]
        public void SizeJoinsTheHighAndLowHalves()
        {
            var findData = new Win32.RAPI.CE_FIND_DATA();
            findData.nFileSizeHigh = 1;
            findData.nFileSizeLow = 16;
            IntPtr ptrFindData = Marshal.AllocHGlobal(Marshal.SizeOf(findData));
            try
            {
                Marshal.StructureToPtr(findData, ptrFindData, false);
                CeFileInfo info = new CeFileInfo(ptrFindData);
                // A high half of 1 and a low half of 16 give 1 × 2^32 + 16 = 4294967312.
                Assert.Equal(4294967312, info.Size);
            }
            finally
            {
                // Frees the memory even when the assert throws.
                Marshal.FreeHGlobal(ptrFindData);
            }
        }
    }
}
