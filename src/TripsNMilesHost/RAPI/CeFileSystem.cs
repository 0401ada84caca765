/*
 * Static helpers built on the Windows CE RAPI calls give the host access to a connected device's
 * file system. Connect initializes RAPI and waits for the device to finish, and Disconnect
 * releases it. FindAllFiles lists entries under a device path as CeFileInfo objects and does not
 * call Connect itself, so RAPI must already be initialized. CopyFromDevice connects on its own,
 * copies a device file into a local file in 4096-byte chunks, collects errors in a CeResult, then
 * closes the device handle and releases RAPI. Disposing or finalizing an instance only calls
 * Disconnect.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TripsNMilesHost.RAPI
{
    /// <summary>
    /// Holds no instance state; an instance exists only so that disposal or finalization releases
    /// the RAPI session.
    /// </summary>
    public class CeFileSystem : IDisposable
    {
        // Device constants

        const int ERROR_SUCCESS = 0;
        const UInt32 GENERIC_READ = 0x80000000;
        const Int16 OPEN_EXISTING = 3;
        const Int16 INVALID_HANDLE_VALUE = -1;
        const Int16 FILE_ATTRIBUTE_NORMAL = 0x80;

        public CeFileSystem()
        {
        }

        ~CeFileSystem()
        {
            Dispose(false);
        }


        /// <summary>
        /// bDisposing is ignored; both disposal and finalization go straight to Disconnect.
        /// </summary>
        protected static void Dispose( bool bDisposing )
        {
            Disconnect();
        }

        static public bool Connect()
        {
            var rapiInit = new Win32.RAPI.RAPIINIT();
            int result = 0;
            // RAPIINIT lives in unmanaged memory because CeRapiInitEx returns before
            // initialization ends and later fills heRapiInit and hrRapiInit through this pointer.
            IntPtr ptrRapiInit = Marshal.AllocHGlobal(Marshal.SizeOf(rapiInit));
            // cbsize must hold the structure size before it is copied out, so the native call sees
            // a valid header.
            rapiInit.cbsize = Marshal.SizeOf(rapiInit);
            rapiInit.heRapiInit = IntPtr.Zero;
            rapiInit.hrRapiInit = ERROR_SUCCESS;
            Marshal.StructureToPtr(rapiInit, ptrRapiInit, false);

            result = Win32.RAPI.CeRapiInitEx(ptrRapiInit);
            if(result == ERROR_SUCCESS)
            {
                rapiInit = (Win32.RAPI.RAPIINIT)Marshal.PtrToStructure(ptrRapiInit, rapiInit.GetType());
                // Wait up to 5000 ms for the device to signal that initialization finished; any
                // wait result or init outcome other than zero makes Connect return false after
                // releasing RAPI.
                int nWaitResult = Win32.Kernel32.WaitForSingleObject(rapiInit.heRapiInit, 5000);
                // The structure is read back again after the wait to get the final init result.
                result = ((Win32.RAPI.RAPIINIT)Marshal.PtrToStructure(ptrRapiInit, rapiInit.GetType())).hrRapiInit;

                // The unmanaged buffer is freed on both branches before Connect returns.
                Marshal.DestroyStructure(ptrRapiInit, rapiInit.GetType());
                Marshal.FreeHGlobal(ptrRapiInit);
                if (nWaitResult != ERROR_SUCCESS || result != ERROR_SUCCESS)
                {
                    // Undoes the partial initialization so a failed Connect leaves RAPI released.
                    Win32.RAPI.CeRapiUninit();
                    return false;
                }
            }
            else
            {
                Marshal.DestroyStructure(ptrRapiInit, rapiInit.GetType());
                Marshal.FreeHGlobal(ptrRapiInit);
                return false;
            }

            return true;
        }

        static public void Disconnect()
        {
            Win32.RAPI.CeRapiUninit();
        }

        public static List<CeFileInfo> FindAllFiles(String strPath, FindAllOption option)
        {
            List<CeFileInfo> fileInfo = new List<CeFileInfo>();

            // ORs 0xff into the caller's option flags before passing them to CeFindAllFiles.
            uint dwOptions = (uint)option | 0xff;
            uint pdwFoundCount;
            int hr = 0;
            IntPtr ppFindDataArray = IntPtr.Zero;

            hr = Win32.RAPI.CeFindAllFiles(strPath, dwOptions, out pdwFoundCount, out ppFindDataArray);
            if(hr == ERROR_SUCCESS)
            {
                for (int count = 0; count < pdwFoundCount; count++)
                {
                    // Each record is located by stepping the returned array pointer by the
                    // marshalled size of CE_FIND_DATA.
                    IntPtr pCe_find_data = ppFindDataArray + count * Marshal.SizeOf<Win32.RAPI.CE_FIND_DATA>();
                    CeFileInfo curr = new CeFileInfo(pCe_find_data);
                    fileInfo.Add(curr);
                }

                // Runs only after every entry has been built from the buffer; if hr is nonzero, an
                // empty list is returned.
                Win32.RAPI.CeRapiFreeBuffer(ppFindDataArray);
            }

            return fileInfo;
        }

        public static CeResult CopyFromDevice(string remote_file, string local_file)
        {
            CeResult oRtn = new CeResult();
            oRtn.Connected = Connect();

            if (oRtn.Connected)
            {
                // Opens the device file read-only with no sharing, and only if it already exists.
                IntPtr ptrHandle = Win32.RAPI.CeCreateFile(remote_file, GENERIC_READ, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);

                if (ptrHandle.ToInt32() == INVALID_HANDLE_VALUE)
                    oRtn.AddErrorMsg("Cannot open the device file.", RAPIResultCode.File_Not_Found_Error);

                // Copying runs only while oRtn still reports success after the open check.
                if (oRtn.Success)
                {
                    FileStream localStream = null;
                    try
                    {
                        localStream = new FileStream(local_file, FileMode.Create, FileAccess.Write);

                        int bytesRead = 0;
                        int buffersize = 4096;
                        byte[] bytes = new byte[buffersize];

                        //init the read
                        if (Win32.RAPI.CeReadFile(ptrHandle, bytes, buffersize, ref bytesRead, 0) == 0)
                            oRtn.AddErrorMsg("Error reading from file - copy operation aborted.", RAPIResultCode.Read_Error);

                        // The loop ends when a read returns zero bytes or fails. For a 10000-byte
                        // file, the reads return 4096, 4096, 1808 and then 0, so three writes
                        // occur.
                        while (bytesRead > 0)
                        {
                            localStream.Write(bytes, 0, bytesRead);
                            if (Win32.RAPI.CeReadFile(ptrHandle, bytes, buffersize, ref bytesRead, 0) == 0)
                            {
                                oRtn.AddErrorMsg("Error reading from file - copy operation aborted.", RAPIResultCode.Read_Error);
                                break;
                            }
                        }

                        localStream.Flush();
                        localStream.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any exception here, whether from creating the local file or from writing
                        // to it, is recorded as Write_Error.
                        oRtn.AddErrorMsg("Unable to open destination file:\n\n" + ex.Message, RAPIResultCode.Write_Error);
                    }
                }

                Win32.RAPI.CeCloseHandle(ptrHandle);

                // Releases the RAPI session that this method opened at its start.
                if (oRtn.Connected)
                    Win32.RAPI.CeRapiUninit();
            }
            else
            {
                oRtn.AddErrorMsg("Unable to connect to a device. Please make sure your device is cradled.", RAPIResultCode.Connect_Error);
            }

            return oRtn;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose( true );
            // Suppressing finalization keeps the finalizer from calling Disconnect a second time.
            GC.SuppressFinalize( this );
        }

        #endregion
    }
}
