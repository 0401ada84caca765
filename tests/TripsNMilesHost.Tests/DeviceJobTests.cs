/*
 * Exercises CeFileSystem's session calls, folder listing and copy to local disk, including the
 * result code each kind of failure yields. xUnit builds a fresh instance for each test, so the
 * constructor resets the device folder every time.
 */
using System;
using System.IO;
using System.Linq;
using TripsNMilesHost.RAPI;
using Xunit;

namespace TripsNMilesHost.Tests
{
    /// <summary>
    /// The device jobs, run against the stand-ins in stubs/ with ./device as the device's storage.
    /// </summary>
    public class DeviceJobTests
    {
        const string DeviceFolder = "device";
        byte[] m_bigFile = new byte[10000];

        /// <summary>
        /// Rebuilds the tree from scratch, so a test that deleted or replaced the folder leaves
        /// nothing behind: a.txt holds 1 byte, big.bin holds 10000 bytes, and sub is empty.
        /// </summary>
        public DeviceJobTests()
        {
            if (Directory.Exists(DeviceFolder))
                Directory.Delete(DeviceFolder, true);
            Directory.CreateDirectory(Path.Combine(DeviceFolder, "sub"));
            File.WriteAllText(Path.Combine(DeviceFolder, "a.txt"), "a");
            // Seed 1 gives the same bytes on every run.
            new Random(1).NextBytes(m_bigFile);
            File.WriteAllBytes(Path.Combine(DeviceFolder, "big.bin"), m_bigFile);
        }

        [Fact]
        public void ConnectOpensASessionThatDisconnectAndDisposeEnd()
        {
            Assert.True(CeFileSystem.Connect());
            CeFileSystem.Disconnect();
            // After Disconnect, the listing is empty rather than an error.
            Assert.Empty(CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.None));

            Assert.True(CeFileSystem.Connect());
            // Disposing an instance also ends the session that the static Connect opened.
            new CeFileSystem().Dispose();
            Assert.Empty(CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.None));
        }

        [Fact]
        public void NoDeviceFolderFailsToConnect()
        {
            Directory.Delete(DeviceFolder, true);
            Assert.False(CeFileSystem.Connect());

            CeResult oRtn = CeFileSystem.CopyFromDevice(@"\a.txt", "copy.txt");
            Assert.False(oRtn.Connected);
            Assert.Equal(RAPIResultCode.Connect_Error, oRtn.ResultCode);

            // A plain file named device must also fail to connect. It is deleted before the
            // assert, so a failing assert leaves no file to break the next constructor's
            // CreateDirectory.
            File.WriteAllText(DeviceFolder, "");
            bool bConnected = CeFileSystem.Connect();
            File.Delete(DeviceFolder);
            Assert.False(bConnected);
        }

        [Fact]
        public void FindAllFilesListsADeviceFolder()
        {
            Assert.True(CeFileSystem.Connect());
            var files = CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.None).OrderBy(f => f.Name).ToList();
            Assert.Equal(new[] { "a.txt", "big.bin", "sub" }, files.Select(f => f.Name));
            // Take(2) leaves out sub, whose size the test does not check.
            Assert.Equal(new long[] { 1, 10000 }, files.Take(2).Select(f => f.Size));
            Assert.Equal(new[] { false, false, true }, files.Select(f => f.Attributes.HasFlag(FileAttributes.Directory)));

            Assert.Equal("sub", Assert.Single(CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.FoldersOnly)).Name);
            // A missing folder lists nothing rather than failing.
            Assert.Empty(CeFileSystem.FindAllFiles(@"\missing\*.*", FindAllOption.None));
            CeFileSystem.Disconnect();
        }

        [Fact]
        public void CopyFromDeviceCopiesAFileLargerThanItsBuffer()
        {
            // No Connect comes first: CopyFromDevice works without an open session.
            CeResult oRtn = CeFileSystem.CopyFromDevice(@"\big.bin", "copy.bin");
            Assert.True(oRtn.Success);
            Assert.Equal(m_bigFile, File.ReadAllBytes("copy.bin"));
        }

        [Fact]
        public void CopyFromDeviceReportsWhatWentWrong()
        {
            Assert.Equal(RAPIResultCode.File_Not_Found_Error, CeFileSystem.CopyFromDevice(@"\missing.bin", "copy.bin").ResultCode);
            // An absent local folder gives Write_Error, and a folder given as the source gives
            // Read_Error.
            Assert.Equal(RAPIResultCode.Write_Error, CeFileSystem.CopyFromDevice(@"\big.bin", "missing/copy.bin").ResultCode);
            Assert.Equal(RAPIResultCode.Read_Error, CeFileSystem.CopyFromDevice(@"\sub", "copy.bin").ResultCode);
        }
    }
}
