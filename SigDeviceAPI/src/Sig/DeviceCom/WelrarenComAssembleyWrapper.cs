using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;


namespace Sig.DeviceCom 
{
    /// <summary>
    /// Static facade over the native pad library. Most calls first run InitializeAssembly, so the
    /// first call of any of those loads the library and later calls reuse the same loader.
    /// </summary>
    class WelrarenComAssembleyWrapper
    {
        static string[] LOAD_ASSEMBLIES =
                                {
                                    "welraRenCom.dll",
                                    "libsopacom.so"
                                };


        /// <summary>
        /// Set once by InitializeAssembly and never cleared, so a second load never happens;
        /// GetProductName, SetFeature, GetFeature, the file and message calls,
        /// TriggerOnDeviceArrivedEvents, LogDeviceStatistics, TranslateErrorCode and
        /// SetOnDataReceivedHandler do not call InitializeAssembly and throw NullReferenceException
        /// if nothing has loaded it yet.
        /// </summary>
        static IWelrarenComAssemblyInterface dllLoadUtils = null;


        #region Constructors

        static bool isLinux
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Linux); }
        }

        internal WelrarenComAssembleyWrapper() { }

        #endregion

        private static uint InitializeAssembly()
        {
            // Returning early keeps repeated calls cheap and keeps the loader chosen on the first
            // call for the rest of the process.
            if (dllLoadUtils != null)
            {
                return 0;
            }

            string sourceDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName returns null for a root path or an empty Location, as with an
            // assembly loaded from memory; uint.MaxValue then signals failure and dllLoadUtils
            // stays null.
            if (sourceDir == null)
            {
                return uint.MaxValue;
            }

            // The loader is assigned before the load is tried, so even when LoadTheLibrary fails
            // the early return above keeps it and the load is not retried.
            dllLoadUtils = isLinux ? (IWelrarenComAssemblyInterface)new WelrarenComAssemblyLinux() : new WelrarenComAssemblyWindows();

            string dllFile;
            // Each branch uses the LOAD_ASSEMBLIES entry for its platform; the subfolder picks the
            // platform build.
            if (isLinux == true)
            {
                dllFile = $"{sourceDir}/linux-x64/{LOAD_ASSEMBLIES[1]}";
            }
            else
            {
                dllFile = $"{sourceDir}\\win-x86\\{LOAD_ASSEMBLIES[0]}";
            }

            // A failed load is only written to the console and the method still returns 0, so
            // callers cannot tell from the return value that the library is missing.
            if (dllLoadUtils.LoadTheLibrary(dllFile) == false)
            {
                Console.WriteLine("ERROR:: assembly could not be loaded");
            }

            return 0;
        }


        /// <summary>
        /// Initialize all welraren device resources. 
        /// </summary>
        /// <returns>   
        ///   On success            0
        ///   On failure           !0
        /// </returns>
        /// <remarks>
        /// </remarks>
        internal static uint Initialize()
        {
            // The result of InitializeAssembly is ignored; if the directory lookup failed,
            // dllLoadUtils is null and the next line throws.
            InitializeAssembly();
            return dllLoadUtils.Initialize();
        }

        /// <summary>
        /// Determine whether the welraren device resources are initialized. 
        /// </summary>
        /// <returns>   
        ///   True if initialized.
        /// </returns>
        /// <remarks>
        /// </remarks>
        internal static bool IsInitialized()
        {
            // Nothing loaded yet means nothing is initialized.
            return dllLoadUtils?.IsInitialized() ?? false;
        }

        /// <summary>
        /// Deinitalize all welraren device resources. 
        /// </summary>
        /// <returns>   
        ///   On success            0
        ///   On failure           !0
        /// </returns>
        /// <remarks>
        /// </remarks>
        internal static uint Deinitialize()
        {
            InitializeAssembly();
            return dllLoadUtils.Deinitialize();
        }

        internal static uint GetEndPointCount(uint dHandle)
        {
            uint retVal = 0;
            InitializeAssembly();
            // Any nonzero status from the library is mapped to a count of 0, so a failure cannot
            // be told apart from a device with no endpoints.
            if (dllLoadUtils.GetEndPointCount(dHandle, ref retVal) != 0)
            {
                retVal = 0;
            }

            return retVal;
        }


        /// <summary>
        /// Determine number of clients.
        /// </summary>
        /// <returns> 
        /// Returns number of clients. 
        ///</returns>
        /// <remarks>
        /// </remarks>
        internal static uint EnumerateDevicesNext()
        {
            uint count = 0;
            InitializeAssembly();
            // As with the endpoint count, a failed call reads as zero devices.
            if (dllLoadUtils.EnumerateDevicesNext(ref count) != 0)
            {
                count = 0;
            }

            return count;
        }

        /// <summary>
        /// Determine number of clients.
        /// </summary>
        /// <returns> 
        /// Returns number of clients. 
        ///</returns>
        /// <remarks>
        /// </remarks>
        internal static uint EnumerateDevicesStart()
        {
            uint count = 0;
            InitializeAssembly();

            // on linux, we need to wait for devices to arrive or later calls will crash the application..wait up to 5 sec

            Stopwatch sWatch = Stopwatch.StartNew();

            // The loop retries until the library reports success with a nonzero count or 5000 ms
            // have passed. If no pad is connected, the call always blocks for the full 5 seconds
            // and returns the last count seen, which can be 0.
            do
            {
                if (dllLoadUtils.EnumerateDevicesStart(ref count) == 0 && count != 0)
                {
                    break;
                }
                // Sleep(1) gives up the time slice between polls; the real delay depends on the
                // timer resolution, often around 1 to 15 ms, so the loop makes far fewer than 5000
                // calls.
                Thread.Sleep(1);
            } while (sWatch.ElapsedMilliseconds < 5 * 1000);

            return count;
        }

        //Reload the libsopcom
        internal static uint ReloadWelrarenComDLL()
        {
            // dllLoadUtils is already set after the first load, so this returns 0 and does not
            // reload anything.
            return InitializeAssembly();
        }

        /// <summary>
        /// Determin number of welraren devices connected.
        /// </summary>
        /// <returns> 
        /// Returns number of welraren devices. 
        ///</returns>
        /// <remarks>
        /// </remarks>
        internal static uint GetDeviceCount()
        {
            InitializeAssembly();
            uint count = 0;
            // The status is ignored, so a failure reads as a count of 0.
            dllLoadUtils.GetDeviceCount(ref count);
            return count;
        }

        /// <summary>
        /// Get device's product ID. 
        /// </summary>
        /// <param name="p_device" type="uint">
        ///   Device handle.
        /// </param>
        /// <returns> 
        ///  product ID. 
        ///</returns>
        /// <remarks>
        /// </remarks>
        internal static uint GetProductID(uint dHandle, uint endPointId = 0)
        {
            InitializeAssembly();
            uint vPid = 0;
            // The status is ignored; on failure the returned ID is 0.
            dllLoadUtils.GetProductId(dHandle, endPointId, ref vPid);
            return vPid;
        }

        /// <summary>
        /// Get device's vendor ID. 
        /// </summary>
        /// <param name="p_device" type="uint">
        ///   Device handle.
        /// </param>
        /// <returns> 
        ///  vendor ID. 
        ///</returns>
        /// <remarks>
        /// </remarks>
        internal static uint GetVendorID(uint dHandle)
        {
            InitializeAssembly();
            uint vPid = 0;
            // The status is ignored; on failure the returned ID is 0.
            dllLoadUtils.GetVendorId(dHandle, ref vPid);
            return vPid;
        }

        internal static uint GetUsbVersion(uint dHandle)
        {
            uint retVal = 0;
            InitializeAssembly();
            // The status is ignored; on failure the returned version is 0.
            dllLoadUtils.GetUsbVersion(dHandle, ref retVal);
            return retVal;
        }

        /// <summary>
        /// Get device related skey serial number
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>      
        /// <returns>       
        ///   Serina number.         
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static string GetSerialNumber(uint dHandle)
        {
            uint stringLength = 0;
            InitializeAssembly();

            // 2048 bytes are allocated but 1024 is passed as the length, which leaves spare room
            // after the text the library writes.
            IntPtr buffer = Marshal.AllocHGlobal(2048);
            try
            {
                if (dllLoadUtils.GetSerialNumber(dHandle, buffer, 1024, ref stringLength) != 0)
                {
                    return String.Empty;
                }
                // PtrToStringAuto reads UTF-16 on Windows and UTF-8 on Linux, so the library has
                // to write text in that platform's encoding, ending with a null. stringLength is
                // not used.
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Get device's vendor name 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>      
        /// <returns>       
        ///   Vendor name.        
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static string GetVendorName(uint dHandle)
        {
            uint stringLength = 0;
            InitializeAssembly();
            IntPtr buffer = Marshal.AllocHGlobal(2048);
            try
            {
                // Uses the same 2048/1024 buffer rule as GetSerialNumber; any nonzero status gives
                // an empty string.
                if (dllLoadUtils.GetVendorName(dHandle, buffer, 1024, ref stringLength) != 0)
                {
                    return String.Empty;
                }
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }


        /// <summary>
        /// Get device's product name (i.e. welraren, prime, basic).
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// Device pountID. 
        /// </param>  
        /// <returns>       
        ///  Product name.        
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static string GetProductName(uint dHandle, uint endPointId)
        {
            uint stringLength = 0;
            IntPtr buffer = Marshal.AllocHGlobal(2048);
            try
            {
                // Any nonzero status gives an empty string rather than an exception.
                if (dllLoadUtils.GetProductName(dHandle, endPointId, buffer, 1024, ref stringLength) != 0)
                {
                    return string.Empty;
                }
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }


        /// <summary>
        /// Set the device's feature. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// Device pountID. 
        /// </param>   
        /// <returns>       
        ///   The length of feature.
        /// </returns>
        /// <remarks>
        /// </remarks> 

        internal static uint SetFeature(uint dHandle, uint endPointId, byte[] managedArray)
        {
            uint usbError = 0;
            uint bytesOut = 0;
            // A feature report is always sent as 65 bytes, for example 64 data bytes after a
            // one-byte report ID. Only the first 65 bytes of managedArray are sent. If it is
            // shorter, the tail of the unmanaged buffer is not cleared and is sent as it stands.
            UInt32 size = 65;

            IntPtr bufptr = Marshal.AllocHGlobal((int)size);
            try
            {
                Marshal.Copy(managedArray, 0, bufptr, Math.Min(managedArray.Length, (int)size));
                usbError = dllLoadUtils.SetFeature(dHandle, endPointId, bufptr, size, ref bytesOut);

            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
                // usbError is changed here but never returned; callers see only bytesOut, which
                // stays 0 if the library did not set it.
                if (usbError != 0)
                {
                    usbError = uint.MaxValue;
                }
            }

            return bytesOut;
        }

        /// <summary>
        /// Get the handle of Welraren-communication. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>     
        /// <param name="p_endPointId">
        /// Device endPointId. 
        /// </param>  
        /// <param name="p_dst">
        /// Buffer for feature. 
        /// </param>        
        /// <returns>       
        ///   Returns length of feature.
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static uint GetFeature(uint dHandle, uint endPointId, ref byte[] managedArray)
        {
            uint usbError = 0;
            uint bytesOut = 0;
            UInt32 size = 65;

            // managedArray must hold at least 65 bytes, otherwise Clear throws. Clearing means a
            // failed read leaves zeros in the array, not old data.
            Array.Clear(managedArray, 0, 65);

            IntPtr bufptr = Marshal.AllocHGlobal((int)size);
            try
            {
                // The cleared array is copied into native memory first so the library starts from
                // a zeroed buffer; only the first 65 bytes of the array are copied.
                Marshal.Copy(managedArray, 0, bufptr, (int)size);
                usbError = dllLoadUtils.GetFeature(dHandle, endPointId, bufptr, size, ref bytesOut);

                // Data is copied back only on a full 65-byte report. A short read still returns
                // its byte count but leaves managedArray all zero.
                if (usbError == 0 && bytesOut == 65)
                {
                    Marshal.Copy(bufptr, managedArray, 0, (int)bytesOut);
                }

                Console.Write(".");
            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
            }

            return bytesOut;
        }

        /// <summary>
        /// Send the file to destination endpoint. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle.       
        internal static uint WriteFile(uint dHandle, uint endPointId, IntPtr p_src, uint p_srcLength)
        {
            uint theValue = 0;
            // A library error is turned into uint.MaxValue, which callers must check for before
            // using the value as a byte count.
            if (dllLoadUtils.WriteFile(dHandle, endPointId, p_src, p_srcLength, ref theValue) != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }

        /// <summary>
        /// Receive data from tx endpoint. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle.
        /// </param>
        /// <param name="p_dst">
        /// Buffer for file.
        /// </param>
        /// <param name="p_dstLength">
        /// Length of buffer.
        /// </param>
        /// <returns>       
        ///   Returns length of received data..
        /// </returns>
        internal static uint ReadFile(uint dHandle, uint endPointId, IntPtr p_dst, uint p_dstLength)
        {
            uint theValue = 0;
            // uint.MaxValue marks failure; otherwise the library's received length is returned.
            if (dllLoadUtils.ReadFile(dHandle, endPointId, p_dst, p_dstLength, ref theValue) != 0)
            {
                return uint.MaxValue;
            }

            return theValue;
        }

        /// <summary>
        /// Buffered file write. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_src">
        /// Buffer for file. 
        /// </param>
        /// <param name="p_srcLength">
        /// Length of buffer. 
        /// </param>
        /// <returns>       
        ///   Returns length of writing file..
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static uint WriteFileBuffer(uint dHandle, uint endPointMask, byte[] managedArray)
        {
            uint theValue = 0;
            int size = managedArray.Length;

            IntPtr bufptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(managedArray, 0, bufptr, managedArray.Length);

                // A partial write counts as failure as well, so callers get either the full length
                // or uint.MaxValue.
                if (dllLoadUtils.WriteFileBuffer(dHandle, endPointMask, bufptr, (uint)size, ref theValue) != 0
                    || theValue != size)
                {
                    return uint.MaxValue;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
            }
            return theValue;
        }

        /// <summary>
        /// Buffered file read. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointMask">
        /// Mask value of data transmission.  
        /// </param>
        /// <param name="p_dst">
        /// Buffer for receiving file. 
        /// </param>
        /// <param name="p_dstLength">
        /// Length of buffer to receive.  
        /// </param> 
        /// <returns>       
        ///   Returns length file is received.        
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static uint ReadFileBuffer(uint dHandle, uint endPointMask, IntPtr p_dst, uint p_dstLength)
        {
            uint theValue = 0;
            if (dllLoadUtils.ReadFileBuffer(dHandle, endPointMask, p_dst, p_dstLength, ref theValue) != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }

        /// <summary>
        /// Welraren-communication message send. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// End point ID. 
        /// </param>
        /// <param name="p_src">
        /// Buffer for sending. 
        /// </param>
        /// <param name="p_srcLength">
        /// Length of sending buffer. 
        /// </param>
        /// <returns>       
        ///   Returns length of receiving data..
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static uint SendSspMessage(uint dHandle, uint endPointId, byte[] managedArray)
        {
            uint theValue = 0;
            int size = managedArray.Length;
            IntPtr bufptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(managedArray, 0, bufptr, managedArray.Length);
                // The library returns a status, not a length, so success always yields 0 and
                // failure yields uint.MaxValue.
                theValue = dllLoadUtils.SendSspMessage(dHandle, endPointId, bufptr, (uint)size);
                if (theValue != 0)
                {
                    return uint.MaxValue;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
            }
            return theValue;
        }

        /// <summary>
        /// Welraren-communication message send(Extended) for large data packets 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// End point ID. 
        /// </param>      
        internal static uint SendSspMessageEX(uint dHandle, uint endPointId, byte[] managedArray)
        {
            uint theValue = 0;
            int size = managedArray.Length;
            IntPtr bufptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(managedArray, 0, bufptr, managedArray.Length);
                // As in WriteFileBuffer, the whole array must be accepted; a short send returns
                // uint.MaxValue.
                if (dllLoadUtils.SendSspMessageEX(dHandle, endPointId, bufptr, (uint)size, ref theValue) != 0
                    || theValue != size)
                {
                    return uint.MaxValue;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
            }
            return theValue;
        }

        /// <summary>
        /// Welraren-communication message receive. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// End point ID. 
        /// </param>
        /// <param name="p_dst">
        /// Buffer for sending. 
        /// </param>
        /// <param name="p_dstLength">
        /// Length of receiving buffer. 
        /// </param>
        /// <returns>       
        ///   Returns length of receiving packet.         
        /// </returns>
        /// <remarks>
        /// </remarks> 
        internal static uint ReceiveSspMessage(uint dHandle, uint endPointId, uint p_timeOut, ref byte[] managedArray)
        {
            uint theValue = 0;
            uint size = 1024;
            // managedArray must hold at least 1024 bytes; smaller arrays throw here before any
            // receive.
            Array.Clear(managedArray, 0, 1024);

            IntPtr bufptr = Marshal.AllocHGlobal((int)size);
            try
            {
                // On a failed call theValue may still be nonzero, and it is returned as it stands,
                // so callers cannot tell from the value alone whether the call failed.
                if (dllLoadUtils.ReceiveSspMessage(dHandle, endPointId, bufptr, size, p_timeOut, ref theValue) == 0
                    && theValue > 0)
                {
                    // theValue comes from the library and is assumed to be at most 1024; a larger
                    // value makes Copy throw.
                    Marshal.Copy(bufptr, managedArray, 0, (int)theValue);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bufptr);
            }

            return theValue;
        }

        /// <summary>
        /// Configure the endpoint to active/non-active with receiving data from client.
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// End point ID 
        /// </param>
        /// <param name="p_enabled">
        /// Flag for enabling data receiving endpoint 
        /// </param>       

        internal static uint SetDataReceivingEnabled(uint dHandle, uint endPointId, uint p_enabled)
        {
            uint theValue = 0;
            if (dllLoadUtils.SetDataReceivingEnabled(dHandle, endPointId, p_enabled) != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }

        /// <summary>
        /// Get data packet existence at endpoints. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointId">
        /// End point ID 
        /// </param>
        /// <param name="p_enabled">
        /// Flag for enabling data receiving endpoint 
        /// </param>       

        internal static uint GetDataPacketsAvailable(uint dHandle, uint endPointId, uint p_enabled)
        {
            uint theValue = 0;
            // p_enabled is not passed on; the value returned is the library's packet count, or
            // uint.MaxValue on failure.
            if (dllLoadUtils.GetDataPacketsAvailable(dHandle, endPointId, ref theValue) != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }


        /// <summary>
        /// Flushing endpoint. 
        /// </summary>       
        /// <param name="p_device">
        /// Device handle. 
        /// </param>
        /// <param name="p_endPointID">    
        /// End point ID.  
        /// </param>

        internal static uint FlushDataPackets(uint dHandle, uint endPointId)
        {
            uint theValue = 0;
            if (dllLoadUtils.FlushDataPackets(dHandle, endPointId) != 0)
            {
                return uint.MaxValue;
            }

            return theValue;
        }


        /// <summary>
        /// Trigger OnDeviceArrived Event asynchronously for every 
        /// existing device. This function is used to avoid event loss due to 
        /// late registration.
        /// Typical usage scenario:
        /// 1) Initialize SPT Core Library ( SPT_Initialize )
        /// 2) Create Event handle
        /// 3) Subscribe OnDeviceArrived Event ( SubscribeToOnDeviceArrivedEvent )
        /// 4) Call SPT_TriggerOnDeviceArrivedEvents
        /// </summary>                  
         internal static uint TriggerOnDeviceArrivedEvents()
        {
            uint theValue = 0;

            // Call this only after subscribing to the device-arrived event, as the summary
            // describes.
            theValue = dllLoadUtils.TriggerOnDeviceArrivedEvents();
            if (theValue != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }


        /// <summary>
        ///Write device statistics to stdout.
        /// </summary>
        /// <param name="p_device"> Handle of device
        /// 
        /// <returns>  0 if success, != 0 if operation failed. </returns>
        internal static uint LogDeviceStatistics(uint p_device)
        {
            uint theValue = 0;

            theValue = dllLoadUtils.LogDeviceStatistics(p_device);
            if (theValue != 0)
            {
                return uint.MaxValue;
            }
            return theValue;
        }

        /// <summary>
        /// Translate error code to text
        /// <param name="p_errorCode"> Error code
        /// 
        /// </summary>
        internal static string TranslateErrorCode(uint erorrCode)
        {
            uint stringLength = 0;

            // This buffer is 1024 bytes and the full 1024 is passed, unlike the 2048/1024 pattern
            // used above.
            IntPtr buffer = Marshal.AllocHGlobal(1024);
            try
            {
                if (dllLoadUtils.TranslateErrorCode(erorrCode, buffer, (uint)1024, ref stringLength) != 0)
                {
                    return String.Empty;
                }
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }


        #region Event handler for device event

        /// <summary>
        /// Static callback function to receive data from specified endpoint.
        /// </summary>       
        /// <param name="p_device">
        ///  Device that sends data. 
        /// </param>
        /// <param name="p_endPointId">
        ///  Endpoint Ids that data has been sent to. 
        /// </param>
        /// <param name="p_callback">
        ///  Handler called when data is received. 
        /// </param>

        internal static uint SetOnDataReceivedHandler(uint p_device, uint p_endPointId, TStaticExternalOnDataReceivedHandler p_callback)
        {
            // IntPtr.Zero is passed as the context argument. The library keeps p_callback, so the
            // caller must keep a reference to the delegate for as long as it is registered, or the
            // garbage collector may free it while native code can still call it.
            if (dllLoadUtils.SetOnDataReceivedHandler(p_device, p_endPointId, IntPtr.Zero, p_callback) != 0)
            {
                return uint.MaxValue;
            }
            return 0;
        }

        #endregion


    }
}
