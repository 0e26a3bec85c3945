/*
 * Wraps a native device-communication library behind a platform-neutral base class. Subclasses
 * supply the primitives for loading, symbol lookup and delegate creation, and this class turns
 * each named export into a typed delegate the first time it is needed. Each wrapper method works
 * the same way: it checks its cached delegate field, and if the field is unset it calls
 * GetTheDelegate with the export's name and delegate type. It then stores the result, invokes it
 * with the caller's arguments and returns the native result unchanged. The cached fields are the
 * only state kept between calls, so LoadTheLibrary must have succeeded before any wrapper is first
 * called.
 */
using System;

namespace Sig.DeviceCom
{
    /// <summary>
    /// Base for the per-platform loaders: it holds one lazily filled delegate field per export and
    /// leaves only the four library primitives to subclasses.
    /// </summary>
    internal abstract class IWelrarenComAssemblyInterface
    {
        #region Definition of the dynamic welrarenCom static delegates
        /// <summary>
        /// Each field starts as null, the default for a delegate type, and stays null until its
        /// wrapper's first successful lookup; that null is the only marker of an unresolved export.
        /// </summary>
        private TStaticExternalInitialize ptr2WelrarenComInitialize = default;
        private TStaticExternalDeinitialize ptr2WelrarenComDeinitialize = default;
        private TStaticExternalIsInitialized ptr2WelrarenComIsInitialized = default;
        private TStaticExternalGetExceptionType ptr2WelrarenComGetExceptionType = default;
        private TStaticExternalGetExceptionCode ptr2WelrarenComGetExceptionCode = default;
        private TStaticExternalGetExceptionName ptr2WelrarenComGetExceptionName = default;
        private TStaticExternalGetExceptionMessage ptr2WelrarenComGetExceptionMessage = default;
        private TStaticExternalSayHello ptr2WelrarenComSayHello = default;

        /// <summary>
        /// Device query, transfer and packet-queue exports, resolved on demand like the group
        /// above, so an export the loaded library lacks only causes a failure when its own wrapper
        /// is first called.
        /// </summary>
        private TStaticExternalGetDeviceCount ptr2WelrarenComGetDeviceCount = default;
        private TStaticExternalEnumerateDevicesStart ptr2WelrarenComEnumerateDevicesStart = default;
        private TStaticExternalEnumerateDevicesNext ptr2WelrarenComEnumerateDevicesNext = default;
        private TStaticExternalGetSerialNumber ptr2WelrarenComGetSerialNumber = default;
        private TStaticExternalGetProductId ptr2WelrarenComGetProductId = default;
        private TStaticExternalGetProductName ptr2WelrarenComGetProductName = default;
        private TStaticExternalGetVendorId ptr2WelrarenComGetVendorId = default;
        private TStaticExternalGetVendorName ptr2WelrarenComGetVendorName = default;
        private TStaticExternalGetUsbVersion ptr2WelrarenComGetUsbVersion = default;
        private TStaticExternalGetEndPointCount ptr2WelrarenComGetEndPointCount = default;
        private TStaticExternalSetFeature ptr2WelrarenComSetFeature = default;
        private TStaticExternalGetFeature ptr2WelrarenComGetFeature = default;
        private TStaticExternalWriteFile ptr2WelrarenComWriteFile = default;
        private TStaticExternalReadFile ptr2WelrarenComReadFile = default;
        private TStaticExternalWriteFileBuffer ptr2WelrarenComWriteFileBuffer = default;
        private TStaticExternalReadFileBuffer ptr2WelrarenComReadFileBuffer = default;
        private TStaticExternalSendSspMessage ptr2WelrarenComSendSspMessage = default;
        private TStaticExternalSendSspMessageEX ptr2WelrarenComSendSspMessageEX = default;
        private TStaticExternalReceiveSspMessage ptr2WelrarenComReceiveSspMessage = default;
        private TStaticExternalSetDataReceivingEnabled ptr2WelrarenComSetDataReceivingEnabled = default;
        private TStaticExternalGetDataPacketsAvailable ptr2WelrarenComGetDataPacketsAvailable = default;
        private TStaticExternalFlushDataPackets ptr2WelrarenComFlushDataPackets = default;
        private TStaticExternalTriggerOnDeviceArrivedEvents ptr2WelrarenComTriggerOnDeviceArrivedEvents = default;

        /// <summary>
        /// Error-text and logging exports, cached the same way.
        /// </summary>
        private TStaticExternalTranslateErrorCode ptr2WelrarenComTranslateErrorCode = default;
        private TStaticExternalLogDeviceStatistics ptr2WelrarenComLogDeviceStatistics = default;
        private TStaticExternalRegisterLoggingCallBackProcedure ptr2WelrarenComRegisterLoggingCallBackProcedure = default;

        /// <summary>
        /// Exports that hand managed callbacks to native code; the wrappers below describe the
        /// lifetime this requires.
        /// </summary>
        private TStaticExternalSetOnDataReceivedHandler ptr2WelrarenComSetOnDataReceivedHandler = default;
        private TStaticExternalSetOnDeviceArrivedHandler ptr2WelrarenComSetOnDeviceArrivedHandler = default;
        private TStaticExternalSetOnDeviceRemovedHandler ptr2WelrarenComSetOnDeviceRemovedHandler = default;
        #endregion

        /// <summary>
        /// Subclasses release the module here; the delegate fields above are not reset by it, so
        /// wrappers already resolved must not be called on this instance afterwards.
        /// </summary>
        internal abstract void FreeTheLibrary();
        /// <summary>
        /// Must succeed before the first wrapper call, because every lazy resolution goes through
        /// GetTheDelegate, which looks names up in the loaded module.
        /// </summary>
        internal abstract bool LoadTheLibrary(string fileName);
        /// <summary>
        /// Returns the raw export address for a name; each subclass looks it up in its own module
        /// handle.
        /// </summary>
        internal abstract IntPtr GetTheProcAddress(string fncName);
        /// <summary>
        /// The delegate type's signature must match the native export exactly, because the
        /// marshaller uses it to convert every argument and the return value.
        /// </summary>
        internal abstract Delegate GetTheDelegate(string fncName, Type delegeteType);

        /// <summary>
        /// The first call pays for the export lookup; later calls go straight to the cached
        /// delegate.
        /// </summary>
        internal UInt32 Initialize()
        {
            // For a delegate, comparing with default is a null check; with no lock, two threads
            // making the first call together may each resolve the export, and the later assignment
            // replaces the earlier one with an equivalent delegate.
            if (ptr2WelrarenComInitialize == default)
                ptr2WelrarenComInitialize = (TStaticExternalInitialize)GetTheDelegate("Initialize", typeof(TStaticExternalInitialize));

            // Reached only after a successful lookup: for an absent export the address is
            // IntPtr.Zero, GetDelegateForFunctionPointer throws, and the field stays null, so the
            // next call tries the lookup again.
            return ptr2WelrarenComInitialize();
        }

        /// <summary>
        /// Resolved independently of Initialize, with its own cache field; the order in which the
        /// two are called is left entirely to the caller.
        /// </summary>
        internal UInt32 Deinitialize()
        {
            if (ptr2WelrarenComDeinitialize == default)
                ptr2WelrarenComDeinitialize = (TStaticExternalDeinitialize)GetTheDelegate("Deinitialize", typeof(TStaticExternalDeinitialize));

            return ptr2WelrarenComDeinitialize();
        }

        /// <summary>
        /// The only wrapper returning bool; the delegate's declared return type decides how the
        /// native value is marshalled into it.
        /// </summary>
        internal bool IsInitialized()
        {
            if (ptr2WelrarenComIsInitialized == default)
                ptr2WelrarenComIsInitialized = (TStaticExternalIsInitialized)GetTheDelegate("IsInitialized", typeof(TStaticExternalIsInitialized));

            return ptr2WelrarenComIsInitialized();
        }

        /// <summary>
        /// The pointer and size are passed straight through; this layer neither allocates, clears
        /// nor reads the buffer, so the caller owns it, sizes it and keeps it valid for the whole
        /// call.
        /// </summary>
        internal UInt32 GetExceptionType(UInt32 p_exceptionHandle, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetExceptionType == default)
                ptr2WelrarenComGetExceptionType = (TStaticExternalGetExceptionType)GetTheDelegate("GetExceptionType", typeof(TStaticExternalGetExceptionType));

            return ptr2WelrarenComGetExceptionType(p_exceptionHandle, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Takes no text buffer; reply is passed by ref so the native side writes into the caller's
        /// own variable, separately from the returned UInt32.
        /// </summary>
        internal UInt32 GetExceptionCode(UInt32 p_exceptionHandle, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetExceptionCode == default)
                ptr2WelrarenComGetExceptionCode = (TStaticExternalGetExceptionCode)GetTheDelegate("GetExceptionCode", typeof(TStaticExternalGetExceptionCode));

            return ptr2WelrarenComGetExceptionCode(p_exceptionHandle, ref reply);
        }

        /// <summary>
        /// Same buffer contract as GetExceptionType: p_resultTextSize is an Int32 and is passed
        /// unchanged.
        /// </summary>
        internal UInt32 GetExceptionName(UInt32 p_exceptionHandle, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetExceptionName == default)
                ptr2WelrarenComGetExceptionName = (TStaticExternalGetExceptionName)GetTheDelegate("GetExceptionName", typeof(TStaticExternalGetExceptionName));

            return ptr2WelrarenComGetExceptionName(p_exceptionHandle, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Same shape as GetExceptionName, with a separate export and cache field.
        /// </summary>
        internal UInt32 GetExceptionMessage(UInt32 p_exceptionHandle, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetExceptionMessage == default)
                ptr2WelrarenComGetExceptionMessage = (TStaticExternalGetExceptionMessage)GetTheDelegate("GetExceptionMessage", typeof(TStaticExternalGetExceptionMessage));

            return ptr2WelrarenComGetExceptionMessage(p_exceptionHandle, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Passes two pointers through: p_someText as input and p_resulText with its size as output
        /// space; no string conversion happens in this layer.
        /// </summary>
        internal UInt32 SayHello(IntPtr p_someText, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComSayHello == default)
                ptr2WelrarenComSayHello = (TStaticExternalSayHello)GetTheDelegate("SayHello", typeof(TStaticExternalSayHello));

            return ptr2WelrarenComSayHello(p_someText, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Whatever the native side stores in reply is visible to the caller after return, apart
        /// from the returned UInt32.
        /// </summary>
        internal UInt32 GetDeviceCount(ref UInt32 reply)
        {
            if (ptr2WelrarenComGetDeviceCount == default)
                ptr2WelrarenComGetDeviceCount = (TStaticExternalGetDeviceCount)GetTheDelegate("GetDeviceCount", typeof(TStaticExternalGetDeviceCount));

            return ptr2WelrarenComGetDeviceCount(ref reply);
        }

        /// <summary>
        /// Start and Next are separate exports with separate cache fields; this class keeps no
        /// enumeration cursor, so any position state lives in the native library.
        /// </summary>
        internal UInt32 EnumerateDevicesStart(ref UInt32 reply)
        {
            if (ptr2WelrarenComEnumerateDevicesStart == default)
                ptr2WelrarenComEnumerateDevicesStart = (TStaticExternalEnumerateDevicesStart)GetTheDelegate("EnumerateDevicesStart", typeof(TStaticExternalEnumerateDevicesStart));

            return ptr2WelrarenComEnumerateDevicesStart(ref reply);
        }

        /// <summary>
        /// Every call goes straight to the native export; nothing here counts calls or detects the
        /// end of an enumeration.
        /// </summary>
        internal UInt32 EnumerateDevicesNext(ref UInt32 reply)
        {
            if (ptr2WelrarenComEnumerateDevicesNext == default)
                ptr2WelrarenComEnumerateDevicesNext = (TStaticExternalEnumerateDevicesNext)GetTheDelegate("EnumerateDevicesNext", typeof(TStaticExternalEnumerateDevicesNext));

            return ptr2WelrarenComEnumerateDevicesNext(ref reply);
        }

        /// <summary>
        /// p_device is a plain UInt32 passed unchanged; this class never validates or stores device
        /// values.
        /// </summary>
        internal UInt32 GetSerialNumber(UInt32 p_device, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetSerialNumber == default)
                ptr2WelrarenComGetSerialNumber = (TStaticExternalGetSerialNumber)GetTheDelegate("GetSerialNumber", typeof(TStaticExternalGetSerialNumber));

            return ptr2WelrarenComGetSerialNumber(p_device, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Takes an endpoint id alongside the device, unlike GetVendorId and GetUsbVersion, which
        /// take the device only.
        /// </summary>
        internal UInt32 GetProductId(UInt32 p_device, UInt32 p_endPointId, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetProductId == default)
                ptr2WelrarenComGetProductId = (TStaticExternalGetProductId)GetTheDelegate("GetProductId", typeof(TStaticExternalGetProductId));

            return ptr2WelrarenComGetProductId(p_device, p_endPointId, ref reply);
        }

        /// <summary>
        /// Combines the endpoint id with the caller-owned text buffer contract used by the
        /// exception wrappers.
        /// </summary>
        internal UInt32 GetProductName(UInt32 p_device, UInt32 p_endPointId, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetProductName == default)
                ptr2WelrarenComGetProductName = (TStaticExternalGetProductName)GetTheDelegate("GetProductName", typeof(TStaticExternalGetProductName));

            return ptr2WelrarenComGetProductName(p_device, p_endPointId, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Numeric counterpart of GetVendorName: the value arrives through reply, and no buffer is
        /// involved.
        /// </summary>
        internal UInt32 GetVendorId(UInt32 p_device, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetVendorId == default)
                ptr2WelrarenComGetVendorId = (TStaticExternalGetVendorId)GetTheDelegate("GetVendorId", typeof(TStaticExternalGetVendorId));

            return ptr2WelrarenComGetVendorId(p_device, ref reply);
        }

        /// <summary>
        /// Same caller-owned buffer contract as the other text wrappers.
        /// </summary>
        internal UInt32 GetVendorName(UInt32 p_device, IntPtr p_resulText, Int32 p_resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetVendorName == default)
                ptr2WelrarenComGetVendorName = (TStaticExternalGetVendorName)GetTheDelegate("GetVendorName", typeof(TStaticExternalGetVendorName));

            return ptr2WelrarenComGetVendorName(p_device, p_resulText, p_resultTextSize, ref reply);
        }

        /// <summary>
        /// Device-only query with the value returned through reply.
        /// </summary>
        internal UInt32 GetUsbVersion(UInt32 p_device, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetUsbVersion == default)
                ptr2WelrarenComGetUsbVersion = (TStaticExternalGetUsbVersion)GetTheDelegate("GetUsbVersion", typeof(TStaticExternalGetUsbVersion));

            return ptr2WelrarenComGetUsbVersion(p_device, ref reply);
        }

        /// <summary>
        /// Device-only query; the count arrives through reply and is not kept here, so callers must
        /// query again after devices change.
        /// </summary>
        internal UInt32 GetEndPointCount(UInt32 p_device, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetEndPointCount == default)
                ptr2WelrarenComGetEndPointCount = (TStaticExternalGetEndPointCount)GetTheDelegate("GetEndPointCount", typeof(TStaticExternalGetEndPointCount));

            return ptr2WelrarenComGetEndPointCount(p_device, ref reply);
        }

        /// <summary>
        /// Source memory at p_src is handed over with p_srcLength as given; transfer lengths here
        /// are UInt32, whereas the text-buffer sizes above are Int32.
        /// </summary>
        internal UInt32 SetFeature(UInt32 p_device, UInt32 p_endPointId, IntPtr p_src, UInt32 p_srcLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComSetFeature == default)
                ptr2WelrarenComSetFeature = (TStaticExternalSetFeature)GetTheDelegate("SetFeature", typeof(TStaticExternalSetFeature));

            return ptr2WelrarenComSetFeature(p_device, p_endPointId, p_src, p_srcLength, ref reply);
        }

        /// <summary>
        /// The destination at p_dst must have room for p_dstLength, since the native side is given
        /// only that pointer and length.
        /// </summary>
        internal UInt32 GetFeature(UInt32 p_device, UInt32 p_endPointId, IntPtr p_dst, UInt32 p_dstLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComGetFeature == default)
                ptr2WelrarenComGetFeature = (TStaticExternalGetFeature)GetTheDelegate("GetFeature", typeof(TStaticExternalGetFeature));

            return ptr2WelrarenComGetFeature(p_device, p_endPointId, p_dst, p_dstLength, ref reply);
        }

        /// <summary>
        /// Despite its name, this is looked up by name in the loaded module like every other
        /// export, through the subclass's GetTheProcAddress.
        /// </summary>
        internal UInt32 WriteFile(UInt32 p_device, UInt32 p_endPointId, IntPtr p_src, UInt32 p_srcLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComWriteFile == default)
                ptr2WelrarenComWriteFile = (TStaticExternalWriteFile)GetTheDelegate("WriteFile", typeof(TStaticExternalWriteFile));

            return ptr2WelrarenComWriteFile(p_device, p_endPointId, p_src, p_srcLength, ref reply);
        }

        /// <summary>
        /// Mirror of WriteFile with a caller-owned destination buffer.
        /// </summary>
        internal UInt32 ReadFile(UInt32 p_device, UInt32 p_endPointId, IntPtr p_dst, UInt32 p_dstLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComReadFile == default)
                ptr2WelrarenComReadFile = (TStaticExternalReadFile)GetTheDelegate("ReadFile", typeof(TStaticExternalReadFile));

            return ptr2WelrarenComReadFile(p_device, p_endPointId, p_dst, p_dstLength, ref reply);
        }

        /// <summary>
        /// Takes p_endPointMask where WriteFile takes a single p_endPointId; the value is passed
        /// through without interpretation.
        /// </summary>
        internal UInt32 WriteFileBuffer(UInt32 p_device, UInt32 p_endPointMask, IntPtr p_src, UInt32 p_srcLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComWriteFileBuffer == default)
                ptr2WelrarenComWriteFileBuffer = (TStaticExternalWriteFileBuffer)GetTheDelegate("WriteFileBuffer", typeof(TStaticExternalWriteFileBuffer));

            return ptr2WelrarenComWriteFileBuffer(p_device, p_endPointMask, p_src, p_srcLength, ref reply);
        }

        /// <summary>
        /// Same endpoint-mask form as WriteFileBuffer, with a destination buffer.
        /// </summary>
        internal UInt32 ReadFileBuffer(UInt32 p_device, UInt32 p_endPointMask, IntPtr p_dst, UInt32 p_dstLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComReadFileBuffer == default)
                ptr2WelrarenComReadFileBuffer = (TStaticExternalReadFileBuffer)GetTheDelegate("ReadFileBuffer", typeof(TStaticExternalReadFileBuffer));

            return ptr2WelrarenComReadFileBuffer(p_device, p_endPointMask, p_dst, p_dstLength, ref reply);
        }

        /// <summary>
        /// The only transfer wrapper without a reply argument; SendSspMessageEX is a separate
        /// export that adds one.
        /// </summary>
        internal UInt32 SendSspMessage(UInt32 p_device, UInt32 p_endPointId, IntPtr p_src, UInt32 p_srcLength)
        {
            if (ptr2WelrarenComSendSspMessage == default)
                ptr2WelrarenComSendSspMessage = (TStaticExternalSendSspMessage)GetTheDelegate("SendSspMessage", typeof(TStaticExternalSendSspMessage));

            return ptr2WelrarenComSendSspMessage(p_device, p_endPointId, p_src, p_srcLength);
        }

        /// <summary>
        /// Separate export and cache field from SendSspMessage, so either one can be used without
        /// resolving the other.
        /// </summary>
        internal UInt32 SendSspMessageEX(UInt32 p_device, UInt32 p_endPointId, IntPtr p_src, UInt32 p_srcLength, ref UInt32 reply)
        {
            if (ptr2WelrarenComSendSspMessageEX == default)
                ptr2WelrarenComSendSspMessageEX = (TStaticExternalSendSspMessageEX)GetTheDelegate("SendSspMessageEX", typeof(TStaticExternalSendSspMessageEX));

            return ptr2WelrarenComSendSspMessageEX(p_device, p_endPointId, p_src, p_srcLength, ref reply);
        }

        /// <summary>
        /// timeOut is passed unchanged and this layer adds no waiting of its own, so any blocking
        /// happens inside the native call on the calling thread.
        /// </summary>
        internal UInt32 ReceiveSspMessage(UInt32 p_device, UInt32 p_endPointId, IntPtr p_dst, UInt32 p_dstLength, UInt32 timeOut, ref UInt32 reply)
        {
            if (ptr2WelrarenComReceiveSspMessage == default)
                ptr2WelrarenComReceiveSspMessage = (TStaticExternalReceiveSspMessage)GetTheDelegate("ReceiveSspMessage", typeof(TStaticExternalReceiveSspMessage));

            return ptr2WelrarenComReceiveSspMessage(p_device, p_endPointId, p_dst, p_dstLength, timeOut, ref reply);
        }

        /// <summary>
        /// p_enabled is a UInt32, not a bool, so the caller passes the numeric value the export
        /// expects.
        /// </summary>
        internal UInt32 SetDataReceivingEnabled(UInt32 p_device, UInt32 p_endPointId, UInt32 p_enabled)
        {
            if (ptr2WelrarenComSetDataReceivingEnabled == default)
                ptr2WelrarenComSetDataReceivingEnabled = (TStaticExternalSetDataReceivingEnabled)GetTheDelegate("SetDataReceivingEnabled", typeof(TStaticExternalSetDataReceivingEnabled));

            return ptr2WelrarenComSetDataReceivingEnabled(p_device, p_endPointId, p_enabled);
        }

        /// <summary>
        /// Here the out value is named p_result, not reply, but it works the same way, by ref.
        /// </summary>
        internal UInt32 GetDataPacketsAvailable(UInt32 p_device, UInt32 p_endPointId, ref UInt32 p_result)
        {
            if (ptr2WelrarenComGetDataPacketsAvailable == default)
                ptr2WelrarenComGetDataPacketsAvailable = (TStaticExternalGetDataPacketsAvailable)GetTheDelegate("GetDataPacketsAvailable", typeof(TStaticExternalGetDataPacketsAvailable));

            return ptr2WelrarenComGetDataPacketsAvailable(p_device, p_endPointId, ref p_result);
        }

        /// <summary>
        /// Takes only device and endpoint, and returns the native status unchanged.
        /// </summary>
        internal UInt32 FlushDataPackets(UInt32 p_device, UInt32 p_endPointId)
        {
            if (ptr2WelrarenComFlushDataPackets == default)
                ptr2WelrarenComFlushDataPackets = (TStaticExternalFlushDataPackets)GetTheDelegate("FlushDataPackets", typeof(TStaticExternalFlushDataPackets));

            return ptr2WelrarenComFlushDataPackets(p_device, p_endPointId);
        }


        /// <summary>
        /// Takes no arguments and returns only the native status.
        /// </summary>
        internal UInt32 TriggerOnDeviceArrivedEvents()
        {
            if (ptr2WelrarenComTriggerOnDeviceArrivedEvents == default)
                ptr2WelrarenComTriggerOnDeviceArrivedEvents = (TStaticExternalTriggerOnDeviceArrivedEvents)GetTheDelegate("TriggerOnDeviceArrivedEvents", typeof(TStaticExternalTriggerOnDeviceArrivedEvents));

            return ptr2WelrarenComTriggerOnDeviceArrivedEvents();
        }

        /// <summary>
        /// Unlike the other text wrappers, the size parameter here is a UInt32, so the buffer
        /// capacity must be passed in that type.
        /// </summary>
        internal UInt32 TranslateErrorCode(UInt32 erorrCode, IntPtr resulText, UInt32 resultTextSize, ref UInt32 reply)
        {
            if (ptr2WelrarenComTranslateErrorCode == default)
                ptr2WelrarenComTranslateErrorCode = (TStaticExternalTranslateErrorCode)GetTheDelegate("TranslateErrorCode", typeof(TStaticExternalTranslateErrorCode));

            return ptr2WelrarenComTranslateErrorCode(erorrCode, resulText, resultTextSize, ref reply);
        }

        /// <summary>
        /// Returns only the native status; any output goes wherever the native library sends its
        /// logging.
        /// </summary>
        internal UInt32 LogDeviceStatistics(UInt32 p_device)
        {
            if (ptr2WelrarenComLogDeviceStatistics == default)
                ptr2WelrarenComLogDeviceStatistics = (TStaticExternalLogDeviceStatistics)GetTheDelegate("LogDeviceStatistics", typeof(TStaticExternalLogDeviceStatistics));

            return ptr2WelrarenComLogDeviceStatistics(p_device);
        }

        /// <summary>
        /// The marshaller keeps the function pointer made from p_callback alive only for the
        /// duration of this call, so the caller must hold a reference to the delegate for as long
        /// as native code may invoke it.
        /// </summary>
        internal UInt32 RegisterLoggingCallBackProcedure(IntPtr p_userSpecific, TStaticExternalLoggingCallBackProcedure p_callback)
        {
            if (ptr2WelrarenComRegisterLoggingCallBackProcedure == default)
                ptr2WelrarenComRegisterLoggingCallBackProcedure = (TStaticExternalRegisterLoggingCallBackProcedure)GetTheDelegate("RegisterLoggingCallBackProcedure", typeof(TStaticExternalRegisterLoggingCallBackProcedure));

            return ptr2WelrarenComRegisterLoggingCallBackProcedure(p_userSpecific, p_callback);
        }

        /// <summary>
        /// The same delegate-lifetime rule applies to p_callback; p_userSpecific is handed to
        /// native code unchanged.
        /// </summary>
        internal UInt32 SetOnDataReceivedHandler(UInt32 p_device, UInt32 p_endPointId, IntPtr p_userSpecific, TStaticExternalOnDataReceivedHandler p_callback)
        {
            if (ptr2WelrarenComSetOnDataReceivedHandler == default)
                ptr2WelrarenComSetOnDataReceivedHandler = (TStaticExternalSetOnDataReceivedHandler)GetTheDelegate("SetOnDataReceivedHandler", typeof(TStaticExternalSetOnDataReceivedHandler));

            return ptr2WelrarenComSetOnDataReceivedHandler(p_device, p_endPointId, p_userSpecific, p_callback);
        }

        /// <summary>
        /// The same callback lifetime rule applies; arrival and removal use the same handler
        /// delegate type but separate exports.
        /// </summary>
        internal UInt32 SetOnDeviceArrivedHandler(IntPtr p_userSpecific, TStaticExternalOnDeviceChangedHandler p_callback)
        {
            if (ptr2WelrarenComSetOnDeviceArrivedHandler == default)
                ptr2WelrarenComSetOnDeviceArrivedHandler = (TStaticExternalSetOnDeviceArrivedHandler)GetTheDelegate("SetOnDeviceArrivedHandler", typeof(TStaticExternalSetOnDeviceArrivedHandler));

            return ptr2WelrarenComSetOnDeviceArrivedHandler(p_userSpecific, p_callback);
        }

        /// <summary>
        /// Counterpart of SetOnDeviceArrivedHandler, resolved and cached separately.
        /// </summary>
        internal UInt32 SetOnDeviceRemovedHandler(IntPtr p_userSpecific, TStaticExternalOnDeviceChangedHandler p_callback)
        {
            if (ptr2WelrarenComSetOnDeviceRemovedHandler == default)
                ptr2WelrarenComSetOnDeviceRemovedHandler = (TStaticExternalSetOnDeviceRemovedHandler)GetTheDelegate("SetOnDeviceRemovedHandler", typeof(TStaticExternalSetOnDeviceRemovedHandler));

            return ptr2WelrarenComSetOnDeviceRemovedHandler(p_userSpecific, p_callback);
        }
    }
}
