/*
 * Command-line tool that prints each device file matching its first argument, with name, size,
 * last write time and attributes, then copies the device file named by its second argument to the
 * local path in its third and prints the outcome.
 */
using System;
using TripsNMilesHost;
using TripsNMilesHost.RAPI;

namespace DeviceFiles
{
    /// <summary>
    /// Lists a device folder, then copies a device file: DeviceFiles search-path device-file local-file
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (CeFileSystem.Connect())
            {
                foreach (CeFileInfo info in CeFileSystem.FindAllFiles(args[0], FindAllOption.None))
                    Console.WriteLine("{0}\t{1}\t{2}\t{3}", info.Name, info.Size, info.LastWriteTime, info.Attributes);
                CeFileSystem.Disconnect();
            }
            else
            {
                Console.WriteLine("Cannot connect to a device: no listing.");
            }

            // This runs even when the listing could not connect, and then the result carries
            // Connected false and Connect_Error.
            CeResult oRtn = CeFileSystem.CopyFromDevice(args[1], args[2]);
            if (oRtn.Success)
                Console.WriteLine("Copied {0} to {1}.", args[1], args[2]);
            else
                Console.WriteLine("{0} ({1})", oRtn.ErrorMsg, oRtn.ResultCode);
        }
    }
}
