using System.IO;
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

        public DeviceJobTests()
        {
            if (Directory.Exists(DeviceFolder))
                Directory.Delete(DeviceFolder, true);
            Directory.CreateDirectory(DeviceFolder);
            File.WriteAllText(Path.Combine(DeviceFolder, "a.txt"), "a");
        }

        [Fact]
        public void ConnectOpensASessionThatDisconnectAndDisposeEnd()
        {
            Assert.True(CeFileSystem.Connect());
            CeFileSystem.Disconnect();
            Assert.Empty(CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.None));

            Assert.True(CeFileSystem.Connect());
            new CeFileSystem().Dispose();
            Assert.Empty(CeFileSystem.FindAllFiles(@"\*.*", FindAllOption.None));
        }

        [Fact]
        public void ConnectFailsWithNoDeviceFolder()
        {
            Directory.Delete(DeviceFolder, true);
            Assert.False(CeFileSystem.Connect());
        }
    }
}
