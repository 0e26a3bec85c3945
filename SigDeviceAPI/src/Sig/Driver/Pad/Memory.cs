/*
 * Manages the pad's RAM transfer buffer. It queries free RAM, allocates a buffer of a given length
 * with the copy-to-RAM command, estimates the largest allocation by trial, and writes data into
 * the buffer through the HID or TCP wrapper chosen by the commander's communication type.
 * QueryFree and Allocate send their commands under the shared State.ComLock and report the
 * device's CmdParam as an Error.
 */
using System;
using System.IO;
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    internal static class Memory
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock => State.ComLock;

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Switches to configuration mode with background first; ToMode returns at once if the pad
        /// is already there. Then it returns the free RAM with the device status, and the number is
        /// returned even when the status is an error.
        /// </summary>
        public static (Error, int) QueryFree()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return (Error.DeviceNotConnected, 0);
                }
                var error = ModeSwitch.ToConfigurationWithBackground();
                if (error != Error.SUCCESS)
                {
                    return (error, 0);
                }

                var freespaceOpt = TWelrarenComHIDCommander.GetFreeRAMSpace(DevInfo.DeviceHandle);
                if (!freespaceOpt.HasValue)
                {
                    logger.Error("Could not query for free RAM.");
                    return (Error.GENERAL_FAILURE, 0);
                }
                var free = freespaceOpt.Value.FreeSpace;
                error = (Error)freespaceOpt.Value.CmdParam;
                if(error != Error.SUCCESS)
                {
                    logger.Error("Could not query for free RAM, {error}", new { error, response = freespaceOpt });
                }
                return (error, free);
            }
        }

        /// <summary>
        /// The requested length travels in the command's BytesProcessed field.
        /// </summary>
        internal static Error Allocate(uint memoryLength)
        {
            var allocateMemoryCmd = new TPadCommandCopyToRAMTransfer() {
                Command = (byte)TPadCommands.PAD_CMD_COPY_TO_RAM_TRANSFER,
                BytesProcessed = memoryLength };
            logger.Debug("Allocating memory, {info}", new { allocateMemoryCmd, memoryLength });
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    return Error.DeviceNotConnected;
                }
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, allocateMemoryCmd);
                if (!response.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }
                var err = (Error)response.Value.CmdParam;
                if(err!=Error.SUCCESS)
                {
                    logger.Error("Allocationg memory buffer failed: {error}", new { error = err, response });
                }
                return err;
            }
        }

        /// <summary>
        /// Requests a zero-length allocation.
        /// </summary>
        internal static Error Free() => Allocate(0);

        /// <summary>
        /// Searches by trial allocation. Each success grows size by step; each OUT_OF_MEMORY steps
        /// back by step and halves it. The search stops when step falls below smallestStep or any
        /// other error comes back. With the defaults: 1 MiB succeeds, 3 MiB fails, 1 MiB with a 1
        /// MiB step succeeds, 2 MiB fails, 1 MiB with a 512 KiB step succeeds, 1.5 MiB fails. That
        /// leaves 1 MiB with a 256 KiB step, which is below 512 KiB, so 1 MiB is returned.
        /// </summary>
        internal static uint EstimateFree(uint size, uint step, uint smallestStep)
        {
            if (step < smallestStep)
            {
                return size;
            }
            else switch (Allocate(size))
            {
                    case Error.SUCCESS:
                        return EstimateFree(size + step, step, smallestStep);
                    case Error.OUT_OF_MEMORY:
                        // Clamps at 0 so the unsigned value cannot wrap; a first failure at 1 MiB
                        // against a 2 MiB step gives 0.
                        return EstimateFree(size >= step ? size - step : 0U, step / 2, smallestStep);
                    default:
                        return size;
                }
        }
        internal static uint EstimateFree() => EstimateFree(1024 * 1024, 2 * 1024 * 1024, 512 * 1024);
        
        /// <summary>
        /// Chooses the transport from TWelrarenComHIDCommander.communicationType. Any other type
        /// leaves the count at 0, which is reported as WriteBufFail, just like a zero-byte write.
        /// </summary>
        internal static Error Write(byte[] buffer)
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. " + State.NO_DEVICE);
                return Error.DeviceNotConnected;
            }
            uint num = 0U;
            if (TWelrarenComHIDCommander.communicationType == CommunicationType.USBHID)
            {
                num = HidSharpWrapper.WriteFileBuffer(DevInfo.DeviceHandle, DevInfo.EndPointMask, buffer);
            }
			else if(TWelrarenComHIDCommander.communicationType==CommunicationType.TCPIP)
			{
				num = TCPWrapper.WriteFileBuffer(DevInfo.DeviceHandle, DevInfo.EndPointMask, buffer);
			}
			if (num == 0U)
            {
                Error writeBufFail = Error.WriteBufFail;
                logger.Error("Writing to buffer failed: {error}", writeBufFail);
                return writeBufFail;
            }
            return Error.SUCCESS;
        }
        internal static Error Write(MemoryStream transferStream)
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. " + State.NO_DEVICE);
                return Error.DeviceNotConnected;
            }
            uint num = 0U;
            if (TWelrarenComHIDCommander.communicationType == CommunicationType.USBHID)
            {
                num = HidSharpWrapper.WriteFileBuffer(DevInfo.DeviceHandle, DevInfo.EndPointMask, transferStream);
            }
			else if(TWelrarenComHIDCommander.communicationType==CommunicationType.TCPIP)
			{
				// The TCP path sends ToArray, which is the whole stream content regardless of its
				// position, while the HID path receives the stream itself.
				num = TCPWrapper.WriteFileBuffer(DevInfo.DeviceHandle, DevInfo.EndPointMask, transferStream.ToArray());
			}
			if (num == 0U)
            {
                Error writeBufFail = Error.WriteBufFail;
                logger.Error("Writing to buffer failed: {error}", writeBufFail);
                return writeBufFail;
            }
            return Error.SUCCESS;
        }
    }
}
